using System;

/// <summary>
/// A custom API client wants to trigger a Hotkey.
/// You need to include both the hotkey ID and the item instance ID.
/// </summary>
[Serializable]
public class HotkeyTriggerRequest : IAPIMessage
{
    /// <summary>
    /// Both hotkeyID and itemInstanceID travel in the same request. An item-targeting hotkey is
    /// rejected without the instance ID, apart from the single-instance file name case.
    /// </summary>
    [NonSerialized]
    public const string NAME = "HotkeyTriggerRequest";

    /// <summary>
    /// A required unique string ID you use to identify the hotkey you want to trigger.
    /// Get a list of all of a model's hotkey IDs using <see cref="HotkeysInCurrentModelRequest"/>.
    /// </summary>
    public string hotkeyID;
    
    /// <summary>
    /// Required for all item file types.
    /// The item instance ID of the SceneItem the hotkey's action should be applied to. Get a list of available item instance IDs via <see cref="ItemListRequest"/>.
    /// It is no longer possible to trigger an item hotkey without passing an item instance ID. 
    /// It is however possible to only pass in the item file name if there is only one instance (66.1 and up)
    /// </summary>
    public string itemInstanceID;
}

/// <summary>
/// Server responds with the hotkey that got triggered.
/// </summary>
[Serializable]
public class HotkeyTriggerResponse : IAPIMessage
{
    /// <summary>
    /// Only the ID is echoed back, which lets a client match the reply to the request it sent.
    /// </summary>
    [NonSerialized]
    public const string NAME = "HotkeyTriggerResponse";

    /// <summary>
    /// This is the ID of the hotkey that was actually triggered.
    /// </summary>
    public string hotkeyID;
}
