using UnityEngine;

/// <summary>
/// Controller of the phone's AR camera scene (ARCore on Android); the camera settings tab holds a reference to it.
/// </summary>
public class ARCoreSceneController : MonoBehaviour
{
}
