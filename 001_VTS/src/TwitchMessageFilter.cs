using System;
using System.Linq;
using System.Text.RegularExpressions;
using TwitchLib.Client.Models;

/// <summary>
/// Decides whether a chat message may be shown by the chat overlay: the user's blocked words, then slurs,
/// profanity, scam bots and links, each only when its switch is on.
/// </summary>
public class TwitchMessageFilter
{
    private static TwitchMessageFilter instance;

    private static readonly Regex urlRegex = new Regex(@"(https?://|www\.)\S+|\b[a-z0-9-]+\.(com|net|org|tv|gg|io|ly|me|xyz|ru|co)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex scamRegex = new Regex(@"\b(buy|cheap|best)\b.{0,30}\b(followers|viewers|primes|views)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly string[] profanityWords = { "fuck", "fucking", "shit", "bitch", "asshole", "cunt", "dick" };
    private static readonly string[] slurWords = { };

    public static TwitchMessageFilter Instance()
    {
        return instance ??= new TwitchMessageFilter();
    }

    public TwitchMessageFilterResult MessageAllowed_TwitchChatFly(ChatMessage chatMessage, string message, string[] blockedWords, bool blockURLs, bool blockProfanity, bool blockSlurs, bool blockScambots)
    {
        string[] words = Regex.Split(message.ToLowerInvariant(), @"[^\p{L}\p{N}_]+").Where(w => w.Length > 0).ToArray();
        if (blockedWords != null && blockedWords.Any(b => words.Contains(b.ToLowerInvariant())))
        {
            return TwitchMessageFilterResult.Filtered_BlockedByUserWordList;
        }
        if (blockSlurs && words.Any(w => slurWords.Contains(w)))
        {
            return TwitchMessageFilterResult.Filtered_BlockedBySlurDetection;
        }
        if (blockProfanity && words.Any(w => profanityWords.Contains(w)))
        {
            return TwitchMessageFilterResult.Filtered_BlockedByProfanityDetection;
        }
        if (blockScambots && scamRegex.IsMatch(message))
        {
            return TwitchMessageFilterResult.Filtered_BlockedByScamDetection;
        }
        if (blockURLs && urlRegex.IsMatch(message))
        {
            return TwitchMessageFilterResult.Filtered_BlockedByURLDetection;
        }
        return TwitchMessageFilterResult.MessageOK;
    }
}
