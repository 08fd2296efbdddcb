/// <summary>
/// Event config with one flag that Unity serialization skips, being NonSerialized.
/// </summary>
public class Config_Live2DCubismEditorConnectedEvent : IAPIEventConfig
{
    [System.NonSerialized]
    public bool HadInitialEventSent = false;
}
