// The start's Twitch and Discord objects, as the scene holds them: the Twitch panel's on/off toggle and sign-in
// button are joined to its handlers, so a kept token with Twitch left on logs in at start.
using System;
using System.Collections.Generic;
using System.IO;
using Lean.Gui;
using UnityEngine;
using UnityEngine.Events;
using TwitchEventSubPayloads;

public static partial class Program
{
    static partial void StartTwitch()
    {
        // The token check address follows VTS_URL_REDIRECTS as the engine's web requests do (the check is sent by System.Net).
        TwitchOAuthCredentials.VALIDATE_URL = UnityEngine.Networking.UnityWebRequest.Redirected(TwitchOAuthCredentials.validationURL);
        OAuthDonePage page = Create<OAuthDonePage>();
        page.AuthReturnPage = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "001_VTS", "Assets", "OAuthDonePage.html")));
        Create<TwitchColors>();
        Create<TwitchEmoteDatabase>();
        Create<ExtraEmoteChecker>();
        TwitchEventSub eventSub = Create<TwitchEventSub>();
        // The scene's one TwitchInteraction: the hotkey triggers hold it, and it wakes once they exist (its Awake
        // reports its state to them).
        GameObject interactionObject = new GameObject(nameof(TwitchInteraction));
        interactionObject.SetActive(false);
        interactionObject.AddComponent<TwitchInteraction>();
        TwitchHotkeyTriggerConfig triggers = Create<TwitchHotkeyTriggerConfig>();
        interactionObject.SetActive(true);
        Log("started TwitchInteraction");
        JoinTwitchTriggers(eventSub, triggers);
        Create<TwitchChannelBadges>();
        Create<TwitchCheermotes>();
        Create<TwitchRedeemController>();
        Create<TwitchPowerupController>();
        Create<TwitchProfilePicFetcher>();
        Create<TwitchDropper>();
        Create<TwitchChatFly>().TwitchChatOverlayRenderer.Mat = new Material(Shader.Find("Chat Overlay Blit"));
        Create<TwitchUserTypeFilterConfig>();
        Create<TwitchViewerSpawner>();
        TwitchConfigItem config = Create<TwitchConfigItem>();
        JoinToggle(config.TwitchLoginOnOffToggle, config.ToggledOnOff);
        LeanButton signIn = new GameObject("Twitch Sign-In Button").AddComponent<LeanButton>();
        signIn.transform.SetParent(config.transform);
        signIn.OnClick.AddListener(config.RequestToken);
        Create<TwitchOAuthResponseListener>();
        Create<DiscordManager>();
    }

    // The scene's EventSub subscriptions, its event listeners (the hotkey triggers) and the model loader's events.
    static void JoinTwitchTriggers(TwitchEventSub eventSub, TwitchHotkeyTriggerConfig triggers)
    {
        eventSub.SubscriptionsList = new List<TwitchEventSub.TwitchEventSubSubscription>
        {
            Subscription(TwitchEventSubEventType.Channel_Follow, TwitchEventSubEventVersion.v2),
            Subscription(TwitchEventSubEventType.Channel_Subscribe, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_Subscription_Gift, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_Cheer, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_Raid, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_ChannelPointsCustomRewardRedemption_Add, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_Shoutout_Create, TwitchEventSubEventVersion.v1),
            Subscription(TwitchEventSubEventType.Channel_AdBreak_Begin, TwitchEventSubEventVersion.v1),
        };
        TwitchEventSubEvents receivers = eventSub.MessageEventReceivers;
        receivers.ChannelFollow = Listeners<ChannelFollowObject>(triggers.TwitchEventReceived_NewFollower);
        receivers.ChannelSubscribe = Listeners<ChannelSubscribeObject>(triggers.TwitchEventReceived_UserSubscribed);
        receivers.ChannelSubscriptionGift = Listeners<ChannelSubscriptionGiftObject>(triggers.TwitchEventReceived_GiftSubs);
        receivers.ChannelCheer = Listeners<ChannelCheerObject>(triggers.TwitchEventReceived_Cheer);
        receivers.ChannelRaid = Listeners<ChannelRaidObject>(triggers.TwitchEventReceived_GotRaid);
        receivers.ChannelPointRedeemed = Listeners<ChannelPointRedeemedObject>(triggers.TwitchEventReceived_ChannelRedeem);
        receivers.ChannelPowerUpRedeemed = Listeners<CustomPowerUpRedeemedObject>(triggers.TwitchEventReceived_ChannelPowerUp);
        receivers.ChannelShoutoutCreate = Listeners<ChannelShoutoutCreateObject>(triggers.TwitchEventReceived_ShoutoutGiven);
        receivers.ChannelAdBreakBegin = Listeners<ChannelAdBreakBeginObject>(triggers.TwitchEventReceived_AdBreakStarted);
        receivers.ChannelChatMessage = Listeners<ChannelChatMessageObject>(triggers.TwitchEventReceived_ChatMessage);

        VTubeStudioModelLoader loader = UnityEngine.Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        if (loader != null)
        {
            loader.modelLoadStarted.AddListener(triggers.ModelLoadStarted);
            loader.modelLoaded.AddListener(triggers.ModelLoaded);
            loader.modelUnloaded.AddListener(triggers.ModelUnloaded);
        }
    }

    static TwitchEventSub.TwitchEventSubSubscription Subscription(TwitchEventSubEventType type, TwitchEventSubEventVersion version)
    {
        return new TwitchEventSub.TwitchEventSubSubscription { EventType = type, EventVersion = version };
    }

    static UnityEvent<T> Listeners<T>(UnityAction<T> listener)
    {
        UnityEvent<T> unityEvent = new UnityEvent<T>();
        unityEvent.AddListener(listener);
        return unityEvent;
    }
}
