namespace TwitchEventSubPayloads
{
    /// <summary>
    /// The "transport" of a subscription: for the websocket method, the session the events go to.
    /// </summary>
    [System.Serializable]
    public class TransportObject
    {
        public string method;
        public string session_id;
    }
}
