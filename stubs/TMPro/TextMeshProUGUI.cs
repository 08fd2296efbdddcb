// Stand-in for TextMesh Pro's TextMeshProUGUI (TMPro): the canvas text component; see TMP_Text.
namespace TMPro
{
    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
