/*
 * Receives Twitch chat messages, filters them, resolves their emotes and spawns each surviving
 * message as an on-screen object that the chat overlay camera renders. Chat input can arrive on
 * any thread through the static ReceivedMessage. It is queued and drained on the main thread in
 * Update, and each message then runs through the handleMessage coroutine. That coroutine filters
 * the message, applies permission and rate checks, caps the on-screen count and trims the text,
 * then finds emote words and downloads their images before spawnMessage instantiates the message.
 * Settings live in static fields that are loaded from ConfigManager at start, edited through the
 * multi-selection config window, and written back to ConfigManager on each change. Deletions from
 * chat moderation are marshalled onto the main thread and remembered by message ID, so a deleted
 * message cannot still appear after its emotes finish downloading.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Models;
using Emote = TwitchLib.Client.Models.Emote;

/// <summary>
/// Scene singleton that owns the chat message pipeline and its settings. It also receives the
/// config window's callbacks through IMultiSelectionWindowResultReceiver. Most state is static, so
/// the static entry points ReceivedMessage, ClearMessages and MessageWasDeletedCallback can use it
/// without holding the instance, and the instance methods reach back through Instance().
/// </summary>
public class TwitchChatFly : SingletonMonoBehaviour<TwitchChatFly>, IMultiSelectionWindowResultReceiver
{
  const string LOG_TAG = "[TwitchChatScroll]";
  /// <summary>
  /// Update drains at most this many plus one queued messages per processed frame, because its loop
  /// tests the counter with &lt;= before incrementing. Anything still queued after that is
  /// discarded.
  /// </summary>
  const int MSG_MAX_PER_FRAME = 45;
  /// <summary>
  /// Length in seconds of one per-user rate-limit window. Update clears the per-user counters once
  /// this much time has accumulated. loadFromConfig also uses this value as the lower clamp for the
  /// maximum message length.
  /// </summary>
  const int RATE_LIMIT_SECS = 10;

  /// <summary>
  /// Message counts per chat username within the current rate-limit window. handleMessage
  /// increments the count on every message that reaches the rate-limit step, even when the limit is
  /// disabled or the message is then rejected. Update empties it when the window ends.
  /// </summary>
  private Dictionary<string, int> perUserMessageCountTracker = new Dictionary<string, int>();
  
  /// <summary>
  /// True while the config window built by ShowConfig is open. MultiSelectWindowEvent ignores every
  /// event while it is false, and SetOn updates the on/off toggle only while it is true.
  /// </summary>
  private bool twitchChatScrollConfigActive = false;
  /// <summary>
  /// The request currently shown in the config window. It is rebuilt on each ShowConfig call and
  /// disposed when the window finishes.
  /// </summary>
  private MultiSelectionWindowRequest twitchChatScrollConfig;

  public Transform TwitchMessageContainer;

  public GameObject TwitchMessageTemplate;

  public TwitchChatFlyTexGrabber TwitchTextureGrabber;

  public PostPPCameraBlit TwitchChatOverlayRenderer;

  public Camera TwitchChatCamera;

  public RawImage BackgroundImage;

  public const float MIN_OPACITY = 0.1f;
  
  public const float ROT_RANGE_BASE = 10f;
  public const float ROT_RANGE_RANDOM = 10f;

  /// <summary>
  /// Upper clamp for the on-screen message count (40 * 8 = 320). It is used both when loading
  /// config and as the maximum on the config slider.
  /// </summary>
  public const int ABSOLUTE_MAX_MSG = 40 * 8;
  
  /// <summary>
  /// Upper clamp for the per-user messages-per-window setting, matching the slider maximum of 50 in
  /// ShowConfig.
  /// </summary>
  public const int ABSOLUTE_MAX_MSG_PER_SEC_USER = 50;

  public const bool DEFAULT_INFRONT = false;
  public const float DEFAULT_OPACITY = 1f;
  public const float DEFAULT_GRAYSCALE = 0f;

  public const float DEFAULT_MESSAGE_SPEED = 1f;
  public const float DEFAULT_MESSAGE_RANDOM_SPEED = 0.9f;
  public const float DEFAULT_MESSAGE_SIZE = 1f;
  public const float DEFAULT_MESSAGE_RANDOM_SIZE = 0.9f;

  public const float DEFAULT_SHADOW_OPACITY = 0.7f;
  private Color shadowColor = new Color( 0f, 0f, 0f, DEFAULT_SHADOW_OPACITY );
  public const float DEFAULT_SHADOW_DISTANCE = 0.7f;
  public const float DEFAULT_BASE_ROTATION = 0f;
  public const float DEFAULT_RANDOM_ROTATION = 0f;

  public const float DEFAULT_Y_AREA_WIDTH = 1f;
  public const float DEFAULT_Y_AREA_CENTER = 0f;
  
  public const string DEFAULT_BLOCKED_WORD_LIST = "";
  public const bool DEFAULT_BLOCK_SLURS = true;
  public const bool DEFAULT_BLOCK_PROFANITY = false;
  public const bool DEFAULT_BLOCK_URLS = false;
  public const bool DEFAULT_BLOCK_SCAMBOTS = true;

  public const int DEFAULT_MAX_MSG_LEN = 600;
  
  public const int DEFAULT_MAX_MSG_COUNT = 130;
  public const bool DEFAULT_DELETE_OLD_MSGS = true;

  public const float DEFAULT_ANIM_SPEED = 1f;
  public const bool DEFAULT_SYNC_EMOTE_ANIMATIONS = true;
  
  public const bool DEFAULT_REQUIRE_SUB = false;
  public const bool DEFAULT_REQUIRE_SP = false;

  public const float DEFAULT_SP_ANIM_PERCENTAGE_VIP = 15f;
  public const float DEFAULT_SP_ANIM_PERCENTAGE_NML = 0f;
  
  public const bool DEFAULT_EXCLUDE_YOU_FILTER = true;
  
  public const bool DEFAULT_THROW_IN_ANIMATION = true;
  
  public const int DEFAULT_MAX_MSG_USER_PER_SECS = 20;
  public const bool DEFAULT_DO_USER_RATELIMIT = false;

  public const bool DEFAULT_SHOW_NOTIFICATIONS = true;

  private static bool debug = false;

  private static int exampleMessageIDCounter = 0;

  /// <summary>
  /// IDs of messages removed by moderation or by deleteMessagesNow. spawnMessage checks this set so
  /// a message deleted while its emotes were still downloading is never instantiated.
  /// </summary>
  private HashSet<string> IDsOfDeletedMessages = new HashSet<string>();

  /// <summary>
  /// Blocked words split from blockedWordList on spaces, rebuilt by setBlockedWordList and passed
  /// to the message filter for each message.
  /// </summary>
  private string[] blockedWords = new string[0];

  /// <summary>
  /// Config-window item for the feature's on/off toggle, kept so SetOn can flip the visible toggle
  /// when the state changes from elsewhere. It is set to null when the window closes.
  /// </summary>
  private static MultiSelectionItemData onOffItem = null;

  /// <summary>
  /// Thread-safe hand-off between ReceivedMessage, which may be called from a chat client thread,
  /// and Update on the main thread.
  /// </summary>
  private static ConcurrentQueue<ChatMessage> receivedMessages =
    new ConcurrentQueue<ChatMessage>();

  /// <summary>
  /// Reusable buffer for the messages taken from the queue during one processed frame. It is
  /// cleared at the start of each drain.
  /// </summary>
  private static List<ChatMessage> allMessagesReceivedSinceLastFrame =
    new List<ChatMessage>();

  /// <summary>
  /// Spawned messages in spawn order, so index 0 is the oldest still registered. Entries are
  /// removed only in MessageWasDeletedCallback, and the oldest-first deletion in
  /// deleteOneMessageNow and updatedAllowedMessageCountDeleteMessagesOverLimit relies on this
  /// order.
  /// </summary>
  private static List<SpawnedTwitchMessage> allSpawnedMessages = new List<SpawnedTwitchMessage>();

  /// <summary>
  /// Counts frames so Update processes the queue on every second frame only. It is reset to 0 on
  /// each processed frame.
  /// </summary>
  private static int frameCounter = 0;
  
  /// <summary>
  /// Second counter used for the per-user ratelimiter.
  /// </summary>
  private static float secondCounterRateLimit = 0f;

  /// <summary>
  /// Suppresses repeated "feature is off" info windows from the test button. It is reset after 1.1
  /// seconds by allowShowingError.
  /// </summary>
  private static bool canShowTurnedOffError = true;

  /// <summary>
  /// Master switch for the feature. ReceivedMessage drops input while it is false, Update does
  /// nothing, and handleMessage checks it again just before spawning.
  /// </summary>
  private static bool on = false;

  private static bool inFront = DEFAULT_INFRONT;
  private static float opacity = DEFAULT_OPACITY;
  private static float grayscale = DEFAULT_GRAYSCALE;

  // control spawned message flying speed.
  private static float messageSpeed = DEFAULT_MESSAGE_SPEED;
  private static float messageRandomSpeed = DEFAULT_MESSAGE_RANDOM_SPEED;

  private static float messageSize = DEFAULT_MESSAGE_SIZE;
  private static float messageRandomSize = DEFAULT_MESSAGE_RANDOM_SIZE;

  // control text shadow properties.
  private static float shadowOpacity = DEFAULT_SHADOW_OPACITY;
  private static float shadowDistance = DEFAULT_SHADOW_DISTANCE;

  // control spawn rotation angle.
  // rotation base from -ROT_RANGE_BASE and +ROT_RANGE_BASE
  private static float baseRotation = DEFAULT_BASE_ROTATION;

  // adds random rotation: between 0 and ROT_RANGE_RANDOM.
  // can be both positive and negative.
  private static float randomRotation = DEFAULT_RANDOM_ROTATION;

  // determines spawn "space" on the Y-axis.
  private static float yAreaWidth = DEFAULT_Y_AREA_WIDTH;
  private static float yAreaCenter = DEFAULT_Y_AREA_CENTER;
  /// <summary>
  /// Range indicator used by showFlyInRange to preview the vertical spawn area while the Y settings
  /// are being edited.
  /// </summary>
  private static SideRangeIndicator sideRange;

  // animation speed for emotes:
  private static float animationSpeed = DEFAULT_ANIM_SPEED;
  private static bool syncEmoteAnimations = DEFAULT_SYNC_EMOTE_ANIMATIONS;

  // filtering properties:
  private static string blockedWordList = DEFAULT_BLOCKED_WORD_LIST;
  private static bool blockSlurs = DEFAULT_BLOCK_SLURS;
  private static bool blockProfanity = DEFAULT_BLOCK_PROFANITY;
  private static bool blockURLs = DEFAULT_BLOCK_URLS;
  private static bool blockScambots = DEFAULT_BLOCK_SCAMBOTS;
  /// <summary>
  /// Character limit applied by cutMessageIfTooLong. It is clamped to 10..600 on load, and trimming
  /// is skipped entirely when the limit is 580 or above.
  /// </summary>
  private static int maxMessageLength = DEFAULT_MAX_MSG_LEN;

  /// <summary>
  /// Cap on spawned messages. handleMessage compares spawnedMessages against it before each spawn.
  /// </summary>
  private static int maxMessagesOnScreen = DEFAULT_MAX_MSG_COUNT;
  private static bool deleteOldestMessages = DEFAULT_DELETE_OLD_MSGS;

  // message permissions:
  private static bool requireSubscribe = DEFAULT_REQUIRE_SUB;
  /// <summary>
  /// When true, only the broadcaster, moderators and users counted as artists may use the feature,
  /// regardless of requireSubscribe; see userCanUse.
  /// </summary>
  private static bool requireYouModVIP = DEFAULT_REQUIRE_SP;

  /// <summary>
  /// Percent chance (0..100) that a special animation is added for special users; the next field
  /// holds the chance for everyone else. determineAnimations divides by 100 before rolling.
  /// </summary>
  private static float specialAnimChanceVIP = DEFAULT_SP_ANIM_PERCENTAGE_VIP;
  private static float specialAnimChanceNML = DEFAULT_SP_ANIM_PERCENTAGE_NML;
  
  // filter out mods and VIPs?
  private static bool youModsExcludedFilter = DEFAULT_EXCLUDE_YOU_FILTER;
  
  // enable the speedFlyIn animation?
  private static bool throwInAnimation = DEFAULT_THROW_IN_ANIMATION;

  // per user ratelimiter properties:
  private static int maxMsgPerUserPer10Secs = DEFAULT_MAX_MSG_USER_PER_SECS;
  /// <summary>
  /// Enables rejection of messages above maxMsgPerUserPer10Secs. The counters in
  /// perUserMessageCountTracker are maintained either way.
  /// </summary>
  private static bool doPerUserRateLimit = DEFAULT_DO_USER_RATELIMIT;

  // show notifications:
  private static bool showNotifications = DEFAULT_SHOW_NOTIFICATIONS;

  /// <summary>
  /// Live count of spawned messages, serialized so it is visible in the inspector. It rises in
  /// spawnMessage and falls only in MessageWasDeletedCallback, so it drops after a delete is
  /// reported back rather than when DeleteNow is called.
  /// </summary>
  [SerializeField]
  private int spawnedMessages = 0;

  private void Awake()
  {
    // Deactivates the template so the template object itself never appears. Spawned copies are
    // created from it in spawnMessage.
    TwitchMessageTemplate.SetActive( false );
    InitializeSingleton( this );
  }

  // Start is called before the first frame update
  private void Start()
  {
    // Forced off first, then loadFromConfig restores the saved state. The delayed
    // checkOnInitiallyDelayed call below performs the full SetOn for a saved "on" state.
    on = false;
    sideRange = SingletonMonoBehaviour<SideRangeIndicator>.Instance();
    // Cached in a static field so the filter is available to every handleMessage coroutine.
    messageFilter = TwitchMessageFilter.Instance();
    loadFromConfig();
    // After 4.34 seconds, re-applies a saved "on" state through SetOn with initial = true, so no
    // notification is pushed at startup.
    Invoke( "checkOnInitiallyDelayed", 4.34f );
  }

  private static TwitchMessageFilter messageFilter;
  
  /// <summary>
  /// Reads every setting from ConfigManager with its default, clamps each into the range the config
  /// window offers, and pushes the results to the renderer, emote animation timing, shadows and
  /// emote-source flags. It must run before messages are processed, because the static fields it
  /// fills are read by the whole pipeline.
  /// </summary>
  private void loadFromConfig()
  {
    on = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_ONOFF, false );
    inFront = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_INFRONT, DEFAULT_INFRONT );

    opacity = ConfigManager.GetFloat( ConfigManager.C_TW_F_SCROLL_OPACITY, DEFAULT_OPACITY )
      .ClampBetween( MIN_OPACITY, 1f );

    grayscale = ConfigManager.GetFloat( ConfigManager.C_TW_F_SCROLL_GRAYSCALE, DEFAULT_GRAYSCALE )
      .ClampBetween( 0f, 1f );

    // The speed floor reuses MIN_OPACITY (0.1), so speeds load within 0.1..10, matching the slider
    // range in ShowConfig. The size setting below uses the same 0.1 floor.
    messageSpeed = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_SPEED, DEFAULT_MESSAGE_SPEED )
      .ClampBetween( MIN_OPACITY, 10f );

    messageRandomSpeed = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SPEED, DEFAULT_MESSAGE_RANDOM_SPEED )
      .ClampBetween( 0f, 1f );

    messageSize = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_SIZE, DEFAULT_MESSAGE_SIZE )
      .ClampBetween( MIN_OPACITY, 2f );

    messageRandomSize = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SIZE, DEFAULT_MESSAGE_RANDOM_SIZE )
      .ClampBetween( 0f, 1f );

    shadowOpacity = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_SHADOW_OPACITY, DEFAULT_SHADOW_OPACITY )
      .ClampBetween( 0f, 1f );

    shadowDistance = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_SHADOW_DISTANCE, DEFAULT_SHADOW_DISTANCE )
      .ClampBetween( -1f, 1f );

    baseRotation = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_BASE_ROTATION, DEFAULT_BASE_ROTATION )
      .ClampBetween( -10f, 10f );

    // Loaded within -10..10, while the config slider offers 0..10.
    randomRotation = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_RANDOM_ROTATION, DEFAULT_RANDOM_ROTATION )
      .ClampBetween( -10f, 10f );

    yAreaWidth = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_Y_AREA_WIDTH, DEFAULT_Y_AREA_WIDTH )
      .ClampBetween( 0f, 1f );

    yAreaCenter = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_Y_AREA_CENTER, DEFAULT_Y_AREA_CENTER )
      .ClampBetween( -1f, 1f );

    // Clamped between RATE_LIMIT_SECS (10) and DEFAULT_MAX_MSG_LEN (600), the same 10..600 range
    // as the slider.
    maxMessageLength = ConfigManager
      .GetInt( ConfigManager.C_TW_F_SCROLL_MAX_MSG_LEN, DEFAULT_MAX_MSG_LEN )
      .ClampBetween( RATE_LIMIT_SECS, DEFAULT_MAX_MSG_LEN );

    blockedWordList = ConfigManager.GetString( ConfigManager.C_TW_F_SCROLL_BLOCKED_WORD_LIST, DEFAULT_BLOCKED_WORD_LIST );
    blockSlurs = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_SLURS, DEFAULT_BLOCK_SLURS );
    blockProfanity = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_PROFANITY, DEFAULT_BLOCK_PROFANITY );
    blockURLs = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_URLS, DEFAULT_BLOCK_URLS );
    blockScambots = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_SCAMBOTS, DEFAULT_BLOCK_SCAMBOTS );

    maxMessagesOnScreen = ConfigManager.GetInt( ConfigManager.C_TW_F_SCROLL_MAX_MSG_ON_SCREEN, DEFAULT_MAX_MSG_COUNT );
    // Keeps the count between 1 and ABSOLUTE_MAX_MSG (320). A stored 0 becomes 1 and a stored 1000
    // becomes 320.
    maxMessagesOnScreen = maxMessagesOnScreen.ClampBetween( 1, ABSOLUTE_MAX_MSG );
    
    deleteOldestMessages = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_DELETE_OLDEST_MSG, DEFAULT_DELETE_OLD_MSGS );

    requireSubscribe = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_REQUIRE_SUBSCRIBE, DEFAULT_REQUIRE_SUB );
    requireYouModVIP = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP, DEFAULT_REQUIRE_SP );

    specialAnimChanceVIP = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_SP_ANIM_VIP, DEFAULT_SP_ANIM_PERCENTAGE_VIP )
      .ClampBetween( 0f, 100f );

    specialAnimChanceNML = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_SP_ANIM_NML, DEFAULT_SP_ANIM_PERCENTAGE_NML )
      .ClampBetween( 0f, 100f );
    
    youModsExcludedFilter = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EXCLUDE_YOU_FILTER, DEFAULT_EXCLUDE_YOU_FILTER );
    throwInAnimation = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_THROW_IN_ANIMATION, DEFAULT_THROW_IN_ANIMATION );
    
    syncEmoteAnimations = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION, DEFAULT_SYNC_EMOTE_ANIMATIONS );
    
    animationSpeed = ConfigManager
      .GetFloat( ConfigManager.C_TW_F_SCROLL_ANIMATION_SPEED, DEFAULT_ANIM_SPEED )
      .ClampBetween( 0f, 2f );
    
    maxMsgPerUserPer10Secs = ConfigManager
      .GetInt( ConfigManager.C_TW_F_SCROLL_USER_RATELIMIT, DEFAULT_MAX_MSG_USER_PER_SECS )
      .ClampBetween( 1, ABSOLUTE_MAX_MSG_PER_SEC_USER );

    doPerUserRateLimit = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_DO_USER_RATELIMIT, DEFAULT_DO_USER_RATELIMIT );
    
    showNotifications = ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_SHOW_NOTIFICATIONS, DEFAULT_SHOW_NOTIFICATIONS );

    // Emote playback speed and synchronization are static settings on the emote component, so they
    // take effect for every emote at once.
    SpawnedTwitchMessageEmote.TimeScale = animationSpeed.ClampBetween( 0f, 2f );
    SpawnedTwitchMessageEmote.SyncEmotes = syncEmoteAnimations;

    // A missing or oversized blocked-word list is replaced by an empty string or shortened to 512
    // characters, and the corrected value is saved back so the stored config matches what is used.
    if ( blockedWordList == null || blockedWordList.Length > 512 )
    {
      blockedWordList = blockedWordList == null ? string.Empty : blockedWordList;
      blockedWordList = blockedWordList.ShortenIfLongerThan( 512 );
      
      ConfigManager.SetString( ConfigManager.C_TW_F_SCROLL_BLOCKED_WORD_LIST, blockedWordList );
    }
    
    // Pushes the loaded visual settings to the overlay renderer and rebuilds the blocked-word
    // array. setOpacity clamps with Clamp01, so the 0.1 floor applied above comes from this method
    // alone.
    setOpacity( opacity );
    setInFront( inFront );
    setGrayscale( grayscale );
    setBlockedWordList( blockedWordList );

    // Emote-source flags default to including channel emotes and excluding global ones for each of
    // the three third-party sources.
    TwitchChatFlyIncludedEmotes.Include_BTTV_User =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_USER, true );

    TwitchChatFlyIncludedEmotes.Include_BTTV_Global =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL, false );
    
    TwitchChatFlyIncludedEmotes.Include_7TV_User =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_USER, true );

    TwitchChatFlyIncludedEmotes.Include_7TV_Global =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_GLOBAL, false );
    
    TwitchChatFlyIncludedEmotes.Include_FFZ_User =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_USER, true );

    TwitchChatFlyIncludedEmotes.Include_FFZ_Global =
      ConfigManager.GetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL, false );

    // The shadow colour is black with the configured opacity. setShadowProperties applies it only
    // to messages already spawned, and new messages get it in spawnMessage.
    shadowColor = new Color( 0f, 0f, 0f, shadowOpacity );
    setShadowProperties();
  }

  /// <summary>
  /// Invoked by name from Start, so renaming it requires updating that string.
  /// </summary>
  private void checkOnInitiallyDelayed()
  {
    if ( on )
      SetOn( true, true, false );
  }

  /// <summary>
  /// Switches the feature on or off. Any queued input is discarded and every spawned message is
  /// deleted instantly in both directions, so turning on always starts from an empty screen. A
  /// notification is pushed only when notifications are enabled, the call is not the startup call,
  /// and it came from a hotkey. If the config window is open, its toggle is synced to the new
  /// state.
  /// </summary>
  public void SetOn( bool show, bool initial, bool fromHotkey )
  {
    Debug.Log( "[TwitchInteraction] Turning " + (show ? "on" : "off") + " Twitch Chat Scroll." );

    // Drains messages received before the switch so none of them are processed under the new
    // state.
    while ( !receivedMessages.IsEmpty )
      receivedMessages.TryDequeue( out _ );

    on = show;

    // Passes instantDelete = true so messages vanish without their removal animation.
    DeleteAllMessagesNow( true );

    // Recomputed after the deletion so rendering turns off when nothing is left or the feature is
    // off.
    turnRenderingOnOffDependingOnMessages();

    if ( showNotifications && !initial )
    {
      if ( fromHotkey )
      {
        var item = StringHelper.EmphasisNonBold( L.GetString( "twitch_ft_message_fly_sel_1" ) );
        var onOffString = on
          ? L.GetString( "m_status_on" )
          : L.GetString( "m_status_off" );

        var infoType = on ? InfoPushdownType.CatWao : InfoPushdownType.CatWoozy;
        InfoPushdown.Instance()
          .Push( infoType, item + ":  " + onOffString, 3 );
      }
    }

    if ( twitchChatScrollConfigActive )
      if ( onOffItem != null && onOffItem.UIEntryItem != null &&
           onOffItem.UIEntryItem.OnOffToggle != null )
        onOffItem.UIEntryItem.OnOffToggle.Set( show );
  }

  /// <summary>
  /// Enables the texture grabber, overlay camera and blit renderer only while the feature is on and
  /// at least one message is spawned, keeping the overlay work idle otherwise. It is called after
  /// every spawn, every reported deletion and every on/off change. Before enabling, the grabber
  /// checks whether its texture must be rebuilt after a config change.
  /// </summary>
  private void turnRenderingOnOffDependingOnMessages()
  {
    var anySpawned = spawnedMessages > 0;
    var renderingOn = on && anySpawned;
    
    // make sure to recreate texture after config change.
    if ( renderingOn )
    {
      TwitchTextureGrabber.CheckIfTextureShouldBeRecreated();
    }

    TwitchTextureGrabber.enabled = renderingOn;
    TwitchChatCamera.enabled = renderingOn;
    TwitchChatOverlayRenderer.enabled = renderingOn;

    // The background image is switched off here together with rendering; this method never
    // switches it back on.
    if ( !renderingOn )
    {
      BackgroundImage.enabled = false;
    }
  }

  // Update is called once per frame
  private void Update()
  {
    // Nothing runs while off. This also pauses the rate-limit timer and the synchronized emote
    // clock.
    if ( !on )
      return;

    // do per-user rate-limiting with PerUserMessageCountTracker.
    if ( secondCounterRateLimit > RATE_LIMIT_SECS )
    {
      // Once more than RATE_LIMIT_SECS have accumulated, all per-user counts reset together. This
      // is a fixed window, not a sliding one: a user limited to 20 can send 20 messages just
      // before the reset and 20 more just after.
      perUserMessageCountTracker.Clear();
      secondCounterRateLimit = 0f;
    }
    else
    {
      secondCounterRateLimit += Time.deltaTime;
    }
    
    // Advances the shared clock that synchronized emote animations read, scaled by the configured
    // animation speed.
    SpawnedTwitchMessageEmote.SynchronizedEmoteTime +=
      SpawnedTwitchMessageEmote.TimeScale * Time.deltaTime;

    frameCounter++;

    // Queue processing happens on even frames only, halving how often coroutines are started.
    if ( frameCounter % 2 != 0 )
      return;

    frameCounter = 0;

    allMessagesReceivedSinceLastFrame.Clear();

    var dequeueCounter = 0;
    // With 60 messages queued, the counter admits iterations 1 to 46, so 46 are handled and the
    // remaining 14 are dropped by the drain below. A failed TryDequeue still uses up one slot.
    while ( !receivedMessages.IsEmpty && dequeueCounter <= MSG_MAX_PER_FRAME )
    {
      dequeueCounter++;

      if ( !receivedMessages.TryDequeue( out var newDequeuedMessage ) )
        continue;

      if ( newDequeuedMessage != null )
        allMessagesReceivedSinceLastFrame.Add( newDequeuedMessage );
    }

    // Each message gets its own coroutine, so messages are filtered, downloaded and spawned
    // independently and may finish out of order.
    foreach ( var message in allMessagesReceivedSinceLastFrame )
    {
      StartCoroutine( handleMessage( message ) );
    }
    
    // Whatever exceeded the per-frame limit is discarded rather than carried over, so a chat burst
    // cannot build up a backlog.
    while ( !receivedMessages.IsEmpty )
      receivedMessages.TryDequeue( out _ );
  }

  /// <summary>
  /// Entry point for incoming chat. Messages are dropped while the feature is off or when
  /// messageValid rejects them; otherwise they are queued for the next processed frame.
  /// </summary>
  public static void ReceivedMessage( ChatMessage chatMessage )
  {
    if( !on || !messageValid( chatMessage ) )
      return;

    receivedMessages.Enqueue( chatMessage );
  }

  /// <summary>
  /// A message is usable only if it has non-blank text, username and display name and a non-null
  /// emote list. Later steps read these fields without checking them again.
  /// </summary>
  private static bool messageValid( ChatMessage chatMessage )
  {
    return chatMessage != null &&
           chatMessage.Message != null &&
           chatMessage.Message.Length > 0 &&
           !chatMessage.Message.IsNullOrEmptyOrWhitespace() &&
           chatMessage.Username != null &&
           chatMessage.Username.Length > 0 &&
           !chatMessage.Username.IsNullOrEmptyOrWhitespace() &&
           chatMessage.DisplayName != null &&
           chatMessage.DisplayName.Length > 0 &&
           !chatMessage.DisplayName.IsNullOrEmptyOrWhitespace() &&
           chatMessage.EmoteSet != null &&
           chatMessage.EmoteSet.Emotes != null;
  }

  /// <summary>
  /// Processes one message from start to finish. It waits a short random delay, normalizes
  /// whitespace, runs the content filter, the permission check, the per-user rate limit and the
  /// on-screen cap. Then it trims the text, collects emote names and image URLs from several
  /// sources, locates them in the text, downloads their images and spawns the message. Each yield
  /// lets later messages proceed, and any rejection ends the coroutine with yield break.
  /// </summary>
  private IEnumerator handleMessage( ChatMessage chatMessage )
  {
    // offset the actual spawn time a bit to not bunch them up all in one frame:
    yield return new WaitForSeconds( Random.Range( 0.01f, 0.08f ) );

    var message = chatMessage.Message.Trim();
    // Collapses every whitespace run into a single space so that splitting on ' ' and the padded "
    // word " search below line up with the text. For example, "  hi\t\tthere  " becomes "hi
    // there".
    message = Regex.Replace( message, "\\s+", " " ).Trim();

    Dictionary<string, string> emoteURLs = new Dictionary<string, string>();
    var emoteCounter = 0;

    if ( debug )
    {
      Debug.Log( LOG_TAG + " Requested to spawn Twitch message: \"" + message + "\"." );
    }

    // When youModsExcludedFilter is on, the broadcaster and VIPs skip the content filter
    // completely. Moderators are not covered by this check.
    var userIsMeOrVIP = chatMessage.IsBroadcaster || chatMessage.IsVip;
    var filterResult = youModsExcludedFilter && userIsMeOrVIP
      ? TwitchMessageFilterResult.MessageOK
      : messageFilter.MessageAllowed_TwitchChatFly(
        chatMessage, message,
        blockedWords,
        blockURLs,
        blockProfanity,
        blockSlurs,
        blockScambots
      );

    if ( filterResult != TwitchMessageFilterResult.MessageOK )
    {
      Debug.Log(
        "[TwitchChatScroll] " +
        $"Message sent by user \"{chatMessage.Username}\" (user ID = {chatMessage.UserId}) " +
        string.Format(
          "was filtered and will not be shown. Reason: {0}",
          filterResult
        )
      );

      yield break;
    }

    // Special users, who get the special-animation chance for VIPs, are artists (VIPs or those
    // passing CheckArtist), the broadcaster and moderators.
    var userIsArtist = chatMessage.IsVip || SpawnedTwitchMessage.CheckArtist( chatMessage );
    var userIsSpecial = userIsArtist || chatMessage.IsBroadcaster || chatMessage.IsModerator;
    
    // The permission check runs after the content filter, so a message from a user without
    // permission is filtered first, and logged if the filter rejects it.
    if ( !userCanUse( chatMessage.IsBroadcaster, chatMessage.IsModerator, userIsArtist, chatMessage.IsSubscriber ) )
    {
      if ( debug )
      {
        Debug.Log( "[TwitchChatScroll] User cannot use this feature due to sub/mod/VIP usage restrictions." );
      }

      yield break;
    }

    // do per-user message rate-limiting (simple tracker according to user ID)
    {
      // Counts are keyed by Username despite the variable name. The count rises before the limit
      // is tested, so with a limit of 20 the 21st message in a window is rejected, and every later
      // one in that window is counted and rejected as well.
      var userDisplayName = chatMessage.Username;

      if ( perUserMessageCountTracker.ContainsKey( userDisplayName ) )
        perUserMessageCountTracker[userDisplayName] += 1;
      else
        perUserMessageCountTracker.Add( userDisplayName, 1 );

      // above the limit -> skip (only if per-user rate-limit enabled)
      if ( perUserMessageCountTracker[userDisplayName] > maxMsgPerUserPer10Secs &&
           doPerUserRateLimit )
      {
        if ( debug )
        {
          Debug.Log(
            $"{LOG_TAG} User \"{userDisplayName}\" is " +
            $"currently rate-limited within the most recent {RATE_LIMIT_SECS} second period."
          );
        }

        yield break;
      }
    }

    // At or above the cap, the oldest message is deleted and this one still spawns, or, when
    // deletion of old messages is off, this one is dropped. spawnedMessages falls only after the
    // deletion is reported back, so updatedAllowedMessageCountDeleteMessagesOverLimit in
    // spawnMessage catches any overshoot.
    if ( spawnedMessages >= maxMessagesOnScreen )
    {
      if ( deleteOldestMessages )
      {
        if ( debug )
          Debug.Log(
            $"{LOG_TAG} " +
            $"Too many messages spawned ({spawnedMessages} >= {maxMessagesOnScreen}). " +
            "Will remove the oldest message first."
          );

        deleteOneMessageNow();
      }
      else
      {
        if ( debug )
        {
          Debug.Log(
            $"{LOG_TAG} " +
            $"Too many messages spawned ({spawnedMessages} >= {maxMessagesOnScreen}). " +
            "Will not spawn this one."
          );
        }

        yield break;
      }
    }
    else
    {
      if ( debug )
      {
        Debug.Log(
          $"{LOG_TAG} " +
          $"Message count: {spawnedMessages}. " +
          $"Maximum allowed: {maxMessagesOnScreen}. " +
          "Message could be spawned."
        );
      }
    }
    
    // Trimming is skipped when the limit is 580 or more, so settings from 580 to 600 leave the
    // text uncut.
    if ( maxMessageLength < 580 && message.Length > maxMessageLength )
    {
      message = cutMessageIfTooLong( message );
    }

    // messageValid has already checked these references; the fallback gives an empty list if they
    // are null.
    var emoteSet = chatMessage != null && chatMessage.EmoteSet != null &&
                   chatMessage.EmoteSet.Emotes != null
      ? chatMessage.EmoteSet.Emotes
      : new List<Emote>();

    // For messages passing CheckIsVTS, fake emote words are added with their own name as the URL
    // value. They count toward emoteCounter like real emotes.
    if ( SpawnedTwitchMessage.CheckIsVTS( chatMessage ) )
    {
      var fakeEmotes = EmoteInTwitchMessage.GetContainedFakeEmotes( message );

      foreach ( var fakeEmote in fakeEmotes )
      {
        if ( !emoteURLs.ContainsKey( fakeEmote ) )
          emoteURLs.Add( fakeEmote, fakeEmote );

        emoteCounter++;
      }
    }

    // The emote dictionary is keyed by the emote's text, and the first source to add a name wins.
    // Sources are added in order: fake emotes, Twitch emotes, extra emotes, cheermotes.
    // emoteCounter counts every entry seen, including duplicates, and later limits how many words
    // are matched.
    foreach ( var emote in emoteSet )
    {
      var emoteID = emote.Id;
      var url =  $"https://static-cdn.jtvnw.net/emoticons/v2/{emoteID}/default/dark/3.0" ;
      if ( !emoteURLs.ContainsKey( emote.Name ) )
        emoteURLs.Add( emote.Name, url );

      emoteCounter++;
    }

    // Waiting for the end of the frame spreads the extra-emote lookup for each message over a
    // later point in the frame.
    yield return new WaitForEndOfFrame();

    var featureType = FeatureThatUsesTwitchEmotes.TwitchMessageScroll;
    var extraEmotes = ExtraEmoteChecker.GetEmotes( message, featureType );
    foreach ( var emote in extraEmotes )
    {
      // Each extra emote's type is resolved before its URL is read, so URL must not be read before
      // this yield completes.
      yield return emote.DetermineSevenTVType();

      var url = emote.URL;

      if ( !emoteURLs.ContainsKey( emote.Name ) )
        emoteURLs.Add( emote.Name, url );

      emoteCounter++;
    }
    

    // now retrieve the bits, and check if they are referenced in the message:
    var bits = chatMessage.Bits;
    // Cheermotes are considered only when Twitch reported bits for the message.
    if ( bits > 0 )
    {
      var allBitsURLs =
        TwitchCheermotes.Instance().GetAllCheermoteURLs( message );

      // TotalBitsFoundInMessage is read from the first entry only, and an empty or null result
      // skips cheermotes altogether.
      if ( allBitsURLs != null && allBitsURLs.Count > 0 && allBitsURLs[0] != null )
      {
        // calculate how many bits were found in the text in total:
        var allBitsInMessage = allBitsURLs[0].TotalBitsFoundInMessage;

        if ( debug )
        {
          Debug.Log( LOG_TAG +
                     $" Expected bits in message {bits}. Found bits in message: {allBitsInMessage}." );
        }

        // found more bits in text than twitch even reported receiving:
        if ( allBitsInMessage > (bits * 2) + 155 )
        {
          if ( debug )
          {
            Debug.Log( "[TwitchChatScroll] Found more bits than reported by Twitch." );
          }
        }
        else
        {
          // Cheermotes are accepted only if the text does not claim more than twice the reported
          // bits plus 155. For 100 reported bits the limit is 355, so a message whose cheer words
          // total 400 shows them as plain text. The counter rises for every entry, including ones
          // with null fields.
          foreach ( var bitsMessage in allBitsURLs )
          {
            if ( bitsMessage.CheermoteInMessage != null && bitsMessage.CheermoteURL != null )
              if ( !emoteURLs.ContainsKey( bitsMessage.CheermoteInMessage ) )
                emoteURLs.Add( bitsMessage.CheermoteInMessage, bitsMessage.CheermoteURL );

            emoteCounter++;
          }
        }
      }
    }

    // One entry per emote occurrence, in text order. Each carries its index, word, URL, character
    // position and length for the spawned message.
    var emotesInMessage = new List<EmoteInTwitchMessage>();

    var emoteTexCounter = 0;
    var emoteOffset = 0;

    // emotes have been detected
    if ( emoteCounter > 0 )
    {
      // Words are compared as whole space-separated tokens. An emote name glued to punctuation,
      // such as "Kappa!", does not match.
      string[] words = message.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
      // Padding lets the first and last words match the " word " pattern too. The index found in
      // the padded string is the leading space, which equals the word's start index in the
      // unpadded message.
      string messagePadded = " " + message + " ";

      foreach ( var word in words )
      {
        string url;

        // Stops matching once emoteCounter occurrences have been placed, and skips words with no
        // known URL.
        if ( emoteTexCounter >= emoteCounter || !emoteURLs.TryGetValue( word, out url ) )
          continue;

        // Searching from just past the previous match makes repeated emotes map to successive
        // positions. In "hi Kappa Kappa" the first search finds 3; the next search starts at 4 and
        // finds 9, the second occurrence. The space between adjacent emotes can serve both
        // matches.
        var offsetSafe = Math.Max( 0, emoteOffset );
        
        // find substring with padded whitespaces:
        var foundEmote = messagePadded.IndexOf( " " + word + " ", offsetSafe );

        if ( foundEmote <= -1 )
          continue;

        emoteOffset = foundEmote + 1;
        emoteTexCounter++;

        // start download of emote image from URL
        EmoteInTwitchMessage emote = new EmoteInTwitchMessage(
          emoteTexCounter - 1,
          word,
          url,
          foundEmote,
          word.Length
        );

        // The object is only created here; the images are fetched in the next loop.
        emotesInMessage.Add( emote );

        if ( debug )
          Debug.Log( LOG_TAG + " Got emote \"" + word + "\" at offset " + foundEmote + "." );
      }

      // Downloads run one after another within this coroutine, so a message with several emotes
      // waits for all of them before it spawns.
      foreach ( var emote in emotesInMessage )
      {
        yield return emote.DownloadEmote();
      }
    }

    // The feature may have been turned off during the delays and downloads, so the state is
    // checked again before spawning.
    if ( on )
    {
      spawnMessage( message, chatMessage, emotesInMessage, userIsSpecial );
    }
  }

  /// <summary>
  /// Shortens text longer than maxMessageLength, preferring to cut at whitespace near the limit.
  /// Text at most two characters over the limit is returned unchanged. The method cuts exactly at
  /// the limit if that character is whitespace, otherwise at the first whitespace up to six
  /// characters after it, otherwise at the nearest whitespace up to six characters before it. Only
  /// when none of these applies is the text cut at the limit with "..." appended.
  /// </summary>
  private string cutMessageIfTooLong( string message )
  {
    var maxLen = maxMessageLength;
    var messageLen = message == null ? 0 : message.Length;

    // Requires the text to exceed the limit by at least three characters. With a limit of 100, a
    // 102-character message is returned unchanged and a 103-character one is processed.
    if ( message == null || maxLen + 3 > messageLen )
      return message;

    var subLetterCutOffInt = maxLen;
    var foundCharInMessage = messageLen > subLetterCutOffInt;

    if ( !foundCharInMessage )
      return message;

    // Worked example with a limit of 10 and the text "hello wonderful world": index 10 is 'e', so
    // the forward search checks indices 11 to 15 and finds the space at 15. The result is "hello
    // wonderful", five characters over the limit.
    var letterAtCutOff = message[subLetterCutOffInt];

    if ( char.IsWhiteSpace( letterAtCutOff ) )
      return message.Substring( 0, subLetterCutOffInt );

    // try to find whitespaces in the local area (exactly on cut off point, before and after):
    // if whitespaces are found: cut the letters off at the furthest point away from the cut off point that still had whitespace:
    var cutOffSpaceSearchArea = 6; // from -6 to +6 around the cutoff point.
    var foundChar = -1;
    
    // The forward search runs first, so a space after the limit is preferred over one before it,
    // even when the earlier space is closer.
    for ( var o = 1; o <= cutOffSpaceSearchArea; o++ )
    {
      var o2 = subLetterCutOffInt + o;
      if ( foundCharInMessage && o2 < messageLen )
      {
        var foundCharAfter = message[o2];

        if ( char.IsWhiteSpace( foundCharAfter ) )
        {
          foundChar = o2;

          break;
        }

        continue;
      }

      // Reached when the forward search runs past the end of the text without finding whitespace;
      // the whole text is then returned uncut.
      return message;
    }

    if ( foundChar > -1 )
    {
      return message.Substring( 0, foundChar );
    }

    // Backward search from one to six characters before the limit. The cut there removes the
    // whitespace and everything after it.
    for ( var o = 1; o <= cutOffSpaceSearchArea; o++ )
    {
      var o2 = subLetterCutOffInt - o;
      if ( foundCharInMessage && o2 >= 0 )
      {
        var foundCharBefore = message[o2];

        if ( char.IsWhiteSpace( foundCharBefore ) )
        {
          foundChar = o2;

          break;
        }

        continue;
      }

      // Stops at the start of the text; index 0 is the lowest position checked.
      break;
    }

    if ( foundChar > -1 )
    {
      return message.Substring( 0, foundChar );
    }

    // fallback:
    message = message.Substring( 0, maxLen ) + "...";
    
    // The fallback result is maxLen characters plus "...", so it is three characters longer than
    // the limit.
    return message;
  }

  /// <summary>
  /// Instantiates the template under the container and initializes the spawned message with text,
  /// emotes and chosen animations. It applies the current shadow settings, registers the message
  /// and updates rendering. It is called from handleMessage on the main thread after all emote
  /// downloads.
  /// </summary>
  private void spawnMessage(
    string message, ChatMessage chatMessage, List<EmoteInTwitchMessage> emotesInMessage, bool userIsSpecial
  )
  {
    if ( debug )
    {
      var totalEmotes = emotesInMessage.Count;
      Debug.Log( string.Format(
        "{0} Spawning Twitch message with {1} emote{2}: \"{3}\".",
        LOG_TAG,
        totalEmotes,
        totalEmotes.Plural(),
        message
      ) );
    }

    // Covers deletions that arrive while emotes were still downloading; deleteMessage records the
    // ID before this check runs.
    if ( IDsOfDeletedMessages.Contains( chatMessage.Id ) )
    {
      if ( debug )
        Debug.Log( "[TwitchChatScroll] Twitch message with ID \"" + chatMessage.Id +
                   "\" was already deleted and will not be spawned." );
      return;
    }


    var go = Instantiate( TwitchMessageTemplate, TwitchMessageContainer );

    // determine other properties now:
    var spawnedMessage = go.GetComponentInChildren<SpawnedTwitchMessage>();

    var animationTypes = determineAnimations( userIsSpecial );

    // Passing this instance gives the spawned message access to the speed, scale, rotation and
    // Y-range getters of this class.
    spawnedMessage.Initialize( this, TwitchMessageContainer, go, message, chatMessage, emotesInMessage, animationTypes );
    
    shadowColor = new Color( 0f, 0f, 0f, shadowOpacity );
    spawnedMessage.SetShadowProperties( shadowDistance, shadowColor );

    // The counter and the list are increased together here and decreased together in
    // MessageWasDeletedCallback, so both must stay in step.
    spawnedMessages++;

    allSpawnedMessages.Add( spawnedMessage );

    turnRenderingOnOffDependingOnMessages();
    
    // Trims any excess above the cap, for example when several coroutines passed the cap check
    // before any of their deletions were reported back.
    if ( deleteOldestMessages )
    {
      updatedAllowedMessageCountDeleteMessagesOverLimit();
    }
  }

  /// <summary>
  /// Called when a spawned message reports its own removal. The Contains check means each message
  /// is counted down once even if it is reported again, and messages not in the list leave the
  /// count untouched.
  /// </summary>
  public static void MessageWasDeletedCallback( SpawnedTwitchMessage deletedMessage )
  {
    if ( deletedMessage != null && allSpawnedMessages.Contains( deletedMessage ) )
    {
      allSpawnedMessages.Remove( deletedMessage );
      
      Instance().spawnedMessages--;
      Instance().turnRenderingOnOffDependingOnMessages();
    }
  }

  /// <summary>
  /// Fly speed within 0.1..10 as loaded from config. The getters below likewise return the current
  /// settings as stored.
  /// </summary>
  public float GetFlySpeedMultiplier()
  {
    return messageSpeed;
  }

  public float GetFlySpeedRandom()
  {
    return messageRandomSpeed;
  }

  public float GetScaleMultiplier()
  {
    return messageSize;
  }

  public float GetScaleRandom()
  {
    return messageRandomSize;
  }

  public bool DoSpeedFlyIn()
  {
    return throwInAnimation;
  }

  /// <summary>
  /// Static so the chat pipeline and hotkey code can read the state without the instance.
  /// </summary>
  public static bool IsOn()
  {
    return on;
  }

  /// <summary>
  /// Builds and shows the settings window. Each item stores its ConfigManager key in GenericData,
  /// which MultiSelectWindowEvent uses to tell items apart, so a new setting needs both an item
  /// here and a matching branch there. The surrounding config window is hidden while this one is
  /// open and shown again when it closes.
  /// </summary>
  public void ShowConfig()
  {
    ConfigWindowController.Instance()?.Hide();

    var helpMessageAppend = " \n\n" + L.GetString( "m_b_english_only" );

    twitchChatScrollConfig = new MultiSelectionWindowRequest();
    twitchChatScrollConfig.AllowedItems = -1; // -1 -> unlimited
    twitchChatScrollConfig.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
    twitchChatScrollConfig.ShowHelp = false;
    twitchChatScrollConfig.OkButtonTextOverride = L.GetString( "done_b_1" );
    twitchChatScrollConfig.HideCancelButton = true;
    twitchChatScrollConfig.ShowOnLeft = true;
    twitchChatScrollConfig.ShowTopButton = true;
    twitchChatScrollConfig.TopButtonHasCancel = true; // add cancel button text next to new test button
    twitchChatScrollConfig.TopButtonText = L.GetString( "m_general_test" ); // new test button
    twitchChatScrollConfig.ExplanationString = StringHelper.EmphasisNonBold( L.GetString( "twitch_ft_message_fly_sel_1" ) ) + "\n" + L.GetString( "twitch_ft_message_fly_sel_2" );

    // Kept in onOffItem so SetOn can keep this toggle in sync while the window is open.
    onOffItem = twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "general_ft_on" ) )
      .SetSecondLine( L.GetString( "general_ft_on_e" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_ONOFF )
      .SetCurrentlyOn( on )
      .SetInitiallyOn( on )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_front_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_front_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_INFRONT )
      .SetCurrentlyOn( inFront )
      .SetInitiallyOn( inFront )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_opacity_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_opacity_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_OPACITY )
      .SetMinValue( MIN_OPACITY )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_OPACITY )
      .SetInitialValue( opacity )
      .SetCurrentValue( opacity )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_grayscale_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_grayscale_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_GRAYSCALE )
      .SetMinValue( 0f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_GRAYSCALE )
      .SetInitialValue( grayscale )
      .SetCurrentValue( grayscale )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_throw_anim_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_throw_anim_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_THROW_IN_ANIMATION )
      .SetCurrentlyOn( throwInAnimation )
      .SetInitiallyOn( throwInAnimation )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_message_speed_b_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MESSAGE_SPEED )
      .SetMinValue( MIN_OPACITY )
      .SetMaxValue( 10f )
      .SetDefaultValue( DEFAULT_MESSAGE_SPEED )
      .SetInitialValue( messageSpeed )
      .SetCurrentValue( messageSpeed )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_message_speed_r_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SPEED )
      .SetMinValue( 0f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_MESSAGE_RANDOM_SPEED )
      .SetInitialValue( messageRandomSpeed )
      .SetCurrentValue( messageRandomSpeed )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_message_size_b_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MESSAGE_SIZE )
      .SetMinValue( MIN_OPACITY )
      .SetMaxValue( 2f )
      .SetDefaultValue( DEFAULT_MESSAGE_SIZE )
      .SetInitialValue( messageSize )
      .SetCurrentValue( messageSize )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_message_size_r_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SIZE )
      .SetMinValue( 0f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_MESSAGE_RANDOM_SIZE )
      .SetInitialValue( messageRandomSize )
      .SetCurrentValue( messageRandomSize )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "shadow_opacity_m_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SHADOW_OPACITY )
      .SetMinValue( 0f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_SHADOW_OPACITY )
      .SetInitialValue( shadowOpacity )
      .SetCurrentValue( shadowOpacity )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "shadow_distance_m_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SHADOW_DISTANCE )
      .SetMinValue( -1f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_SHADOW_DISTANCE )
      .SetInitialValue( shadowDistance )
      .SetCurrentValue( shadowDistance )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_spawn_point_width_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_Y_AREA_WIDTH )
      .SetMinValue( 0f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_Y_AREA_WIDTH )
      .SetInitialValue( yAreaWidth )
      .SetCurrentValue( yAreaWidth )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_spawn_point_center_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_Y_AREA_CENTER )
      .SetMinValue( -1f )
      .SetMaxValue( 1f )
      .SetDefaultValue( DEFAULT_Y_AREA_CENTER )
      .SetInitialValue( yAreaCenter )
      .SetCurrentValue( yAreaCenter )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    // start angle
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_base_rot_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BASE_ROTATION )
      .SetMinValue( -10f )
      .SetMaxValue( 10f )
      .SetDefaultValue( DEFAULT_BASE_ROTATION )
      .SetInitialValue( baseRotation )
      .SetCurrentValue( baseRotation )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_random_rot_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_RANDOM_ROTATION )
      .SetMinValue( 0f )
      .SetMaxValue( 10f )
      .SetDefaultValue( DEFAULT_RANDOM_ROTATION )
      .SetInitialValue( randomRotation )
      .SetCurrentValue( randomRotation )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    // Integer slider from 10 to 600. Values of 580 and above disable trimming in handleMessage.
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_max_m_len_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_max_m_len_2" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_max_m_len_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MAX_MSG_LEN )
      .SetMinValue( 10f )
      .SetMaxValue( DEFAULT_MAX_MSG_LEN )
      .SetDefaultValue( DEFAULT_MAX_MSG_LEN )
      .SetInitialValue( maxMessageLength )
      .SetCurrentValue( maxMessageLength )
      .SetOnlyIntegers( true )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );
    
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetFirstLine( L.GetString( "tw_f_cscroll_sync_emote_anim_1" ) )
      .SetSecondLine( L.GetString( "tw_f_cscroll_sync_emote_anim_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION )
      .SetCurrentlyOn( syncEmoteAnimations )
      .SetInitiallyOn( syncEmoteAnimations )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetFirstLine( L.GetString( "tw_f_drop_amim_sp_1_emote" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_amim_sp_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_ANIMATION_SPEED )
      .SetDefaultValue( DEFAULT_ANIM_SPEED )
      .SetInitialValue( animationSpeed )
      .SetMinValue( 0 )
      .SetMaxValue( 2 );

    // Integer slider from 1 to ABSOLUTE_MAX_MSG (320). Lowering it deletes the oldest messages
    // when old-message deletion is on.
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_max_msg_count_1" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_MAX_MSG_ON_SCREEN )
      .SetMinValue( 1f )
      .SetMaxValue( ABSOLUTE_MAX_MSG )
      .SetDefaultValue( DEFAULT_MAX_MSG_COUNT )
      .SetInitialValue( maxMessagesOnScreen )
      .SetCurrentValue( maxMessagesOnScreen )
      .SetOnlyIntegers( true )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_del_old_msg_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_del_old_msg_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_DELETE_OLDEST_MSG )
      .SetCurrentlyOn( deleteOldestMessages )
      .SetInitiallyOn( deleteOldestMessages )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    // A combined toggle-and-value item. Its toggle arrives as Item_Toggled and is saved under
    // C_TW_F_SCROLL_DO_USER_RATELIMIT, while its value arrives as Item_ValueChanged and is saved
    // under C_TW_F_SCROLL_USER_RATELIMIT, although both events carry the same GenericData key.
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "m_per_user_ratelimit_a" ) )
      .SetSecondLine( L.GetString( "m_per_user_ratelimit_b" ) )
      .SetHelpLine( L.GetString( "m_per_user_ratelimit_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_USER_RATELIMIT )
      .SetMinValue( 1 )
      .SetMaxValue( 50 )
      .SetDefaultValue( 20 )
      .SetInitialValue( maxMsgPerUserPer10Secs )
      .SetCurrentValue( maxMsgPerUserPer10Secs )
      .SetOnlyIntegers( true )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOffValue )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_sub_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_sub_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_REQUIRE_SUBSCRIBE )
      .SetCurrentlyOn( requireSubscribe )
      .SetInitiallyOn( requireSubscribe )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_vip_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_vip_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP )
      .SetCurrentlyOn( requireYouModVIP )
      .SetInitiallyOn( requireYouModVIP )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    // filtering:

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_blocked_words_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_blocked_words_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BLOCKED_WORD_LIST )
      .SetDefaultText( DEFAULT_BLOCKED_WORD_LIST )
      .SetInitialText( blockedWordList.Trim() )
      .SetCurrentText( blockedWordList.Trim() )
      .SetRequestType( MultiSelectionRequestUIEntryType.TextRegular )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_block_scambots_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_block_scambots_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BLOCK_SCAMBOTS )
      .SetCurrentlyOn( blockScambots )
      .SetInitiallyOn( blockScambots )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );


    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_block_slurs_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_block_slurs_h" ) + helpMessageAppend )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BLOCK_SLURS )
      .SetCurrentlyOn( blockSlurs )
      .SetInitiallyOn( blockSlurs )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_block_profanity_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_block_profanity_h" ) + helpMessageAppend )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BLOCK_PROFANITY )
      .SetCurrentlyOn( blockProfanity )
      .SetInitiallyOn( blockProfanity )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_cscroll_block_urls_1" ) )
      .SetHelpLine( L.GetString( "tw_f_cscroll_block_urls_h" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_BLOCK_URLS )
      .SetCurrentlyOn( blockURLs )
      .SetInitiallyOn( blockURLs )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "filter_m_exclude_you_a" ) )
      .SetSecondLine( L.GetString( "filter_m_exclude_you_b" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EXCLUDE_YOU_FILTER )
      .SetCurrentlyOn( youModsExcludedFilter )
      .SetInitiallyOn( youModsExcludedFilter )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.None );

    // BetterTTV:
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_bttv_u_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_bttv_u_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_USER )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_BTTV_User )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_BTTV_User )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_bttv_g_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_bttv_g_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_BTTV_Global )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_BTTV_Global )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );
    

    // 7TV:
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_7tv_u_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_7tv_u_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_USER )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_7TV_User )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_7TV_User )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_7tv_g_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_7tv_g_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_GLOBAL )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_7TV_Global )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_7TV_Global )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );
    
    // FFZ:
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_ffz_u_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_ffz_u_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_USER )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_FFZ_User )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_FFZ_User )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );

    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_ffz_g_1" ) )
      .SetSecondLine( L.GetString( "tw_f_drop_emote_ffz_g_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL )
      .SetCurrentlyOn( TwitchChatFlyIncludedEmotes.Include_FFZ_Global )
      .SetInitiallyOn( TwitchChatFlyIncludedEmotes.Include_FFZ_Global )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff );
    
    
    // This item and the next share the same label text and differ in their second line: one sets
    // the chance for special users, the other the chance for everyone else.
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_sp_anim_1" ) )
      .SetSecondLine( L.GetString( "tw_f_for_vip" ) )
      .SetHelpLine( L.GetString( "tw_f_drop_emote_sp_anim_h" ) )
      .SetMinValue( 0 )
      .SetMaxValue( 100 )
      .SetDefaultValue( DEFAULT_SP_ANIM_PERCENTAGE_VIP )
      .SetInitialValue( specialAnimChanceVIP )
      .SetCurrentValue( specialAnimChanceVIP )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SP_ANIM_VIP )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );
    
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "tw_f_drop_emote_sp_anim_1" ) )
      .SetSecondLine( L.GetString( "tw_f_for_everyone_else" ) )
      .SetHelpLine( L.GetString( "tw_f_drop_emote_sp_anim_h" ) )
      .SetMinValue( 0 )
      .SetMaxValue( 100 )
      .SetDefaultValue( 0 )
      .SetInitialValue( specialAnimChanceNML )
      .SetCurrentValue( specialAnimChanceNML )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SP_ANIM_NML )
      .SetRequestType( MultiSelectionRequestUIEntryType.Value )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );
    
    twitchChatScrollConfig.AddNewItemWithIDFromBuilder()
      .SetFirstLine( L.GetString( "show_notifications_m_h_1" ) )
      .SetHelpLine( L.GetString( "show_notifications_m_h_2" ) )
      .SetGenericData( ConfigManager.C_TW_F_SCROLL_SHOW_NOTIFICATIONS )
      .SetCurrentlyOn( showNotifications )
      .SetInitiallyOn( showNotifications )
      .SetRequestType( MultiSelectionRequestUIEntryType.OnOff )
      .SetInfoType( MultiSelectionRequestUIInfoType.Questionmark );
    
    // finally:
    twitchChatScrollConfigActive = true;
    // The active flag is set before the window opens, so events raised during opening are already
    // handled.
    MultiSelectionWindow.GetInstance().ShowForResult( twitchChatScrollConfig );
  }

  /// <summary>
  /// Handles every config window event. An event is acted on only while the window is active and
  /// when its id resolves to an item of the current request. Toggles and value changes update the
  /// static setting, persist it and apply any side effect. Window completion tears the request
  /// down.
  /// </summary>
  public void MultiSelectWindowEvent(
    GenericRequestEventID id,
    MultiSelectionRequestUIEntryInteraction interaction
  )
  {
    if ( !twitchChatScrollConfigActive )
      return;

    MultiSelectionItemData data;

    // TryGetData must succeed even for window-level events such as Done; if it fails, the whole
    // event is ignored.
    if ( twitchChatScrollConfig != null &&
         twitchChatScrollConfig.TryGetData( id, out data ) )
      switch ( interaction.InteractionType )
      {
        // confirm or window closed:
        case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
        case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
        {
          // Clearing onOffItem and the active flag stops SetOn from touching the disposed request
          // afterwards.
          onOffItem = null;
          twitchChatScrollConfigActive = false;
          twitchChatScrollConfig.Dispose();
          ConfigWindowController.Instance()?.Show();

          break;
        }
        // example message test:
        case MultiSelectionRequestUIEntryInteractionType.Window_Top_Button_Clicked:

          // The top button spawns a test message through the normal pipeline.
          sendTestExampleMessage();
          
          break;

        case MultiSelectionRequestUIEntryInteractionType.Window_Top_Cancel_Clicked:

          // The top cancel button clears every spawned message with the animated, non-instant
          // removal.
          DeleteAllMessagesNow( false );
          
          break;

        // help button:
        case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
        {

          break;
        }
        
        // changed text:
        case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
        case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:

          break;
        
        // toggled item:
        case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
        {
          // GenericData holds the ConfigManager key set for the item in ShowConfig, which
          // identifies the toggled item.
          var id_str = (string) data.GenericData;

          if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_ONOFF ) )
          {
            // The value is saved first; SetOn then applies it, clears the screen, and with initial
            // and fromHotkey both false pushes no notification.
            on = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_ONOFF, on );
            SetOn( data.CurrentlyOn, false, false );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_REQUIRE_SUBSCRIBE ) )
          {
            requireSubscribe = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_REQUIRE_SUBSCRIBE, requireSubscribe );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP ) )
          {
            requireYouModVIP = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP, requireYouModVIP );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_INFRONT ) )
          {
            // setInFront updates inFront, so the saved value below is the new one.
            setInFront( data.CurrentlyOn );
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_INFRONT, inFront );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BLOCK_SLURS ) )
          {
            blockSlurs = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_SLURS, blockSlurs );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BLOCK_SCAMBOTS ) )
          {
            blockScambots = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_SCAMBOTS, blockScambots );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BLOCK_URLS ) )
          {
            blockURLs = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_URLS, blockURLs );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BLOCK_PROFANITY ) )
          {
            blockProfanity = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_BLOCK_PROFANITY, blockProfanity );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EXCLUDE_YOU_FILTER ) )
          {
            youModsExcludedFilter = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EXCLUDE_YOU_FILTER, youModsExcludedFilter );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_DELETE_OLDEST_MSG ) )
          {
            deleteOldestMessages = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_DELETE_OLDEST_MSG, deleteOldestMessages );
            // Turning deletion on immediately removes any messages above the current cap.
            updatedAllowedMessageCountDeleteMessagesOverLimit();
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_THROW_IN_ANIMATION ) )
          {
            throwInAnimation = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_THROW_IN_ANIMATION, throwInAnimation );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_USER_RATELIMIT ) )
          {
            // Switching the limit on or off restarts the window with empty counters.
            doPerUserRateLimit = data.CurrentlyOn;
            
            // clear any per-user-messages-this-frame counter
            perUserMessageCountTracker.Clear();
            secondCounterRateLimit = 0f;
            
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_DO_USER_RATELIMIT, doPerUserRateLimit );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION ) )
          {
            syncEmoteAnimations = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION, syncEmoteAnimations );
            SpawnedTwitchMessageEmote.SyncEmotes = syncEmoteAnimations;
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SHOW_NOTIFICATIONS ) )
          {
            showNotifications = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_SHOW_NOTIFICATIONS, showNotifications );

            // Turning notifications on pushes an example notification right away.
            if (showNotifications)
            {
              var infoString = L.GetString( "twitch_hotkey_notification_example" );
              InfoPushdown.Instance().Push( InfoPushdownType.CatWoozy, infoString, 980 );
            }
          }

          // A separate chain from the one above. The keys differ, so at most one branch in either
          // chain runs.
          if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_USER ) )
          {
            TwitchChatFlyIncludedEmotes.Include_BTTV_User = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_USER, data.CurrentlyOn );

          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL ) )
          {
            TwitchChatFlyIncludedEmotes.Include_BTTV_Global = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL, data.CurrentlyOn );

          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_USER ) )
          {
            TwitchChatFlyIncludedEmotes.Include_7TV_User = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_USER, data.CurrentlyOn );

          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_GLOBAL ) )
          {
            TwitchChatFlyIncludedEmotes.Include_7TV_Global = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_7TV_GLOBAL, data.CurrentlyOn );

          } else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_USER ) )
          {
            TwitchChatFlyIncludedEmotes.Include_FFZ_User = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_USER, data.CurrentlyOn );

          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL ) )
          {
            TwitchChatFlyIncludedEmotes.Include_FFZ_Global = data.CurrentlyOn;
            ConfigManager.SetBool( ConfigManager.C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL, data.CurrentlyOn );
          }

          break;
        }
        
        case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
        {
          // Values are stored as received. Only opacity and grayscale pass through clamping
          // setters, and animation speed is clamped only when copied to the emote component.
          var id_str = (string) data.GenericData;

          // Opacity and grayscale go through setters that clamp to 0..1 and push the value to the
          // overlay renderer.
          if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_OPACITY ) )
          {
            setOpacity( data.CurrentValue );
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_OPACITY, opacity );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_GRAYSCALE ) )
          {
            setGrayscale( data.CurrentValue );
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_GRAYSCALE, grayscale );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SHADOW_OPACITY ) )
          {
            shadowOpacity = data.CurrentValue;
            shadowColor = new Color( 0f, 0f, 0f, shadowOpacity );
            setShadowProperties();
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_SHADOW_OPACITY, shadowOpacity );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SHADOW_DISTANCE ) )
          {
            shadowDistance = data.CurrentValue;
            setShadowProperties();
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_SHADOW_DISTANCE, shadowDistance );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MESSAGE_SPEED ) )
          {
            messageSpeed = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_SPEED, messageSpeed );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SPEED ) )
          {
            messageRandomSpeed = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SPEED, messageRandomSpeed );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MESSAGE_SIZE ) )
          {
            messageSize = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_SIZE, messageSize );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SIZE ) )
          {
            messageRandomSize = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_MESSAGE_RND_SIZE, messageRandomSize );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BASE_ROTATION ) )
          {
            baseRotation = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_BASE_ROTATION, baseRotation );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_RANDOM_ROTATION ) )
          {
            randomRotation = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_RANDOM_ROTATION, randomRotation );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_Y_AREA_CENTER ) )
          {
            yAreaCenter = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_Y_AREA_CENTER, yAreaCenter );
            showFlyInRange();
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_Y_AREA_WIDTH ) )
          {
            yAreaWidth = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_Y_AREA_WIDTH, yAreaWidth );
            showFlyInRange();
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MAX_MSG_LEN ) )
          {
            // The cast truncates, so 99.7 becomes 99.
            maxMessageLength = (int) data.CurrentValue;
            ConfigManager.SetInt( ConfigManager.C_TW_F_SCROLL_MAX_MSG_LEN, maxMessageLength );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_MAX_MSG_ON_SCREEN ) )
          {
            // Lowering the cap below the current count trims the oldest messages, but only when
            // deletion of old messages is on.
            maxMessagesOnScreen = (int) data.CurrentValue;
            ConfigManager.SetInt( ConfigManager.C_TW_F_SCROLL_MAX_MSG_ON_SCREEN, maxMessagesOnScreen );
            updatedAllowedMessageCountDeleteMessagesOverLimit();
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_USER_RATELIMIT ) )
          {
            maxMsgPerUserPer10Secs = (int) data.CurrentValue;
            ConfigManager.SetInt( ConfigManager.C_TW_F_SCROLL_USER_RATELIMIT, maxMsgPerUserPer10Secs );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SP_ANIM_VIP ) )
          {
            specialAnimChanceVIP = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_SP_ANIM_VIP, specialAnimChanceVIP );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_SP_ANIM_NML ) )
          {
            specialAnimChanceNML = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_SP_ANIM_NML, specialAnimChanceNML );
          }
          else if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_ANIMATION_SPEED ) )
          {
            animationSpeed = data.CurrentValue;
            ConfigManager.SetFloat( ConfigManager.C_TW_F_SCROLL_ANIMATION_SPEED, animationSpeed );
            // The stored setting is not clamped; the value applied to emotes is kept within 0..2.
            SpawnedTwitchMessageEmote.TimeScale = animationSpeed.ClampBetween( 0f, 2f );
          }

          break;
        }
        
        case MultiSelectionRequestUIEntryInteractionType.Item_ChangedText:
        {
          var id_str = (string) data.GenericData;

          if ( id_str.Equals( ConfigManager.C_TW_F_SCROLL_BLOCKED_WORD_LIST ) )
          {
            setBlockedWordList( data.CurrentText );
            ConfigManager.SetString( ConfigManager.C_TW_F_SCROLL_BLOCKED_WORD_LIST, blockedWordList );
          }

          break;
        }
      }
  }

  /// <summary>
  /// Shows the vertical spawn band on the side indicator while the Y settings are being edited. The
  /// band is the center plus and minus the width, with widths below 0.08 raised to 0.08 so the band
  /// stays visible. Both ends are clamped to -1..1.
  /// </summary>
  private void showFlyInRange()
  {
    var borderLockerOffset = 0.001f;

    var yAreaWidthCheck = yAreaWidth <= 0.08f ? 0.08f : yAreaWidth;

    var centerPoint = yAreaCenter;
    var rangeTop = centerPoint + yAreaWidthCheck;
    var rangeBottom = centerPoint - yAreaWidthCheck;

    // Map is given the range 1..-1 and the target 0.001..0.999, so input 1 pairs with 0.001 and -1
    // with 0.999. The 0.001 inset keeps both ends off the exact edges.
    rangeTop = rangeTop.ClampBetween( -1f, 1f ).Map( 1f, -1f, 0f + borderLockerOffset, 1f - borderLockerOffset );
    rangeBottom = rangeBottom.ClampBetween( -1f, 1f ).Map( 1f, -1f, 0f + borderLockerOffset, 1f - borderLockerOffset );

    sideRange.ShowRange( rangeTop.Clamp01(), rangeBottom.Clamp01(), 3.86f );
  }

  /// <summary>
  /// Entry point for chat moderation events, which may arrive off the main thread. Each non-null
  /// argument schedules the matching deletion on the main thread through the dispatcher. All three
  /// kinds are non-instant, so messages play their removal.
  /// </summary>
  public static void ClearMessages(
    string deleteMessageID, string deleteAllFromUser, string clearedChannel
  )
  {
    if ( deleteMessageID != null )
    {
      UnityMainThreadDispatcher.Instance().Enqueue( () => { Instance().deleteMessage( deleteMessageID, false ); } );
    }

    if ( deleteAllFromUser != null )
    {
      UnityMainThreadDispatcher.Instance().Enqueue( () => { Instance().deleteAllFrom( deleteAllFromUser, false ); } );
    }

    if ( clearedChannel != null )
    {
      UnityMainThreadDispatcher.Instance().Enqueue( () => { Instance().clearChannel( clearedChannel, false ); } );
    }
  }

  // used in button:
  [EditorCools.Button]
  private void deleteAllMessagesTest()
  {
    // Editor-only test action; it does nothing outside play mode in the editor.
    if ( Application.isPlaying && Application.isEditor )
      DeleteAllMessagesNow( false );
  }

  public static void DeleteAllMessagesNow( bool instantDelete )
  {
    // clearChannel looks only at whether the name is null, so any non-null string clears every
    // spawned message.
    Instance().clearChannel( "random_channel_name", instantDelete );
  }

  /// <summary>
  /// Deletes every spawned message. The list is copied first so removals from allSpawnedMessages
  /// during deletion cannot disturb the loop.
  /// </summary>
  private void clearChannel( string clearedChannel, bool instantDelete )
  {
    if ( clearedChannel == null )
    {
      return;
    }

    // any messages to clear?
    var allMessagesToClear = new List<SpawnedTwitchMessage>();
    foreach ( var message in allSpawnedMessages )
    {
      allMessagesToClear.Add( message );
    }

    deleteMessagesNow( allMessagesToClear, instantDelete );
  }

  /// <summary>
  /// Deletes all spawned messages whose user matches according to IsFromUsername. It works on a
  /// separate list for the same reason as clearChannel.
  /// </summary>
  private void deleteAllFrom( string deleteAllFromUser, bool instantDelete )
  {
    if ( deleteAllFromUser == null )
    {
      return;
    }

    // any messages to delete?
    var allMessagesToDelete = new List<SpawnedTwitchMessage>();
    foreach ( var message in allSpawnedMessages )
    {
      if ( message != null && message.IsFromUsername( deleteAllFromUser ) )
      {
        allMessagesToDelete.Add( message );
      }
    }

    deleteMessagesNow( allMessagesToDelete, instantDelete );
  }

  private void deleteMessage( string deleteMessageID, bool instantDelete )
  {
    if ( deleteMessageID == null )
    {
      return;
    }

    // The ID is recorded before searching, so a matching message that has not spawned yet is
    // blocked later in spawnMessage.
    IDsOfDeletedMessages.Add( deleteMessageID );

    // any messages to delete?
    var allMessagesToDelete = new List<SpawnedTwitchMessage>();
    foreach ( var message in allSpawnedMessages )
    {
      if ( message != null && message.HasThisID( deleteMessageID ) )
      {
        allMessagesToDelete.Add( message );
      }
    }

    deleteMessagesNow( allMessagesToDelete, instantDelete );
  }

  /// <summary>
  /// Calls DeleteNow on each message and records the ID of every one that reports success, so it
  /// cannot be spawned again. A null list is treated as empty. Only deletions that returned true
  /// are counted and logged.
  /// </summary>
  private void deleteMessagesNow( List<SpawnedTwitchMessage> messagesToDelete, bool instantDelete )
  {
    var totalDeleted = 0;

    // null check:
    if ( messagesToDelete == null )
      messagesToDelete = new List<SpawnedTwitchMessage>();

    foreach ( var message in messagesToDelete )
    {
      if ( message != null && message.DeleteNow( instantDelete ) )
      {
        totalDeleted++;
        var id = message.GetID();
        if ( !IDsOfDeletedMessages.Contains( id ) )
          IDsOfDeletedMessages.Add( id );
      }
    }

    if ( totalDeleted > 0 )
    {
      Debug.Log( LOG_TAG + $" Deleted {totalDeleted} Twitch chat message" + StringHelper.Plural( totalDeleted ) + "." );
    }
  }

  /// <summary>
  /// Stores the setting and passes it to the overlay renderer's static state.
  /// </summary>
  private void setInFront( bool putInFront )
  {
    inFront = putInFront;
    PostPPCameraBlit.SetInFront( putInFront );
  }

  private void setOpacity( float newOpacity )
  {
    // Clamp01 lets values below MIN_OPACITY through; that floor is applied only when config is
    // loaded.
    opacity = newOpacity.Clamp01();
    PostPPCameraBlit.SetOpacity( opacity );
  }

  private void setGrayscale( float newGrayscale )
  {
    grayscale = newGrayscale.Clamp01();
    PostPPCameraBlit.SetGrayscale( grayscale );
  }

  /// <summary>
  /// Applies the current shadow distance and colour to the messages already spawned. New messages
  /// receive them in spawnMessage.
  /// </summary>
  private void setShadowProperties()
  {
    if ( allSpawnedMessages != null && allSpawnedMessages.Count > 0 )
    {
      shadowColor = new Color( 0f, 0f, 0f, shadowOpacity );
      foreach ( var message in allSpawnedMessages )
      {
        message?.SetShadowProperties( shadowDistance, shadowColor );
      }
    }
  }

  /// <summary>
  /// Trims the list and splits it on spaces, dropping empty entries, so "  foo   bar " yields
  /// ["foo", "bar"] and null yields an empty array.
  /// </summary>
  private void setBlockedWordList( string newBlockedWordList )
  {
    blockedWordList = newBlockedWordList == null
      ? string.Empty
      : newBlockedWordList.Trim();

    blockedWords = blockedWordList.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
  }

  /// <summary>
  /// Base rotation as loaded, within -10..10. The random rotation below is returned as stored as
  /// well.
  /// </summary>
  public float GetBaseRotation()
  {
    return baseRotation;
  }

  public float GetRandomRotationRange()
  {
    return randomRotation;
  }

  public float GetYStartRangeWidth()
  {
    return yAreaWidth;
  }

  public float GetYStartRangeCenter()
  {
    return yAreaCenter;
  }

  /// <summary>
  /// Spawns a test message built from a random example text, for the config window's test button or
  /// the editor. It goes through handleMessage, so it is filtered, rate-limited and capped like
  /// real chat. When the feature is off, an info window explains why instead, at most once per 1.1
  /// seconds.
  /// </summary>
  [EditorCools.Button]
  private void sendTestExampleMessage()
  {
    if ( !on )
    {
      if ( canShowTurnedOffError )
      {
        canShowTurnedOffError = false;

        var infoWindow = InfoWindowNamespace.InfoWindow.Instance();
        infoWindow.ShowInfo(
          stringToShow: L.GetString( "tw_f_cscroll_msg_not_spawned" ),
          showSpinner: false,
          showOkButton: true,
          doAutoCloseAfterXTime: -1,
          okButtonOverride: "ok_b_1"
        );
        // Any pending re-enable is cancelled first, so the 1.1-second block restarts from this
        // call.
        CancelInvoke( "allowShowingError" );
        Invoke( "allowShowingError", 1.1f );
      }

      return;
    }

    // send test message
    var channelName = "659832010";

    var username = "VTubeStudio";
    var displayName = "VTubeStudio";
    var isOnTeam = false;
    var sendMeYVIP = true;

    var exampleMessage = FakeEmoteDatabase.Instance().GetRandom();
    // The counter gives each test message a distinct ID, so deleting one does not block the next.
    var messageID = "FAKE_MESSAGE_ID_" + exampleMessageIDCounter;
    exampleMessageIDCounter++;

    var chatMessage = new ChatMessage(
      username,
      channelName,
      username,
      displayName,
      "#AB4400",
      System.Drawing.Color.Black,
      null,
      exampleMessage,
      UserType.Viewer,
      username,
      messageID,
      true,
      24,
      username,
      true,
      isOnTeam,
      false,
      false,
      sendMeYVIP,
      false,
      false,
      Noisy.False,
      "aaa",
      "bbb",
      new List<KeyValuePair<string, string>>(),
      new CheerBadge( 0 ),
      0,
      0d
    );

    // The state was checked at the top and nothing in between changes it, so this branch runs
    // whenever control reaches it.
    if ( on )
      StartCoroutine( handleMessage( chatMessage ) );
  }

  /// <summary>
  /// Invoked by name from sendTestExampleMessage to allow the next info window.
  /// </summary>
  private void allowShowingError()
  {
    canShowTurnedOffError = true;
  }

  /// <summary>
  /// Deletes the oldest messages exceeding the cap, in list order. With 130 spawned and a cap of
  /// 100, it calls DeleteNow on indices 0 to 29. Because the counter falls only when deletions are
  /// reported back, a repeat call before then targets the same oldest entries again.
  /// </summary>
  private void updatedAllowedMessageCountDeleteMessagesOverLimit()
  {
    var currSpawned = spawnedMessages;
    if ( currSpawned > maxMessagesOnScreen )
    {
      var overLimit = currSpawned - maxMessagesOnScreen;
      for ( var i = 0; i < overLimit; i++ )
      {
        if ( i < allSpawnedMessages.Count )
        {
          allSpawnedMessages[i]?.DeleteNow();
        }
      }
    }
  }

  /// <summary>
  /// Deletes the oldest registered message; an empty list does nothing.
  /// </summary>
  private void deleteOneMessageNow()
  {
    if ( allSpawnedMessages != null && allSpawnedMessages.Count > 0 )
    {
      allSpawnedMessages[0]?.DeleteNow();
    }
  }

  /// <summary>
  /// Permission rule for using the feature. When the mod/VIP requirement is on, only the
  /// broadcaster, moderators or VIPs pass. Otherwise, with the subscriber requirement on,
  /// subscribers pass as well, and with both requirements off everyone passes. For example, a
  /// non-subscribed viewer is rejected when subscribers are required, while a moderator is
  /// accepted.
  /// </summary>
  public static bool userCanUse( bool isMe, bool isMod, bool isVIP, bool isSubscriber )
  {
    var isMeOrModOrVIP = isMe || isMod || isVIP;

    if ( requireYouModVIP )
      return isMeOrModOrVIP;

    return !requireSubscribe || isSubscriber || isMeOrModOrVIP;
  }

  /// <summary>
  /// Determines the animations that will be applied to the emote in a message,
  /// according to how special the user is.
  /// </summary>
  private List<TwitchMessageAnimationType> determineAnimations( bool userIsSpecial )
  {
    var outAnimations = new List<TwitchMessageAnimationType>();

    // Picks the chance for the user's group, and rolls only when that chance is above zero.
    var specialChanceOverZero = ( userIsSpecial && specialAnimChanceVIP > 0 )
                                || ( !userIsSpecial && specialAnimChanceNML > 0 );
    
    if ( specialChanceOverZero )
    {
      var specialChance = userIsSpecial ? specialAnimChanceVIP : specialAnimChanceNML;
      // For example, the default VIP chance of 15 becomes 0.15 for RollRandom.
      specialChance /= 100f; // convert it to 0.XXX
      var specialAnimConsideration = RandomHelper.RollRandom( specialChance );

      if ( specialAnimConsideration )
      {
        // Picks any enum value from TextShake to EmoteShake inclusive, so these special animation
        // types must stay next to each other in the enum.
        var randomSpecialAnim = RandomHelper.RandomIntInclusive( 
          (int)TwitchMessageAnimationType.TextShake, 
          (int)TwitchMessageAnimationType.EmoteShake 
        );
        outAnimations.Add( (TwitchMessageAnimationType) randomSpecialAnim );
      }

    }

    // The list holds at most one animation, and is empty when the roll fails or the chance is
    // zero.
    return outAnimations;
  }
}
