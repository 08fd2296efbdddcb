/// <summary>
/// Hotkey filter: an optional action name, and skipping API-triggered hotkeys.
/// </summary>
public class Config_HotkeyTriggeredEvent : IAPIEventConfig
{
    public string onlyForAction = "";
    public bool ignoreHotkeysTriggeredByAPI = false;
}
