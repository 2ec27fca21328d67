// Stand-in for Unity UI (UnityEngine.UI package): Image with sprite, color and fillAmount (kept, not drawn).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
}
