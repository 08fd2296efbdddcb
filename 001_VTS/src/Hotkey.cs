/// <summary>
/// A hotkey as the hotkey manager runs it, built from its saved HotkeyEntry: the action, its target
/// file and position, the up to three keys that trigger it together and its on-screen button.
/// Cooldown counts frames down while it is 0 or more; -1 means ready. TimeLeftToDeactivation
/// counts seconds down for hotkeys that switch off by themselves; -1 means never.
/// </summary>
public class Hotkey
{
    public string HotkeyID;
    public string HotkeyName;
    public HotkeyAction Action = HotkeyAction.Unset;
    public string File;
    public ModelPosition Position;
    public RestrictedRawKey Trigger1 = RestrictedRawKey.None;
    public RestrictedRawKey Trigger2 = RestrictedRawKey.None;
    public RestrictedRawKey Trigger3 = RestrictedRawKey.None;
    public int ScreenButtonID = -1;
    public int Cooldown = -1;
    public float TimeLeftToDeactivation = -1f;
}
