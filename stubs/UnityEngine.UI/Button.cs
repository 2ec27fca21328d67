// Stand-in for Unity UI (UnityEngine.UI package): Button with onClick; Press() is the stand-in's way for the start to click it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Stand-in only: a click. It does nothing while the button is not interactable, not enabled
        // or not active in the hierarchy; returns whether onClick ran.
        public bool Press()
        {
            if (!CanTakeInput())
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }
}
