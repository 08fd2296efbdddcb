using TwitchLib.Client.Models;


/// <summary>
/// Wraps a chat message with role flags the caller supplies.
/// </summary>
public class ParsedTwitchMessage
{
    public ChatMessage MessageData { get; private set; }
    public string DisplayName { get; private set; }
    public string UserName { get; private set; }
    public string UserID { get; private set; }
    public string Message { get; private set; }
    public bool IsValid { get; private set; }           // true if the message looks like a valid Twitch message, false otherwise
    public bool IsBroadcaster { get; private set; }
    public bool IsVTS { get; private set; }             // is the user "vtubestudio" or not (doesn't necessarily mean its the VTS bot)
    public bool IsMod { get; private set; }             // true if the user is a Mod, false otherwise
    public bool IsSub { get; private set; }             // true if the user is a Sub, false otherwise
    public bool IsVIP { get; private set; }             // true if the user is a VIP, false otherwise
    public bool IsArtist { get; private set; }          // is the person flagged as an artist (fanart)
    public int Bits { get; private set; }
    public int SubMonths { get; private set; }          // the amount of months the user has subbed or 0

    /// <param name="chatMessage">The message</param>
    public ParsedTwitchMessage(ChatMessage chatMessage, bool isVTS, bool mod, bool broadcaster, bool subscriber, bool vip, bool isArtist, int bits)
    {
        MessageData = chatMessage;

        // If any required field is null, the message is marked invalid and its text fields become
        // empty with SubMonths 0; the role flags and bits are still copied from the arguments.
        IsValid = chatMessage != null && chatMessage.Message != null && chatMessage.DisplayName != null && chatMessage.UserId != null && chatMessage.Username != null;
        UserName = IsValid ? chatMessage.Username : string.Empty;
        DisplayName = IsValid ? chatMessage.DisplayName : string.Empty;
        UserID = IsValid ? chatMessage.UserId : string.Empty;
        Message = IsValid ? chatMessage.Message : string.Empty;
        SubMonths = IsValid ? chatMessage.SubscribedMonthCount : 0;

        IsVTS = isVTS;
        IsMod = mod;
        IsBroadcaster = broadcaster;
        IsSub = subscriber;
        IsVIP = vip;
        IsArtist = isArtist;
        Bits = bits;
    }
}
