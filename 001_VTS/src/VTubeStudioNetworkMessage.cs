using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Data-Object to wrap network data between VTubeStudioNetworkClient on the smartphone
/// and VTubeStudioNetworkServer on the desktop.
/// </summary>
public class VTubeStudioNetworkMessage : JSONSerializable<VTubeStudioNetworkMessage>
{
    // Do NOT rename or remove properties, the other side expects these names. Just feel free to add more properties.

    // DTO-Version
    public int Ver;
    // The current UnixTimestamp in Milliseconds on the SmartPhone when the message was sent
    public long Time;
    public MessageType Type;
    public VTSNetworkCommand Command;
    public bool found;
    /// <summary>
    /// Named with care: these names are the JSON keys the other side reads, as the note above says.
    /// </summary>
    public int Fwd; // Forward message to other phone instances
    public int USB; // Software streaming via USB

    /// <summary>
    /// When absent from the JSON it can come back null; the server replaces null with an empty
    /// list.
    /// </summary>
    [SerializeField] public List<NetworkFaceTrackingParamDTO> Data;
    public ModelPayload ModelData;
    /// <summary>
    /// -1 means no on-screen hotkey was pressed, so a message without the field triggers no hotkey.
    /// </summary>
    public int Hotkey = -1;

    public enum MessageType
    {
        Command,
        FaceTrackingUpdate
    }

    public enum VTSNetworkCommand
    {
        None,
        CalibrateCamera,
        ModelData
    }
}
