// The start's Twitch and Discord objects, as the scene holds them.
using System;
using System.IO;
using UnityEngine;

public static partial class Program
{
    static partial void StartTwitch()
    {
        OAuthDonePage page = Create<OAuthDonePage>();
        page.AuthReturnPage = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "001_VTS", "Assets", "OAuthDonePage.html")));
        Create<TwitchColors>();
        Create<TwitchEmoteDatabase>();
        Create<ExtraEmoteChecker>();
        Create<TwitchEventSub>();
        Create<TwitchHotkeyTriggerConfig>();
        Create<TwitchChannelBadges>();
        Create<TwitchCheermotes>();
        Create<TwitchRedeemController>();
        Create<TwitchPowerupController>();
        Create<TwitchProfilePicFetcher>();
        Create<TwitchDropper>();
        Create<TwitchChatFly>();
        Create<TwitchUserTypeFilterConfig>();
        Create<TwitchViewerSpawner>();
        Create<TwitchConfigItem>();
        Create<TwitchOAuthResponseListener>();
        Create<TwitchInteraction>();
        Create<DiscordManager>();
    }
}
