// Stand-in for Unity UI (UnityEngine.UI package): Button with onClick; Press() is the stand-in's way for the start to click it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        // Stand-in only: a click. It does nothing while the button is not interactable, not enabled
        // or not active in the hierarchy; returns whether onClick ran.
        public bool Press()
        {
            if (!CanTakeInput())
            {
                return false;
            }
            m_OnClick.Invoke();
            return true;
        }
    }
}
