using System;

/// <summary>
/// The client is requesting a list of the currently loaded model's Hotkeys.
/// </summary>
[Serializable]
public class HotkeysInCurrentModelRequest : IAPIMessage
{
    /// <summary>
    /// This is the constant that identifies the request type. It is a const, so it never appears as
    /// a serialized field.
    /// </summary>
    [NonSerialized]
    public const string NAME = "HotkeysInCurrentModelRequest";

    /// <summary>
    /// Only return the hotkeys in the model with the specified ID. If omitted, hotkeys of currently loaded model are returned.
    /// Use the model's runtime ID you get from e.g. the Statistics API request.
    /// </summary>
    public string modelID;

    /// <summary>
    /// Only return the hotkeys in the model with the specified ID. If omitted, hotkeys of currently loaded model are returned.
    /// If you send this value, the behvaior will be the same as if you only send the modelID.
    /// </summary>
    public string live2DItemFileName;
}

/// <summary>
/// The server is answering with a list of the currently loaded model's Hotkeys.
/// </summary>
[Serializable]
public class HotkeysInCurrentModelResponse : IAPIMessage
{
    /// <summary>
    /// The response pairs with HotkeysInCurrentModelRequest. modelID echoes which model the list
    /// belongs to.
    /// </summary>
    [NonSerialized]
    public const string NAME = "HotkeysInCurrentModelResponse";

    /// <summary>
    /// Information about a hotkey in a Live2D model.
    /// </summary>
    [Serializable]
    public class AvailableHotkey
    {
        /// <summary>
        /// The hotkey's name (How it is displayed in the UI)
        /// </summary>
        public string name;

        /// <summary>
        /// The hotkey's type.
        /// </summary>
        public string type;

        /// <summary>
        /// Hotkey description, if given.
        /// </summary>
        public string description;

        /// <summary>
        /// Filename or relative path to file. Mainly relevant for Hotkeys that trigger actions on specific Live2D expressions.
        /// </summary>
        public string file;

        /// <summary>
        /// Hotkey's ID. Required when using the HotkeyTrigger API!
        /// </summary>
        public string hotkeyID;

        /// <summary>
        /// If this Hotkey is assigned to a keyboard shortcut, this array will contain the names of the keys used. For instance F1 for a single key or LeftControl + O for a combo shortcut.
        /// You can use these names in Unity when reading custom keyboard inputs
        /// </summary>
        public string[] keyCombination;

        /// <summary>
        /// Onscreen button ID. This is zero if this hotkey is not assigned to any of the 8 VTube Studio onscreen buttons. It will be 1-8 if assigned.
        /// </summary>
        public int onScreenButtonID = -1;
    }

    /// <summary>
    /// When modelLoaded is false and no model was targeted, availableHotkeys may be null. Check
    /// this flag before reading the array.
    /// </summary>
    public bool modelLoaded = false;
    public string modelName;
    /// <summary>
    /// This is the temporary runtime ID, not a file name. It is the value to send back as
    /// HotkeysInCurrentModelRequest.modelID.
    /// </summary>
    public string modelID; // model's temporary runtime ID
    /// <summary>
    /// Macro hotkeys are left out of this list, so its count can differ from what the UI shows.
    /// </summary>
    public AvailableHotkey[] availableHotkeys; // Only add non-macro hotkeys
}
