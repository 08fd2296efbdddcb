/// <summary>
/// Tracking event payload: whether a face, left hand and right hand are currently found.
/// </summary>
[System.Serializable]
public class TrackingStatusChangedEvent : IAPIMessage
{
    public bool faceFound;
    public bool leftHandFound;
    public bool rightHandFound;
}
