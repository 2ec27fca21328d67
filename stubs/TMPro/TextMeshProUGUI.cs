// Stand-in for TextMeshPro (TMPro): TextMeshProUGUI, the text component on the UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
