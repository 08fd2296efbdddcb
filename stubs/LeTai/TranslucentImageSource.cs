// Stand-in for LeTai Translucent Image's TranslucentImageSource (LeTai.Asset.TranslucentImage): the
// camera component that would provide the blurred background; nothing is blurred.
using UnityEngine;

namespace LeTai.Asset.TranslucentImage
{
    public partial class TranslucentImageSource : MonoBehaviour
    {
    }
}
