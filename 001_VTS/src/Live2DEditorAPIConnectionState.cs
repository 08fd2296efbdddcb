namespace VTS.Core
{
    public enum Live2DEditorAPIConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
