// Stand-in for Unity UI (UnityEngine.UI package): Selectable, the base of the controls the player can use.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField]
        protected bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // Unity's IsActive() && IsInteractable(): a hidden, disabled or non-interactable control takes no input.
        protected bool CanTakeInput()
        {
            return m_Interactable && enabled && gameObject.activeInHierarchy;
        }
    }
}
