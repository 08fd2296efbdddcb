// Stand-in for Fenderrio's ImageWarp (Fenderrio.ImageWarp): an Image whose corners can be warped;
// nothing is drawn.
using UnityEngine.UI;

namespace Fenderrio.ImageWarp
{
    public partial class ImageWarp : Image
    {
    }
}
