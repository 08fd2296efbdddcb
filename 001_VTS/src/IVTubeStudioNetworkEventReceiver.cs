/// <summary>
/// Represents an entity that wants to receive network event callbacks from <see cref="VTubeStudioNetworkEventTrigger"/>.
/// </summary>
public interface IVTubeStudioNetworkEventReceiver
{
    /// <summary>
    /// Method that will be invoked when an event occurs in <see cref="VTubeStudioNetworkEventTrigger"/>.
    /// </summary>
    /// <param name="networkEventType"></param>
    /// <param name="networkEventData"></param>
    void NetworkEventCallback(NetworkEventType networkEventType, NetworkEventData networkEventData);
}
