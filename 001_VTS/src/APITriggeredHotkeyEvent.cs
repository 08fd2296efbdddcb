/// <summary>
/// One hotkey execution a plugin asked for, queued in the HotkeyManager; the result is sent back to the session
/// and request it came from.
/// </summary>
public class APITriggeredHotkeyEvent
{
    public string hotkeyID;
    public string hotkeyExecutionID;
    public string requestID;
    public string websocketSessionID;
    public bool forItem;
    public SceneItem item;
}
