/// <summary>
/// Endpoint strings for EventSub: the production subscription API and WebSocket, loopback
/// equivalents on port 8080 used in editor testing, a status endpoint, plus the POST method and
/// "websocket" transport name.
/// </summary>
public class TwitchEventSubConstants
{
    public const string TWITCH_STATUS_URL = "https://status.twitch.com/api/v2/status.json";
    public const string EVENT_SUB_API_URL = "https://api.twitch.tv/helix/eventsub/subscriptions";
    public const string EVENT_SUB_WEBSOCKET_URL = "wss://eventsub.wss.twitch.tv/ws";
    public const string EVENT_SUB_API_URL_LOCAL = "http://127.0.0.1:8080/eventsub/subscriptions";
    public const string EVENT_SUB_WEBSOCKET_URL_LOCAL = "ws://127.0.0.1:8080/ws";
    public const string EVENT_SUB_METHOD_POST = "POST";
    public const string EVENT_SUB_METHOD_WEBSOCKET = "websocket";
}
