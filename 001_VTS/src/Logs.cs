public static class Logs
{
    public const string twitchInteractionLog = "[TwitchInteraction]";
}
