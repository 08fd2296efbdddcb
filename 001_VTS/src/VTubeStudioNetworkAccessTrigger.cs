using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// Hook for triggering the system network access popup.
/// </summary>
public class VTubeStudioNetworkAccessTrigger : MonoBehaviour
{
    public void TriggerNetworkPermissionRequest()
    {
    }
}
