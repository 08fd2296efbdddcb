// Stand-in for the virtual webcam output component (UnityCapture); no virtual camera driver is present here.
using UnityEngine;

public partial class UnityCapture : MonoBehaviour
{
}
