// Stand-in for Unity UI (UnityEngine.UI package): InputField with text and onEndEdit; EndEdit() is the stand-in's way for the start to finish typing.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = string.Empty;

        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        // Stand-in only: the player leaves the field after typing; onEndEdit gets the text.
        public void EndEdit()
        {
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
