using UnityEngine;

/// <summary>
/// Holder of the ARCore face tracker's calibration in the scene.
/// </summary>
public class ARCoreCalibration : MonoBehaviour
{
}
