namespace TwitchEventSubPayloads
{
    /// <summary>
    /// The channel-points reward a redemption is for.
    /// </summary>
    [System.Serializable]
    public class RewardObject
    {
        public string id;
        public string title;
        public int cost;
        public string prompt;
    }
}
