// Stand-in for Unity UI (UnityEngine.UI package): UIBehaviour, the base of the UI components (Unity keeps it in UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
