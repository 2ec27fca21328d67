// Stand-in for Unity UI (UnityEngine.UI package): Graphic and MaskableGraphic, the base of what the UI shows; nothing is drawn, the colour is kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
