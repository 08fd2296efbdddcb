// Stand-in for TwitchLib.Client (outside library): a chat client speaking Twitch's IRC dialect over a websocket
// (TwitchLib.Communication stand-in). Logs in, joins the channel, and turns PRIVMSG, CLEARMSG, CLEARCHAT and
// USERNOTICE lines into the events the project listens to.
using System;
using System.Collections.Generic;
using System.Linq;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;
using TwitchLib.Communication.Events;
using TwitchLib.Communication.Interfaces;

namespace TwitchLib.Client.Enums
{
    public enum UserType { Viewer, Moderator, GlobalModerator, Broadcaster, Admin, Staff }
    public enum Noisy { NotSet, True, False }
}

namespace TwitchLib.Client.Extensions
{
}

namespace TwitchLib.Client.Models
{
    public partial class ConnectionCredentials
    {
        public string TwitchUsername { get; }
        public string TwitchOAuth { get; }

        public ConnectionCredentials(string twitchUsername, string twitchOAuth)
        {
            TwitchUsername = twitchUsername;
            TwitchOAuth = twitchOAuth != null && !twitchOAuth.StartsWith("oauth:") ? "oauth:" + twitchOAuth : twitchOAuth;
        }
    }

    public partial class CheerBadge
    {
        public int CheerAmount { get; }

        public CheerBadge(int cheerAmount)
        {
            CheerAmount = cheerAmount;
        }
    }

    public partial class Emote
    {
        public string Id { get; }
        public string Name { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }

        public Emote(string id, string name, int startIndex, int endIndex)
        {
            Id = id;
            Name = name;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }
    }

    public partial class EmoteSet
    {
        public List<Emote> Emotes { get; }

        public EmoteSet(List<Emote> emotes)
        {
            Emotes = emotes ?? new List<Emote>();
        }

        /// Reads the IRC "emotes" tag ("id:start-end,start-end/id:start-end") against the message text.
        public static EmoteSet FromTag(string tag, string message)
        {
            List<Emote> emotes = new List<Emote>();
            if (!string.IsNullOrEmpty(tag))
            {
                foreach (string entry in tag.Split('/'))
                {
                    string[] idAndRanges = entry.Split(':');
                    if (idAndRanges.Length != 2) continue;
                    foreach (string range in idAndRanges[1].Split(','))
                    {
                        string[] bounds = range.Split('-');
                        if (bounds.Length == 2 && int.TryParse(bounds[0], out int start) && int.TryParse(bounds[1], out int end) && end < message.Length && start <= end)
                        {
                            emotes.Add(new Emote(idAndRanges[0], message.Substring(start, end - start + 1), start, end));
                        }
                    }
                }
            }
            return new EmoteSet(emotes.OrderBy(e => e.StartIndex).ToList());
        }
    }

    public partial class ChatMessage
    {
        public string BotUsername { get; }
        public string UserId { get; }
        public string Username { get; }
        public string DisplayName { get; }
        public string ColorHex { get; }
        public System.Drawing.Color Color { get; }
        public EmoteSet EmoteSet { get; }
        public string Message { get; }
        public UserType UserType { get; }
        public string Channel { get; }
        public string Id { get; }
        public bool IsSubscriber { get; }
        public int SubscribedMonthCount { get; }
        public string RoomId { get; }
        public bool IsTurbo { get; }
        public bool IsModerator { get; }
        public bool IsMe { get; }
        public bool IsBroadcaster { get; }
        public bool IsVip { get; }
        public bool IsPartner { get; }
        public bool IsStaff { get; }
        public Noisy Noisy { get; }
        public string RawIrcMessage { get; }
        public string EmoteReplacedMessage { get; }
        public List<KeyValuePair<string, string>> Badges { get; }
        public CheerBadge CheerBadge { get; }
        public int Bits { get; }
        public double BitsInDollars { get; }

        public ChatMessage(string botUsername, string userId, string userName, string displayName, string colorHex, System.Drawing.Color color, EmoteSet emoteSet, string message, UserType userType, string channel, string id, bool isSubscriber, int subscribedMonthCount, string roomId, bool isTurbo, bool isModerator, bool isMe, bool isBroadcaster, bool isVip, bool isPartner, bool isStaff, Noisy noisy, string rawIrcMessage, string emoteReplacedMessage, List<KeyValuePair<string, string>> badges, CheerBadge cheerBadge, int bits, double bitsInDollars)
        {
            BotUsername = botUsername;
            UserId = userId;
            Username = userName;
            DisplayName = displayName;
            ColorHex = colorHex;
            Color = color;
            EmoteSet = emoteSet ?? new EmoteSet(null);
            Message = message;
            UserType = userType;
            Channel = channel;
            Id = id;
            IsSubscriber = isSubscriber;
            SubscribedMonthCount = subscribedMonthCount;
            RoomId = roomId;
            IsTurbo = isTurbo;
            IsModerator = isModerator;
            IsMe = isMe;
            IsBroadcaster = isBroadcaster;
            IsVip = isVip;
            IsPartner = isPartner;
            IsStaff = isStaff;
            Noisy = noisy;
            RawIrcMessage = rawIrcMessage;
            EmoteReplacedMessage = emoteReplacedMessage;
            Badges = badges ?? new List<KeyValuePair<string, string>>();
            CheerBadge = cheerBadge;
            Bits = bits;
            BitsInDollars = bitsInDollars;
        }
    }

    public partial class UserBan
    {
        public string Channel { get; set; }
        public string Username { get; set; }
    }

    public partial class UserTimeout
    {
        public string Channel { get; set; }
        public string Username { get; set; }
        public int TimeoutDuration { get; set; }
    }

    /// A USERNOTICE line's tags (raids, gifted and community subscriptions).
    public partial class UserNotice
    {
        public Dictionary<string, string> Tags { get; set; }
        public string Channel { get; set; }
        public string MsgId => Tags.TryGetValue("msg-id", out string id) ? id : "";
    }
}

namespace TwitchLib.Client.Events
{
    public class OnConnectedArgs : EventArgs { public string BotUsername; public string AutoJoinChannel; }
    public class OnDisconnectedEventArgs : EventArgs { }
    public class OnConnectionErrorArgs : EventArgs { public string BotUsername; public string Error; }
    public class OnErrorEventArgs : EventArgs { public Exception Exception; }
    public class OnJoinedChannelArgs : EventArgs { public string BotUsername; public string Channel; }
    public class OnMessageReceivedArgs : EventArgs { public ChatMessage ChatMessage; }
    public class OnMessageClearedArgs : EventArgs { public string Channel; public string Message; public string TargetMessageId; }
    public class OnChatClearedArgs : EventArgs { public string Channel; }
    public class OnUserBannedArgs : EventArgs { public UserBan UserBan; }
    public class OnUserTimedoutArgs : EventArgs { public UserTimeout UserTimeout; }
    public class OnRaidNotificationArgs : EventArgs { public string Channel; public UserNotice RaidNotification; }
    public class OnGiftedSubscriptionArgs : EventArgs { public string Channel; public UserNotice GiftedSubscription; }
    public class OnCommunitySubscriptionArgs : EventArgs { public string Channel; public UserNotice GiftedSubscription; }
}

namespace TwitchLib.Client
{
    public partial class TwitchClient
    {
        private readonly IClient socket;
        private ConnectionCredentials credentials;
        private string channel;

        public event EventHandler<OnJoinedChannelArgs> OnJoinedChannel;
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;
        public event EventHandler<OnMessageClearedArgs> OnMessageCleared;
        public event EventHandler<OnUserTimedoutArgs> OnUserTimedout;
        public event EventHandler<OnChatClearedArgs> OnChatCleared;
        public event EventHandler<OnUserBannedArgs> OnUserBanned;
        public event EventHandler<OnConnectionErrorArgs> OnConnectionError;
        public event EventHandler<OnErrorEventArgs> OnError;
        public event EventHandler<OnConnectedArgs> OnConnected;
        public event EventHandler<OnDisconnectedEventArgs> OnDisconnected;
        public event EventHandler<OnRaidNotificationArgs> OnRaidNotification;
        public event EventHandler<OnGiftedSubscriptionArgs> OnGiftedSubscription;
        public event EventHandler<OnCommunitySubscriptionArgs> OnCommunitySubscription;

        public TwitchClient(IClient client = null)
        {
            socket = client ?? new TwitchLib.Communication.Clients.WebSocketClient();
            socket.Opened += Login;
            socket.MessageReceived += HandleLine;
            socket.Failed += error => OnConnectionError?.Invoke(this, new OnConnectionErrorArgs { BotUsername = credentials?.TwitchUsername, Error = error });
            socket.Closed += () => OnDisconnected?.Invoke(this, new OnDisconnectedEventArgs());
        }

        public bool IsConnected => socket.IsConnected;

        public void Initialize(ConnectionCredentials credentials, string channel = null, char chatCommandIdentifier = '!', char whisperCommandIdentifier = '!', bool autoReListenOnExceptions = true)
        {
            this.credentials = credentials;
            this.channel = channel?.ToLowerInvariant();
        }

        public void SetConnectionCredentials(ConnectionCredentials credentials)
        {
            this.credentials = credentials;
        }

        public bool Connect()
        {
            socket.Open();
            return true;
        }

        public void Disconnect()
        {
            socket.Close();
        }

        private void Login()
        {
            socket.Send("CAP REQ :twitch.tv/tags twitch.tv/commands twitch.tv/membership");
            socket.Send("PASS " + credentials.TwitchOAuth);
            socket.Send("NICK " + credentials.TwitchUsername.ToLowerInvariant());
        }

        private void HandleLine(string line)
        {
            try
            {
                Parse(line, out Dictionary<string, string> tags, out string prefix, out string command, out List<string> args);
                string target = args.Count > 0 ? args[0].TrimStart('#') : null;
                string text = args.Count > 1 ? args[args.Count - 1] : null;
                switch (command)
                {
                    case null:
                        break;
                    case "PING":
                        socket.Send("PONG :" + (text ?? target));
                        break;
                    case "001":
                        break;
                    case "376":
                        OnConnected?.Invoke(this, new OnConnectedArgs { BotUsername = credentials.TwitchUsername, AutoJoinChannel = channel });
                        if (channel != null) socket.Send("JOIN #" + channel);
                        break;
                    case "NOTICE":
                        if (text != null && text.Contains("Login authentication failed"))
                        {
                            OnConnectionError?.Invoke(this, new OnConnectionErrorArgs { BotUsername = credentials.TwitchUsername, Error = text });
                        }
                        break;
                    case "JOIN":
                        OnJoinedChannel?.Invoke(this, new OnJoinedChannelArgs { BotUsername = credentials.TwitchUsername, Channel = target });
                        break;
                    case "PRIVMSG":
                        OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs { ChatMessage = ToChatMessage(tags, prefix, target, text, line) });
                        break;
                    case "CLEARMSG":
                        OnMessageCleared?.Invoke(this, new OnMessageClearedArgs { Channel = target, Message = text, TargetMessageId = Tag(tags, "target-msg-id") });
                        break;
                    case "CLEARCHAT":
                        if (text == null || args.Count < 2)
                        {
                            OnChatCleared?.Invoke(this, new OnChatClearedArgs { Channel = target });
                        }
                        else if (tags.ContainsKey("ban-duration"))
                        {
                            int.TryParse(Tag(tags, "ban-duration"), out int duration);
                            OnUserTimedout?.Invoke(this, new OnUserTimedoutArgs { UserTimeout = new UserTimeout { Channel = target, Username = text, TimeoutDuration = duration } });
                        }
                        else
                        {
                            OnUserBanned?.Invoke(this, new OnUserBannedArgs { UserBan = new UserBan { Channel = target, Username = text } });
                        }
                        break;
                    case "USERNOTICE":
                        UserNotice notice = new UserNotice { Tags = tags, Channel = target };
                        if (notice.MsgId == "raid") OnRaidNotification?.Invoke(this, new OnRaidNotificationArgs { Channel = target, RaidNotification = notice });
                        else if (notice.MsgId == "subgift") OnGiftedSubscription?.Invoke(this, new OnGiftedSubscriptionArgs { Channel = target, GiftedSubscription = notice });
                        else if (notice.MsgId == "submysterygift") OnCommunitySubscription?.Invoke(this, new OnCommunitySubscriptionArgs { Channel = target, GiftedSubscription = notice });
                        break;
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new OnErrorEventArgs { Exception = e });
            }
        }

        private ChatMessage ToChatMessage(Dictionary<string, string> tags, string prefix, string channel, string text, string raw)
        {
            string userName = prefix != null && prefix.Contains('!') ? prefix.Substring(0, prefix.IndexOf('!')) : prefix;
            string badgesTag = Tag(tags, "badges");
            List<KeyValuePair<string, string>> badges = badgesTag.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(b => b.Split('/')).Select(b => new KeyValuePair<string, string>(b[0], b.Length > 1 ? b[1] : "")).ToList();
            bool HasBadge(string name) => badges.Any(b => b.Key == name);
            int.TryParse(Tag(tags, "bits"), out int bits);
            string months = Tag(tags, "badge-info");
            int.TryParse(months.StartsWith("subscriber/") ? months.Substring(11) : "0", out int subscribedMonths);
            bool isMe = text != null && text.StartsWith("\u0001ACTION ");
            if (isMe) text = text.Substring(8).TrimEnd('\u0001');
            UserType userType = HasBadge("broadcaster") ? UserType.Broadcaster : Tag(tags, "mod") == "1" ? UserType.Moderator : UserType.Viewer;
            return new ChatMessage(credentials?.TwitchUsername, Tag(tags, "user-id"), userName, Tag(tags, "display-name") is string d && d.Length > 0 ? d : userName,
                Tag(tags, "color"), System.Drawing.Color.Empty, EmoteSet.FromTag(Tag(tags, "emotes"), text), text, userType, channel, Tag(tags, "id"),
                Tag(tags, "subscriber") == "1" || HasBadge("subscriber"), subscribedMonths, Tag(tags, "room-id"), Tag(tags, "turbo") == "1",
                Tag(tags, "mod") == "1" || HasBadge("moderator"), isMe, HasBadge("broadcaster"), HasBadge("vip") || tags.ContainsKey("vip"),
                HasBadge("partner"), HasBadge("staff"), Noisy.NotSet, raw, text, badges, new CheerBadge(bits), bits, bits / 100d);
        }

        private static string Tag(Dictionary<string, string> tags, string key)
        {
            return tags.TryGetValue(key, out string value) ? value : "";
        }

        /// Splits "@tags :prefix COMMAND arg arg :trailing".
        private static void Parse(string line, out Dictionary<string, string> tags, out string prefix, out string command, out List<string> args)
        {
            tags = new Dictionary<string, string>();
            prefix = null;
            command = null;
            args = new List<string>();
            string rest = line;
            if (rest.StartsWith("@"))
            {
                int space = rest.IndexOf(' ');
                foreach (string pair in rest.Substring(1, space - 1).Split(';'))
                {
                    int eq = pair.IndexOf('=');
                    string value = eq < 0 ? "" : pair.Substring(eq + 1).Replace("\\s", " ").Replace("\\:", ";").Replace("\\\\", "\\");
                    tags[eq < 0 ? pair : pair.Substring(0, eq)] = value;
                }
                rest = rest.Substring(space + 1);
            }
            if (rest.StartsWith(":"))
            {
                int space = rest.IndexOf(' ');
                if (space < 0) return;
                prefix = rest.Substring(1, space - 1);
                rest = rest.Substring(space + 1);
            }
            int trailing = rest.IndexOf(" :");
            string head = trailing >= 0 ? rest.Substring(0, trailing) : rest;
            string[] parts = head.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            command = parts[0];
            args.AddRange(parts.Skip(1));
            if (trailing >= 0) args.Add(rest.Substring(trailing + 2));
        }
    }
}
