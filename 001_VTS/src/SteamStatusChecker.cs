using UnityEngine;

/// <summary>
/// Warns once when Steam cannot be reached, which collab sessions need.
/// </summary>
public class SteamStatusChecker : SingletonMonoBehaviour<SteamStatusChecker>
{
    private bool warned;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    public void ShowSteamMaintenanceWarning()
    {
        SteamAvailability availability = SteamManager.GetSteamAvailability();
        if (availability == SteamAvailability.Available || warned)
        {
            return;
        }
        warned = true;
        Debug.LogWarning($"[SteamStatus] Steam is not available ({availability}). Collab sessions need Steam.");
    }
}
