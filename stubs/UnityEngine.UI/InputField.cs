// Stand-in for Unity UI (UnityEngine.UI package): InputField with text and onEndEdit; EndEdit() is the stand-in's way for the start to finish typing.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();

        // Stand-in only: the player leaves the field after typing; onEndEdit gets the text.
        public void EndEdit()
        {
            onEndEdit.Invoke(text);
        }
    }
}
