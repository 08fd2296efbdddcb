// Stand-in for the virtual webcam output component (UnityCapture); no virtual camera driver is present here.
using UnityEngine;

public partial class UnityCapture : MonoBehaviour
{
    public enum EMirrorMode
    {
        Disabled = 0,
        None = 0,
        FlipHorizontal = 1
    }

    public EMirrorMode MirrorMode;
}
