/// <summary>
/// Log prefix of the collab (VNet) messages.
/// </summary>
public static class VNetID
{
    public const string LOG_ID = "[VNet]";
}
