using UnityEngine;

/// <summary>
/// Base of the collab (VNet) singletons: registers the instance as the singleton and as a receiver of
/// collab session events, and gives the own Steam ID and the log prefix.
/// </summary>
public abstract class VNetSingletonMonoBehaviour<T> : SingletonMonoBehaviour<T>, IVTubeStudioNetworkEventReceiver where T : VNetSingletonMonoBehaviour<T>
{
    public const string VNET_LOG_HEADER = "[VNet]";

    protected static readonly string LOG_TAG = $"{VNET_LOG_HEADER} [{typeof(T).Name}]";

    protected static string LOG_PREFIX => LOG_TAG;

    public static ulong SteamID => SteamManager.GetSteamUserID();

    protected void InitVNetSingleton(T instance)
    {
        InitializeSingleton(instance);
        VTSNetworkManager.AddNetworkEventReceiver(instance);
    }

    public abstract void RegisterHandlers();

    public abstract void UnregisterHandlers();

    public abstract void NetworkEventCallback(NetworkEventType networkEventType, NetworkEventData networkEventData);
}
