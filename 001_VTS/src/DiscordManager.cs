using UnityEngine;

/// <summary>
/// Opens the community invite link in the system browser.
/// </summary>
public class DiscordManager : MonoBehaviour
{
    private const string DISCORD_URL = "https://discord.gg/";
    private const string DISCORD_VTS_INVITE_ID = "exampleinvite";

    /// <summary>
    /// Opens the Discord invite in the browser.
    /// </summary>
    public void JoinVTSDiscord()
    {
        // The full link is built from the base address followed by the invite ID.
        Application.OpenURL(DISCORD_URL + DISCORD_VTS_INVITE_ID);
    }
}
