// Stand-in for TextMesh Pro's TextMeshPro (TMPro): the world-space text component; see TMP_Text.
namespace TMPro
{
    public partial class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }
}
