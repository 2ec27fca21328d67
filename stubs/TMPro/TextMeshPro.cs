// Stand-in for TextMeshPro (TMPro): TextMeshPro, the text component in the 3D world (the name and score over a snake).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
