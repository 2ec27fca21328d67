// Stand-in for Unity UI (UnityEngine.UI package): Selectable, the base of the controls the player can use.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        // Unity's IsActive() && IsInteractable(): a hidden, disabled or non-interactable control takes no input.
        protected bool CanTakeInput()
        {
            return interactable && enabled && gameObject.activeInHierarchy;
        }
    }
}
