// The start's Twitch and Discord objects, as the scene holds them: the Twitch panel's on/off toggle and sign-in
// button are joined to its handlers, so a kept token with Twitch left on logs in at start. The chat overlay's message
// template holds the parts each message shown reads.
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
        // The scene's chat name colours: a chatter with no colour set gets a preset picked by name; one plain preset.
        GameObject colorsObject = new GameObject(nameof(TwitchColors));
        colorsObject.SetActive(false);
        colorsObject.AddComponent<TwitchColors>().ColorPresets.Add(new TwitchColors.TwitchColorPreset { Name = "White", NormalColor = Color.white, DarkModeColor = Color.white, LightModeColor = Color.black });
        colorsObject.SetActive(true);
        Log("started TwitchColors");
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
        TwitchChatFly chatFly = Create<TwitchChatFly>();
        chatFly.TwitchChatOverlayRenderer.Mat = new Material(Shader.Find("Chat Overlay Blit"));
        TwitchChatMessageTemplate(chatFly);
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

    // The chat overlay's message prefab (the overlay keeps it asleep: each message shown is a woken copy): its
    // SpawnedTwitchMessage, placed in the overlay camera's view, with the parts each copy has its own as children: the
    // text with its shake, the emote template (its emote, animation and sprite) and the badge stack with its badge
    // template; and the seven user-type badges it picks from (VIP, moderator, broadcaster, VTS, partner, founder,
    // artist). The parts added for real take the place of the blanks the scene fill gave.
    static void TwitchChatMessageTemplate(TwitchChatFly chatFly)
    {
        SpawnedTwitchMessage message = chatFly.TwitchMessageTemplate.AddComponent<SpawnedTwitchMessage>();
        message.TwitchMessageCamera = chatFly.TwitchChatCamera;
        message.MainText.transform.SetParent(message.transform);
        message.TextShakeAnim = message.MainText.gameObject.AddComponent<TextShakeAnimation>();
        for (int i = 0; i < 7; i++)
        {
            message.UserTypeSprites.Add(Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f)));
        }
        GameObject emote = message.MessageEmoteTemplate;
        emote.transform.SetParent(message.transform);
        SpawnedTwitchMessageEmote emoteParts = emote.AddComponent<SpawnedTwitchMessageEmote>();
        emoteParts.RendererWithShadow = TwitchChatSprite(emote);
        emoteParts.MainRenderer = emoteParts.RendererWithShadow.MainRenderer;
        emoteParts.ShadowRenderer = emoteParts.RendererWithShadow.ShadowRenderer;
        TwitchEmoteAnimation animation = emoteParts.RendererWithShadow.EmoteAnimation = emote.AddComponent<TwitchEmoteAnimation>();
        animation.EmoteObject_A = emoteParts.MainRenderer.transform;
        animation.EmoteObject_B = emoteParts.ShadowRenderer.transform;
        GameObject badges = new GameObject("Badges");
        badges.transform.SetParent(message.transform);
        message.MessageBadgeStack = badges.AddComponent<TwitchBadgeStack>();
        GameObject badge = new GameObject("Badge Template");
        badge.transform.SetParent(badges.transform);
        badge.SetActive(false);
        message.MessageBadgeStack.Template = TwitchChatSprite(badge);
        message.MessageBadgeStack.Template.EmoteAnimation = null; // a badge has no emote animation (the fill gave it the emote's)
    }

    // A chat sprite with its shadow: the sprite's and its shadow's renderers (the scene fill's) as children of its object.
    static SpriteRendererWithShadow TwitchChatSprite(GameObject holder)
    {
        SpriteRendererWithShadow sprite = holder.AddComponent<SpriteRendererWithShadow>();
        sprite.MainRenderer.transform.SetParent(holder.transform);
        sprite.ShadowRenderer.transform.SetParent(holder.transform);
        return sprite;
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
