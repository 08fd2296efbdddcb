using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Asks whether the collab service can be used before a session starts. There is no status service
/// here, so it only checks that Steam (which carries the session) is logged on.
/// </summary>
public class VNetStatusChecker : SingletonMonoBehaviour<VNetStatusChecker>
{
    private void Awake()
    {
        InitializeSingleton(this);
    }

    public Task<VNetStatusID> RunvNetStatusUpdateAsync(bool showErrors, bool logResult)
    {
        VNetStatusID status = SteamManager.SteamAvailable(true) ? VNetStatusID.None : VNetStatusID.StatusUpdateFailed;
        if (logResult)
        {
            Debug.Log($"{VNetID.LOG_ID} Collab service status: {status}.");
        }
        return Task.FromResult(status);
    }
}
