// Stand-in for TextMeshPro (TMPro): TMP_Text, the base of both text components; it keeps text, colour and font size, nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = string.Empty;
        public float fontSize = 10f;

        // The bounds of the laid-out text in local space, centred on the pivot. There is no font here:
        // each character is taken as half the font size wide and a line as the font size tall, in units of
        // fontSize / 10 (so 10 characters at font size 10 are 5 wide and 1 tall). Empty text has zero size.
        public Bounds textBounds
        {
            get
            {
                int characters = string.IsNullOrEmpty(text) ? 0 : text.Length;
                if (characters == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return new Bounds(Vector3.zero, new Vector3(characters * fontSize * 0.5f / 10f, fontSize / 10f, 0f));
            }
        }

        // The layout is worked out from the text whenever textBounds is read, so there is nothing to update.
        public void ForceMeshUpdate()
        {
        }
    }
}
