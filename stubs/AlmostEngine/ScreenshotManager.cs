// Stand-in for the screenshot package (AlmostEngine.Screenshot): its manager component and the preview canvas
// of its extras.
using UnityEngine;

namespace AlmostEngine.Screenshot
{
    public partial class ScreenshotManager : MonoBehaviour
    {
    }
}

namespace AlmostEngine.Screenshot.Extra
{
    public partial class ValidationCanvas : MonoBehaviour
    {
    }
}
