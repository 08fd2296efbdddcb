/*
 * Keeps the application's settings: a long set of storage key names, static typed read and write
 * helpers over FileBasedPrefs, and a startup routine that fills in the config file. When the
 * component's Awake runs, it logs where the config file lives and makes sure the config and
 * plugins folders exist. It then seeds per-item animation frame rates in PlayerPrefs and walks the
 * known keys, moving any value still in PlayerPrefs into the config file or writing a default
 * where the file has none. Other code reads and writes settings through the static Get and Set
 * methods, using the same key names.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lean.Gui;

/// <summary>
/// All members except Awake and the migration helpers are static and hold no state, so they can be
/// called from anywhere, even before this component's Awake has run. In that case the PlayerPrefs
/// values have not been moved and no startup defaults exist yet. A getter then passes its caller's
/// fallback argument on to FileBasedPrefs instead of finding the value written below. Each key
/// should be read with the same accessor type it was written with: enums are kept as names, colors
/// as hex text, and a few enum settings as plain integers.
/// </summary>
public class ConfigManager : MonoBehaviour
{
    //label for debug box and general log entries
    public const string LOG_TAG = "[ConfigManager]";
    // Log tag for log entries from OnValueChanged handlers for settings that are not intended for users
    public const string LOG_TAG_DYNAMIC = "[DynamicLog]";

    //Config keys
    public static readonly string C_MAIN_LANGUAGE = "vts_main_language";
    /// <summary>
    /// Every string below is the literal name under which a setting is stored, so changing one
    /// leaves users' existing values behind under the old name. This one is not a full key but a
    /// prefix: it is joined with an item name, so ANIM_headpat becomes FPS_ITEM_ANIM_headpat. Those
    /// entries are written to PlayerPrefs, and since this prefix is not in the migration list they
    /// stay there rather than moving to the config file.
    /// </summary>
    public static readonly string C_FPS_ITEM_PREFIX = "FPS_ITEM_";
    public static readonly string C_LAST_BACKUP_WARN_MONTH = "Config_LastBackupWarningShownInMonth";
    public static readonly string C_DO_BACKUP_REMINDER = "Config_DoModelBackupReminder";
    public static readonly string C_REMEMBER_SCENE_SETUP = "Config_RememberLastBackgroundAndModel";
    public static readonly string C_WRITE_TO_LOG_FILE = "Config_WriteLogToFile";
    public static readonly string C_HIDE_LOGO = "Config_HideLogo";
    public static readonly string C_LOCK_SCREEN_ROTATION = "Config_LockScreenRotation";
    public static readonly string C_RECORD_MICROPHONE = "Config_RecordMicrophone";
    public static readonly string C_SHOW_CAMERA_IMAGE = "Config_ShowCameraImageSetting";
    public static readonly string C_SHOW_FACE_MASK = "Config_ShowFaceMaskSetting";
    public static readonly string C_TRACKING_LOST_BEHAVIOUR = "Config_TrackingLostBehaviour";
    /// <summary>
    /// Written as an integer at startup, with 0 as the default on every platform, so read it with
    /// GetInt.
    /// </summary>
    public static readonly string C_FPS_OPTION = "Config_FPSOption";
    public static readonly string C_STREAMING_MODE = "Config_StreamingMode";
    /// <summary>
    /// This key, C_MAIN_LANGUAGE, the last background keys and C_PREVIOUS_API_PORT get no startup
    /// default in this class. Until something writes them, readers receive whatever fallback they
    /// pass to the getter.
    /// </summary>
    public static readonly string C_LAST_MODEL_PATH = "Config_LastModelPath";
    public static readonly string C_LAST_BACKGROUND_NAME = "Config_LastBackgroundName";
    public static readonly string C_LAST_COLOR = "Config_LastBackgroundColor";
    public static readonly string C_LAST_COLOR_TRANSPARENT = "Config_LastBackgroundColorTransparent";
    public static readonly string C_START_SERVER = "Config_StartServer";
    public static readonly string C_CONNECT_TO_SERVER = "Config_ConnectToServer";
    public static readonly string C_MOUSE_X_MIN = "Config_MouseXMin";
    public static readonly string C_MOUSE_X_MAX = "Config_MouseXMax";
    public static readonly string C_MOUSE_Y_MIN = "Config_MouseYMin";
    public static readonly string C_MOUSE_Y_MAX = "Config_MouseYMax";
    public static readonly string C_WINDOW_RESOLUTION_SETTER_X = "Config_SetWindowResX";
    public static readonly string C_WINDOW_RESOLUTION_SETTER_Y = "Config_SetWindowResY";
    public static readonly string C_MIC_USE = "Config_UseMicrophone";
    public static readonly string C_MIC_LAST_MICROPHONE_NAME = "Config_LastMicName";
    public static readonly string C_MIC_VOLUME_BOOST = "Config_VolumeBoost";
    public static readonly string C_MIC_VOLUME_CUTOFF = "Config_VolumeCutoff";
    public static readonly string C_MIC_FREQUENCY_BOOST = "Config_FrequencyBoost";
    public static readonly string C_MIC_POSITIVE_VISEMES = "Config_PositiveVisemes";
    public static readonly string C_MIC_NEGATIVE_VISEMES = "Config_NegativeVisemes";
    public static readonly string C_TIMES_STARTED = "Config_NumberOfTimesStarted";
    public static readonly string C_ASK_FOR_RATING = "Config_AskForRating";
    public static readonly string C_SCREENSHOT_SETTING_TIMER = "Config_Screenshot_Timer";
    public static readonly string C_SCREENSHOT_SETTING_TRANSPARENT = "Config_Screenshot_Transparent";
    public static readonly string C_SCREENSHOT_SETTING_CUSTOM_RES_ON = "Config_Screenshot_CustomResOn";
    public static readonly string C_SCREENSHOT_SETTING_CUSTOM_RES_W = "Config_Screenshot_CustomResW";
    public static readonly string C_SCREENSHOT_SETTING_CUSTOM_RES_H = "Config_Screenshot_CustomResH";
    public static readonly string C_SCREENSHOT_SETTING_COLOR_FIX = "Config_Screenshot_ColorFix";
    public static readonly string C_WEBCAM_NAME = "Config_Webcam_Name";
    public static readonly string C_WEBCAM_RESOLUTION = "Config_Webcam_Resolution";
    public static readonly string C_WEBCAM_FPS = "Config_Webcam_FPS";
    public static readonly string C_WEBCAM_FPS_LIMIT = "Config_Webcam_FPS_Limit";
    public static readonly string C_WEBCAM_FORMAT = "Config_Webcam_Format";
    /// <summary>
    /// Stored as text: startup writes the ToString form of
    /// WebcamTrackingQualityExtensions.DefaultLevel(), so this pairs with GetEnum or GetString and
    /// not with GetInt. C_WEBCAM_TRACKING_TYPE below is kept the same way.
    /// </summary>
    public static readonly string C_WEBCAM_QUALITY = "Config_Webcam_Tracking_Quality";
    public static readonly string C_WEBCAM_TRACKING_TYPE = "Config_Webcam_Tracking_Type";
    public static readonly string C_WEBCAM_AUTOSTART = "Config_Webcam_Auto_Start";
    public static readonly string C_BLINK_SENSITIVITY = "Config_BlinkSensitivity";
    public static readonly string C_EYE_OPEN_SENSITIVITY = "Config_EyeOpenSensitivity";
    public static readonly string C_MOUTH_OPEN_SENSITIVITY = "Config_MouthOpenSensitivity";
    public static readonly string C_MOUTH_SMILE_SENSITIVITY = "Config_MouthSmileSensitivity";
    public static readonly string C_BROW_SENSITIVITY = "Config_BrowSensitivity";
    public static readonly string C_IOS_BLINK_FIX_X = "Config_BlinkFixX";
    public static readonly string C_IOS_BLINK_FIX_Y = "Config_BlinkFixY";
    public static readonly string C_IOS_BLINK_FIX_Z = "Config_BlinkFixZ";
    /// <summary>
    /// Unlike the name-based enum keys, this and C_PARAM_CALC_MODE_SETTING are written at startup
    /// as an enum value cast to int. They are read back with GetInt and cast, and if they were
    /// written through SetEnum, the text would not match what GetInt expects.
    /// </summary>
    public static readonly string C_LINK_EYE_BLINK_SETTING = "Config_LinkEyeBlinkSetting";
    public static readonly string C_PARAM_CALC_MODE_SETTING = "Config_ParamCalcModeSetting";
    public static readonly string C_PARAM_USE_V2_IOS_TRACKING = "Config_UseV2IOSTracking";
    public static readonly string C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D = "Config_SavePhysicsWhenRecording";
    public static readonly string C_SAVE_UNCHANGED_PARAMS_WHEN_RECORDING_LIVE2D = "Config_SaveUnchangedParamsWhenRecording";
    public static readonly string C_TIMER_SECONDS_WHEN_RECORDING_LIVE2D = "Config_Live2DParameterRecordingTimer";
    public static readonly string C_MAX_TIMER_SECONDS_LIVE2D_RECORDING = "Config_MaxTimerSecondsLive2DRecording";
    public static readonly string C_MODEL_MOVEMENT_LOCK_STATUS = "Config_ModelMovementLockStatus";
    public static readonly string C_MODEL_CONFIG_LOCK_STATUS = "Config_ModelConfigLockStatus";
    public static readonly string C_ITEM_SMOOTHING_DEFAULT = "Config_ItemSmoothingDefault";
    public static readonly string C_VIRTUAL_WEBCAM_ON = "Config_VirtualWebcamOn";
    public static readonly string C_VIRTUAL_WEBCAM_MIRROR = "Config_VirtualWebcamMirror";
    public static readonly string C_NDI_ON = "Config_NDIOn";
    public static readonly string C_NDI_5 = "Config_NDI5";
    public static readonly string C_USB_CONNECTION_ON_PC = "Config_USBConnectionOnPC";
    public static readonly string C_USB_CONNECTION_ON_SMARTPHONE = "Config_USBConnectionOnSmartphone";
    public static readonly string C_USB_PREVIOUS_DEVICE_ID = "Config_PreviousUSBDeviceID";
    public static readonly string C_USB_PREVIOUS_DEVICE_NAME = "Config_PreviousUSBDeviceName";
    /// <summary>
    /// These three key names carry no Config_ prefix, so they sit apart from the rest in the config
    /// file. The ports are stored as text such as "25565" rather than as integers, so they are read
    /// with GetString and any number has to be parsed by the reader.
    /// </summary>
    public static readonly string C_PREVIOUS_SERVER_PORT_PC = "server_port_pc";
    public static readonly string C_PREVIOUS_SERVER_IP = "server_ip";
    public static readonly string C_PREVIOUS_SERVER_PORT = "server_port";
    public static readonly string C_API_AUTOSTART = "Config_StartAPI";
    public static readonly string C_PREVIOUS_API_PORT = "Config_APIPort";
    public static readonly string C_COLOR_OVERLAY_BASE_COLOR = "Config_MonitorColorOverlayBase";
    public static readonly string C_COLOR_OVERLAY_MONITOR_COLOR = "Config_MonitorColorOverlay";
    public static readonly string C_COLOR_OVERLAY_SMOOTHING = "Config_MonitorColorOverlaySmoothing";
    public static readonly string C_COLOR_OVERLAY_INCLUDE_ITEMS = "Config_ColorOverlayIncludeItems";
    /// <summary>
    /// Holds the integer form of ActiveColorOverlayMonitor, with WEBCAM cast to int as the startup
    /// default, so it is read with GetInt.
    /// </summary>
    public static readonly string C_COLOR_OVERLAY_ACTIVE_MONITOR = "Config_ColorOverlayActiveMonitor";
    public static readonly string C_COLOR_OVERLAY_MONITOR_PART_ID = "Config_ColorOverlayMonitorPartID";
    public static readonly string C_START_IPHONE_UDP_BLENDSHAPE_SERVER = "Config_AutostartUDPiPhoneBlendshapeServer";
    public static readonly string C_HAND_GESTURE_TIME_UNTIL_DETECTION = "Config_SecondsUntilHandGestureDetection";
    public static readonly string C_ITEM_THUMBNAIL_TEXTURE_CACHE_SIZE = "Config_ItemThumbnailTextureCacheSize";
    public static readonly string C_WEBCAM_DELAY_FRAMES = "Config_WebcamDelayFrames";
    public static readonly string C_MANUAL_NDI_RESOLUTION = "Config_UseManualNDIResolution";
    public static readonly string C_NDI_RESOLUTION_SETTER_X = "Config_ManualNDIResolutionX";
    public static readonly string C_NDI_RESOLUTION_SETTER_Y = "Config_ManualNDIResolutionY";
    public static readonly string C_TEXTURE_CACHE_SIZE_PC = "Config_TextureCacheSize_PC";
    public static readonly string C_TEXTURE_CACHE_SIZE_SMARTPHONE = "Config_TextureCacheSize_Smartphone";
    public static readonly string C_SHOW_ON_SCREEN_HOTKEYS_WHEN_NO_MODEL = "Config_ShowOnScreenHotkeysWhenNoModelLoaded";
    /// <summary>
    /// Stored as the name of an ARKitHeadFixType member, X by default, so GetEnum can read it back.
    /// </summary>
    public static readonly string C_IOS_BLINK_FIX_TYPE = "Config_IOSBlinkFixType";
    public static readonly string C_AUTO_TEXTURE_CACHE_SIZE_PC = "Config_AutoTextureCacheSize_PC";
    public static readonly string C_SHOW_CONTROLS_WHEN_LOADING_MODEL = "Config_ShowControlsWhenLoadingModel";
    public static readonly string C_DOUBLETAP_OVERLAY_SHOWN_COUNT = "Config_DoubleTapOverlayShownCount";
    public static readonly string C_GPU_SET_PRIORITY = "Config_SetGPUPriority";
    public static readonly string C_ASK_LOAD_RANDOM_ITEM_WORKSHOP = "Config_AskBeforeLoadingRandomItem";
    public static readonly string C_LIVE2D_MASK_RES = "Config_Live2DMaskTextureResolution";
    public static readonly string C_LIVE2D_MASK_COUNT = "Config_Live2DMaskCount";
    public static readonly string C_USE_BILINEAR_FILTERING_LIVE2D_MASKS = "Config_UseBilinearFilteringForMasks";
    public static readonly string C_SHOW_MX_IMAGE = "Config_ShowMXPreviewImage";
    public static readonly string C_MULTIPLAYER_FPS = "Config_MP_FPS";
    /// <summary>
    /// Six fixed slots numbered 1 to 6. They and the other multiplayer keys are only given defaults
    /// on platforms where PlatformHelper.SupportsSteam is true; elsewhere they stay absent.
    /// </summary>
    public static readonly string C_MULTIPLAYER_USER_1 = "Config_MP_Steam_1";
    public static readonly string C_MULTIPLAYER_USER_2 = "Config_MP_Steam_2";
    public static readonly string C_MULTIPLAYER_USER_3 = "Config_MP_Steam_3";
    public static readonly string C_MULTIPLAYER_USER_4 = "Config_MP_Steam_4";
    public static readonly string C_MULTIPLAYER_USER_5 = "Config_MP_Steam_5";
    public static readonly string C_MULTIPLAYER_USER_6 = "Config_MP_Steam_6";
    public static readonly string C_MULTIPLAYER_TYPE = "Config_MP_Type";
    public static readonly string C_MULTIPLAYER_SHOW_NET_ANIMATION = "Config_MP_ShowNetAnimation";
    public static readonly string C_MULTIPLAYER_FILE_UPLOAD_REGION = "Config_MP_FileUploadServerRegion";
    public static readonly string C_MULTIPLAYER_USE_CUSTOM_ORDER = "Config_MP_UseCustomOrder";
    public static readonly string C_MULTIPLAYER_NICKNAME = "Config_MP_Nickname";
    public static readonly string C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS = "Config_MP_RememberModelPos";
    public static readonly string C_MULTIPLAYER_DRAGGED_ITEMS = "Config_MP_AllowDragAndDropItems";
    public static readonly string C_MULTIPLAYER_DETAILED_LOGS = "Config_MP_DetailedLogging";
    public static readonly string C_MULTIPLAYER_SHOW_NOTIFICATIONS = "Config_MP_ShowNotifications";
    public static readonly string C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL = "Config_MP_AskBeforeLoadingModels";
    public static readonly string C_MULTIPLAYER_ALLOW_CROSS_PINNING = "Config_MP_AllowCrossPinning";
    public static readonly string C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF = "Config_MP_FileUploadRateLimitOn";
    public static readonly string C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF = "Config_MP_FileDownloadRateLimitOn";
    public static readonly string C_MULTIPLAYER_F_UL_RATE_LIMIT_VALUE = "Config_MP_FileUploadRateLimitValue";
    public static readonly string C_MULTIPLAYER_F_DL_RATE_LIMIT_VALUE = "Config_MP_FileDownloadRateLimitValue";
    public static readonly string C_WEBCAM_LEGACY = "Config_Webcam_Legacy";
    public static readonly string C_LOGGER_LAST_FILTER = "Config_Logger_Last_Filter";
    public static readonly string C_LOGGER_LAST_ERROR_ONLY = "Config_Logger_Last_Error_Only";
    public static readonly string C_DO_STARTUP_WEBCAM_ENUM = "Config_Show_Startup_Webcam_List";
    public static readonly string C_TOBII_USE_EYE_TRACKING = "Config_Tobii_Use";
    public static readonly string C_TOBII_VISUALIZE_GAZE = "Config_Tobii_VisualizeGaze";
    public static readonly string C_TOBII_OVERWRITE_EYE_XY = "Config_Tobii_OverwriteEyeXY";
    public static readonly string C_TOBII_OVERWRITE_HEAD_POS = "Config_Tobii_OverwriteHeadPos";
    public static readonly string C_TOBII_OVERWRITE_HEAD_ROT = "Config_Tobii_OverwriteHeadRot";
    public static readonly string C_TWITCH_INTERACTION_ON = "Config_TwitchInteractionOn";
    public static readonly string C_TWITCH_INTERACTION_VERSION = "Config_TwitchInteractionVersion";
    public static readonly string C_TW_F_DROPPER_ONOFF = "Config_TwitchDropper_OnOff";
    public static readonly string C_TW_F_DROPPER_PER_MESSAGE_LIMIT = "Config_TwitchDropper_PerMessageLimit";
    public static readonly string C_TW_F_DROPPER_TOTAL_LIMIT = "Config_TwitchDropper_TotalLimit";
    public static readonly string C_TW_F_DROPPER_EMOTE_NAME_FILTER = "Config_TwitchDropper_EmoteFilter";
    public static readonly string C_TW_F_DROPPER_BOUNCINESS = "Config_TwitchDropper_Bounciness";
    public static readonly string C_TW_F_DROPPER_EMOTES_BTTV_USER = "Config_TwitchDropper_EmotesBTTV_User";
    public static readonly string C_TW_F_DROPPER_EMOTES_BTTV_GLOBAL = "Config_TwitchDropper_EmotesBTTV_Global";
    public static readonly string C_TW_F_DROPPER_EMOTES_7TV_USER = "Config_TwitchDropper_Emotes7TV_User";
    public static readonly string C_TW_F_DROPPER_EMOTES_7TV_GLOBAL = "Config_TwitchDropper_Emotes7TV_Global";
    public static readonly string C_TW_F_DROPPER_EMOTES_FFZ_USER = "Config_TwitchDropper_EmotesFFZ_User";
    public static readonly string C_TW_F_DROPPER_EMOTES_FFZ_GLOBAL = "Config_TwitchDropper_EmotesFFZ_Global";
    public static readonly string C_TW_F_DROPPER_SIZE = "Config_TwitchDropper_Size";
    public static readonly string C_TW_F_DROPPER_ROTATION = "Config_TwitchDropper_Rotation";
    public static readonly string C_TW_F_DROPPER_ANIMATION_SPEED = "Config_TwitchDropper_AnimationSpeed";
    public static readonly string C_TW_F_DROPPER_INITIAL_DROP_SPEED = "Config_TwitchDropper_InitialDropSpeed";
    public static readonly string C_TW_F_DROPPER_GRAVITY_MULTIPLIER = "Config_TwitchDropper_GravityMultiplier";
    public static readonly string C_TW_F_DROPPER_LIFETIME = "Config_TwitchDropper_Lifetime";
    public static readonly string C_TW_F_DROPPER_OPACITY = "Config_TwitchDropper_Opacity";
    public static readonly string C_TW_F_DROPPER_REQUIRE_SUBSCRIBE = "Config_TwitchDropper_Require_Subscribe";
    public static readonly string C_TW_F_DROPPER_REQUIRE_YOU_MOD_VIP = "Config_TwitchDropper_Require_YouModVIP";
    public static readonly string C_TW_F_DROPPER_SMOOTH_EMT_BORDERS = "Config_TwitchDropper_Smooth_Emote_Outlines";
    public static readonly string C_TW_F_DROPPER_BOUNCE_MODEL = "Config_TwitchDropper_Bounce_Model";
    public static readonly string C_TW_F_DROPPER_BOUNCE_TOP = "Config_TwitchDropper_Bounce_Top";
    public static readonly string C_TW_F_DROPPER_BOUNCE_BOTTOM = "Config_TwitchDropper_Bounce_Bottom";
    public static readonly string C_TW_F_DROPPER_BOUNCE_LEFT = "Config_TwitchDropper_Bounce_Left";
    public static readonly string C_TW_F_DROPPER_BOUNCE_RIGHT = "Config_TwitchDropper_Bounce_Right";
    public static readonly string C_TW_F_DROPPER_DROP_CHANCE_PERCENT = "Config_TwitchDropper_DropChancePercent";
    public static readonly string C_TW_F_DROPPER_SHOW_NOTIFICATIONS = "Config_TwitchDropper_Show_Notifications";
    public static readonly string C_TW_F_SCROLL_ONOFF = "Config_TwitchScroll_OnOff";
    public static readonly string C_TW_F_SCROLL_INFRONT = "Config_TwitchScroll_IsInFront";
    public static readonly string C_TW_F_SCROLL_OPACITY = "Config_TwitchScroll_GeneralOpacity";
    public static readonly string C_TW_F_SCROLL_GRAYSCALE = "Config_TwitchScroll_Grayscale";
    public static readonly string C_TW_F_SCROLL_SHADOW_OPACITY = "Config_TwitchScroll_ShadowOpacity";
    public static readonly string C_TW_F_SCROLL_SHADOW_DISTANCE = "Config_TwitchScroll_ShadowDistance";
    public static readonly string C_TW_F_SCROLL_MESSAGE_SPEED = "Config_TwitchScroll_MessageSpeed";
    public static readonly string C_TW_F_SCROLL_MESSAGE_RND_SPEED = "Config_TwitchScroll_MessageRndSpeed";
    public static readonly string C_TW_F_SCROLL_MESSAGE_SIZE = "Config_TwitchScroll_MessageSize";
    public static readonly string C_TW_F_SCROLL_MESSAGE_RND_SIZE = "Config_TwitchScroll_MessageRndSize";
    public static readonly string C_TW_F_SCROLL_BASE_ROTATION = "Config_TwitchScroll_BaseRotation";
    public static readonly string C_TW_F_SCROLL_RANDOM_ROTATION = "Config_TwitchScroll_RandomRotation";
    public static readonly string C_TW_F_SCROLL_Y_AREA_WIDTH = "Config_TwitchScroll_YAreaWidth";
    public static readonly string C_TW_F_SCROLL_Y_AREA_CENTER = "Config_TwitchScroll_YAreaCenter";
    public static readonly string C_TW_F_SCROLL_BLOCKED_WORD_LIST = "Config_TwitchScroll_BlockedWordList";
    public static readonly string C_TW_F_SCROLL_BLOCK_SLURS = "Config_TwitchScroll_BlockSlurs";
    public static readonly string C_TW_F_SCROLL_BLOCK_PROFANITY = "Config_TwitchScroll_BlockProfanity";
    public static readonly string C_TW_F_SCROLL_BLOCK_SCAMBOTS = "Config_TwitchScroll_BlockScambots";
    public static readonly string C_TW_F_SCROLL_BLOCK_URLS = "Config_TwitchScroll_BlockURLs";
    public static readonly string C_TW_F_SCROLL_EMOTES_BTTV_USER = "Config_TwitchScroll_EmotesBTTV_User";
    public static readonly string C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL = "Config_TwitchScroll_EmotesBTTV_Global";
    public static readonly string C_TW_F_SCROLL_EMOTES_7TV_USER = "Config_TwitchScroll_Emotes7TV_User";
    public static readonly string C_TW_F_SCROLL_EMOTES_7TV_GLOBAL = "Config_TwitchScroll_Emotes7TV_Global";
    public static readonly string C_TW_F_SCROLL_EMOTES_FFZ_USER = "Config_TwitchScroll_EmotesFFZ_User";
    public static readonly string C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL = "Config_TwitchScroll_EmotesFFZ_Global";
    public static readonly string C_TW_F_SCROLL_MAX_MSG_LEN = "Config_TwitchScroll_MaxMessageLength";
    public static readonly string C_TW_F_SCROLL_MAX_MSG_ON_SCREEN = "Config_TwitchScroll_MaxMessagesOnScreen";
    public static readonly string C_TW_F_SCROLL_DELETE_OLDEST_MSG = "Config_TwitchScroll_DeleteOldestMessages";
    public static readonly string C_TW_F_SCROLL_REQUIRE_SUBSCRIBE = "Config_TwitchScroll_Require_Subscribe";
    public static readonly string C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP = "Config_TwitchScroll_Require_YouModVIP";
    public static readonly string C_TW_F_SCROLL_SP_ANIM_VIP = "Config_TwitchScroll_SpAnim_VIPChance";
    public static readonly string C_TW_F_SCROLL_SP_ANIM_NML = "Config_TwitchScroll_SpAnim_NormChance";
    public static readonly string C_TW_F_SCROLL_EXCLUDE_YOU_FILTER = "Config_TwitchScroll_FilterExcludeYou";
    public static readonly string C_TW_F_SCROLL_THROW_IN_ANIMATION = "Config_TwitchScroll_ThrowInAnimation";
    public static readonly string C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION = "Config_TwitchScroll_SyncEmoteAnimations";
    public static readonly string C_TW_F_SCROLL_ANIMATION_SPEED = "Config_TwitchScroll_AnimationSpeed";
    public static readonly string C_TW_F_SCROLL_USER_RATELIMIT = "Config_TwitchScroll_PerUserRateLimit";
    public static readonly string C_TW_F_SCROLL_DO_USER_RATELIMIT = "Config_TwitchScroll_DoPerUserRateLimit";
    public static readonly string C_TW_F_SCROLL_SHOW_NOTIFICATIONS = "Config_TwitchScroll_Show_Notifications";
    public static readonly string C_TW_F_TRIGGERS_ONOFF = "Config_TwitchTriggers_OnOff";
    public static readonly string C_TW_F_TRIGGERS_LOG_CHAT = "Config_TwitchTriggers_LogChat";
    public static readonly string C_TW_F_TRIGGERS_SHOW_NOTIFICATIONS = "Config_TwitchTriggers_Show_Notifications";
    public static readonly string C_SPOUT_ON = "Config_Spout_On";
    public static readonly string C_SPOUT_MIRRORED = "Config_Spout_Mirrored_Video";
    public static readonly string C_SPOUT_BG_SOURCE = "Config_Spout_Background_Source_Name";
    public static readonly string C_MEDIAPIPE_LOG = "Config_Mediapipe_Log";
    public static readonly string C_MEDIAPIPE_USE_NEW_HAND_TRACKER_MP = "Config_Mediapipe_UseNewMPHandTracker";
    public static readonly string C_MEDIAPIPE_MIN_HAND_CONFIDENCE = "Config_Mediapipe_MinHandTrackingConfidence";
    public static readonly string C_MEDIAPIPE_MIN_FACE_CONFIDENCE = "Config_Mediapipe_MinFaceTrackingConfidence";
    public static readonly string C_POST_PROCESSING_ON = "Config_PostProcessingOn";
    public static readonly string C_GENERAL_VFX_QUALITY = "Config_PostProcessingQuality";
    public static readonly string C_GENERAL_VFX_USE_EXPERIMENTAL = "Config_PostProcessingUseExperimental";
    public static readonly string C_GENERAL_VFX_EXPERIMENTAL_SHOWN_WARNING = "Config_PostProcessingExperimentalWarning";
    /// <summary>
    /// Holds a LipsyncType member name written by the enum helper, so it pairs with
    /// GetEnum&lt;LipsyncType&gt;. Its first value depends on the microphone settings read during
    /// startup.
    /// </summary>
    public static readonly string C_LIPSYNC_TYPE = "Config_LipsyncType";
    public static readonly string C_MIC_FREQ_ULIPSYNC_A = "Config_Lipsync_Freq_Mult_A";
    public static readonly string C_MIC_FREQ_ULIPSYNC_I = "Config_Lipsync_Freq_Mult_I";
    public static readonly string C_MIC_FREQ_ULIPSYNC_U = "Config_Lipsync_Freq_Mult_U";
    public static readonly string C_MIC_FREQ_ULIPSYNC_E = "Config_Lipsync_Freq_Mult_E";
    public static readonly string C_MIC_FREQ_ULIPSYNC_O = "Config_Lipsync_Freq_Mult_O";
    public static readonly string C_API_CUSTOM_IMAGE_PIXELATE = "Config_PixelateCustomAPIImagePreviews";
    public static readonly string C_ALT_M_PATH_LAST = "Config_LastAltMPath";
    public static readonly string C_ALT_M_USE = "Config_LastAltMUse";
    public static readonly string C_LIVE2D_API_ON = "Config_Live2DAPI_On";
    public static readonly string C_LIVE2D_API_TOKEN = "Config_Live2DAPI_Token";
    public static readonly string C_LIVE2D_API_PORT = "Config_Live2DAPI_Port";
    public static readonly string C_LIVE2D_API_REMOTE_IP = "Config_Live2DAPI_RemoteIP";
    public static readonly string C_LIVE2D_API_SEND_PARAMS = "Config_Live2DAPI_SendParameters";
    public static readonly string C_LIVE2D_API_ONLY_SEND_TO_PHYSICS_WINDOW = "Config_Live2DAPI_OnlyWhenPhysicsOpen";
    public static readonly string C_LIVE2D_API_SEND_INCLUDE_PHYSICS = "Config_Live2DAPI_IncludePhysicsParameters";
    public static readonly string C_LIVE2D_API_USE_REMOTE_IP = "Config_Live2DAPI_UseRemoteIP";
    public static readonly string C_LIVE2D_API_USE_EXPORT_NOTIFICATIONS = "Config_Live2DAPI_FileExportNotifications";
    public static readonly string C_DISCORD_SHOW_RICH_PRESENCE = "Config_DiscordShowRichPresence";
    public static readonly string C_REACTIVE_SHOWN_HELP = "Config_DiscordReactiveHasShownHelp";
    public static readonly string C_REACTIVE_AUTO_START = "Config_DiscordReactiveAutoStart";
    public static readonly string C_REACTIVE_CENSOR_NAMES = "Config_DiscordReactiveCensorNames";
    public static readonly string C_REACTIVE_LOAD_OWN_IMAGE = "Config_DiscordReactiveLoadOwn";
    public static readonly string C_REACTIVE_SPAWN_BOTTOM_LEFT = "Config_DiscordReactiveSpawnBottomLeft";
    public static readonly string C_WEBITEM_CLEAR_DATA_ON_RESTART = "Config_WebItem_ClearDataOnRestart";
    public static readonly string C_WEBITEM_DOUBLE_CLICK_LOCK_ALLOWED = "Config_WebItem_DoubleClickLockAllowed";
    public static readonly string C_WEBITEM_UPDATE_FPS = "Config_WebItem_WebViewTargetFrameRate";
    public static readonly string C_WEBITEM_INITIAL_URL = "Config_WebItem_InitialURL";
    public static readonly string C_WEBITEM_DEFAULT_SCROLL_SENSITIVITY = "Config_WebItem_DefaultScrollSensitivity";
    public static readonly string C_WEBITEM_HIDE_GEAR_ENABLED = "Config_WebItem_HideGearEnabled";
    public static readonly string C_WEBITEM_HIDE_GEAR_AFTER_SECS = "Config_WebItem_HideGearAfterSeconds";
    public static readonly string C_WEBITEM_DEFAULT_TRANSPARENT_BG = "Config_WebItem_DefaultTransparentBG";
    public static readonly string C_WEBITEM_DEFAULT_ALLOW_LOCAL_URLS = "Config_WebItem_DefaultAllowLocalURLs";
    public static readonly string C_WEBITEM_DEFAULT_MUTED = "Config_WebItem_DefaultUseAudio";
    /// <summary>
    /// Holds a KeyCode member name as text, "Mouse3" here and "Mouse4" for the forward key below,
    /// rather than the numeric key code.
    /// </summary>
    public static readonly string C_WEBITEM_MOUSE_EXTRA_BACKWARD = "Config_WebItem_MouseExtraBackward";
    public static readonly string C_WEBITEM_MOUSE_EXTRA_FORWARD = "Config_WebItem_MouseExtraForward";
    public static readonly string C_ITEM_DRAG_ON_OFF = "Config_AllowDragAndDrop";
    public static readonly string C_ITEM_DRAG_WARNING = "Config_ShowDragAndDropWarning";
    public static readonly string C_ITEM_DRAG_BLOCK_NOTIFICATIONS = "Config_ShowDragAndDropBlockNotifications";
    public static readonly string C_ITEM_DRAG_ALLOW_DIFF_FRAME_SIZE = "Config_AllowDragAndDropFrameSizeMismatch";
    public static readonly string C_ITEM_DRAG_PATH_FILTER_ON = "Config_UseDragAndDropPathFilter";
    public static readonly string C_MOCOPI_LOG_DETAILS = "Config_Mocopi_Log_Details";
    public static readonly string C_MOCOPI_CONNECT = "Config_Mocopi_Connect";
    public static readonly string C_MOCOPI_SHOW_PARAMS = "Config_Mocopi_ShowParams";
    public static readonly string C_MOCOPI_PORT = "Config_Mocopi_Port";
    public static readonly string C_ITEM_DRAG_PATH_FILTER_TEXT = "Config_DragAndDropPathFilterText";
    public static readonly string C_ITEM_DRAGALLOW_PNG = "Config_AllowDrag_PNG";
    public static readonly string C_ITEM_DRAGALLOW_JPG = "Config_AllowDrag_JPG";
    public static readonly string C_ITEM_DRAGALLOW_GIF = "Config_AllowDrag_GIF";
    public static readonly string C_ITEM_DRAGALLOW_AnimFolder = "Config_AllowDrag_AnimFolder";
    public static readonly string C_ITEM_DRAGALLOW_Live2DFolder = "Config_AllowDrag_Live2DItemFolder";
    public static readonly string C_ITEM_DRAGALLOW_WebP = "Config_AllowDrag_WebP";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_MP4 = "Config_AllowDrag_MP4";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_MP3 = "Config_AllowDrag_MP3";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_WebM = "Config_AllowDrag_WebM";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_BMP = "Config_AllowDrag_BMP";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_PDF = "Config_AllowDrag_PDF";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_TXT = "Config_AllowDrag_TXT";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_HTML = "Config_AllowDrag_HTML";
    public static readonly string C_ITEM_DRAGALLOW_WebItem_JSON = "Config_AllowDrag_JSON";
    public static readonly string C_MOUSE_SCROLL_SPEED_SCALING = "Config_Mouse_SpeedScale";
    public static readonly string C_MOUSE_SCROLL_SPEED_ROTATING = "Config_Mouse_SpeedRotate";
    public static readonly string C_MOUSE_SCROLL_SCALE_TOWARDS_CURSOR = "Config_Mouse_ScaleTowardsCursor";
    public static readonly string C_MOUSE_SCROLL_ROTATE_AROUND_CURSOR = "Config_Mouse_RotateAroundCursor";
    public static readonly string C_LOG_MODEL_FINGERPRINTS = "Config_LogModelFingerprints";
    public static readonly string C_MEDIAPIPE_UNITY_TRACKING_TYPE = "Config_MediaPipe_Unity_TrackingType";
    public static readonly string C_MEDIAPIPE_UNITY_CAM_NAME = "Config_MediaPipe_Unity_CamName";
    public static readonly string C_MEDIAPIPE_UNITY_CAM_RES_WIDTH = "Config_MediaPipe_Unity_CamResWidth";
    public static readonly string C_MEDIAPIPE_UNITY_CAM_RES_HEIGHT = "Config_MediaPipe_Unity_CamResHeight";
    public static readonly string C_MEDIAPIPE_UNITY_CAM_RES_FPS = "Config_MediaPipe_Unity_CamFPS";
    public static readonly string C_MEDIAPIPE_UNITY_CALC_MODE = "Config_MediaPipe_Unity_CalcMode";
    public static readonly string C_MEDIAPIPE_UNITY_VIDEO_READ_MODE = "Config_MediaPipe_Unity_VideoReadMode";
    public static readonly string C_MEDIAPIPE_UNITY_SHOW_CAM_VIDEO = "Config_MediaPipe_Unity_ShowCamVideo";
    public static readonly string C_MEDIAPIPE_UNITY_FLIPPED = "Config_MediaPipe_Unity_Flipped";
    public static readonly string C_SHOW_PINNING_NOTIFICATIONS = "Config_ShowPinningNotifications";
    public static readonly string C_VISUALIZE_WITHIN_MODEL_PINNING = "Config_VisualizeWithinModelPinning";
    public static readonly string C_EXP_FADE_SECS = "Config_ExpressionOnOffFadeSeconds";
    public static readonly string C_EXP_EDITOR_FOLDER_TIP_SHOWN_COUNT = "Config_ExpEditor_FolderTipShownCount";
    /// <summary>
    /// Both layer group colors are stored as eight hex digits (RRGGBBAA) by SetColor and must be
    /// read with GetColor, which puts the '#' back before parsing.
    /// </summary>
    public static readonly string C_LAYER_GROUP_HIGHLIGHT_COLOR = "Config_LayerGroup_HighlightColor";
    public static readonly string C_LAYER_GROUP_UNHIGHLIGHT_COLOR = "Config_LayerGroup_UnhighlightColor";
    public static readonly string C_CONTROLLER_ID = "Config_Controller_ID";
    public static readonly string C_CONTROLLER_NAME = "Config_Controller_Name";
    public static readonly string C_AUDIO_PREVIEW_HOTKEYS = "Config_Audio_PreviewHotkeys";
    public static readonly string C_AUDIO_VOLUME_VTS = "Config_Audio_VolumeVTS";
    public static readonly string C_AUDIO_MUTED_VTS = "Config_Audio_MutedVTS";
    public static readonly string C_AUDIO_VOLUME_OBS = "Config_Audio_VolumeOBS";
    public static readonly string C_AUDIO_MUTED_OBS = "Config_Audio_MutedOBS";
    public static readonly string C_AUDIO_VBAN_DEST_PORT = "Config_Audio_VBANDestPort";
    public static readonly string C_AUDIO_VNET_SEND_ON_OFF = "Config_Audio_VNetSendOn";
    public static readonly string C_AUDIO_VNET_SEND_VOLUME = "Config_Audio_VNetSendVolume";
    public static readonly string C_AUDIO_VNET_RECEIVE_ON_OFF = "Config_Audio_VNetReceiveOn";
    public static readonly string C_AUDIO_VNET_RECEIVE_VOLUME = "Config_Audio_VNetReceiveVolume";

    /// <summary>
    /// Unity calls this once when the component starts up, before its Start. Other components'
    /// Awake methods may run before or after it unless script order is configured, so code in those
    /// methods cannot assume the defaults below already exist. Folders come first, then the
    /// PlayerPrefs frame-rate seeds, which are saved to disk on their own. Migration runs last and
    /// can therefore see every key already in either store.
    /// </summary>
    private void Awake()
    {
        // Logs the resolved config file location on every start, which gives one place to find
        // which file the settings below are read from and written to.
        Debug.Log("[ConfigManager] Config file path: " + StringHelper.FormatPath(FileBasedPrefs.GetSaveFilePath()));

        createConfigFolder();
        createPluginsFolder();
        setDefaultFPSForPremadeAnimatedItems();
        migrateOrSetDefaultSettings();
    }

    /// <summary>
    /// Call at the very beginning of the application. Makes sure that the config folder is accessible and has a valid path.
    /// </summary>
    public static void createConfigFolder()
    {
        // IOHelper supplies both the path and the check that the folder exists. Each Awake reaches
        // this twice, once directly and once through createPluginsFolder, so the call has to do
        // nothing when the folder is already there.
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetConfigFolderPath());
    }

    /// <summary>
    /// Makes sure the plugins folder exists. creates it if it doesn't. If it exists, it checks if it is somehow
    /// corrupted and has an invalid path, making it non-writable.
    /// </summary>
    public static void createPluginsFolder()
    {
        // The config folder is ensured first so this public method is complete on its own when
        // called from outside Awake. In Awake it repeats the check the previous call already did.
        createConfigFolder();
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetPluginsFolderPath());
    }

    /// <summary>
    /// Does what it says on the tin, used to curate FPS for premade item animations.
    /// </summary>
    private void setDefaultFPSForPremadeAnimatedItems()
    {
        // Save what is default and not something the user already set on _their own_!
        SaveAnimItemFPS("ANIM_xmas_lights (@fenneRia)", 1f);
        // Each seed is a frame rate for one premade animated item, keyed as the prefix plus the
        // exact item name, spaces and brackets included. If an item is renamed elsewhere, its seed
        // here no longer matches, and that item simply has no seeded rate.
        SaveAnimItemFPS("dancing_pudding (@callelin)", 15f);
        SaveAnimItemFPS("steam (@callelin)", 30f);
        SaveAnimItemFPS("hammer (@callelin)", 2f);
        SaveAnimItemFPS("akari_fly (@lanbelix)", 15f);
        // Example: on a first start FPS_ITEM_ANIM_headpat gets 17. If the user has since stored 24
        // under that key, HasKey is true and 24 stays.
        SaveAnimItemFPS("ANIM_headpat", 17f);

        //write to disk
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes only when the prefixed key is missing from PlayerPrefs, so any earlier value, whether
    /// from the user or an older seed, wins over the number given here. It does not save to disk
    /// itself; the caller flushes once after all seeds.
    /// </summary>
    private static void SaveAnimItemFPS(string itemName, float itemFPS)
    {
        // The check and the write build the same key string, so both look at the same entry. The
        // check runs against PlayerPrefs, not the config file, which matches where the value is
        // written.
        if (!PlayerPrefs.HasKey(C_FPS_ITEM_PREFIX + itemName))
        {
            PlayerPrefs.SetFloat(C_FPS_ITEM_PREFIX + itemName, itemFPS);
        }
    }

    /// <summary>
    /// Sets the toggle according to a config value obtained by key, then returns the value that was set as bool (true or false).
    /// </summary>
    /// <param name="toggle">LeanToggle to set</param>
    /// <param name="boolKey">Key of the bool to get etc</param>
    /// <returns></returns>
    public static bool SetToggle(LeanToggle toggle, string boolKey)
    {
        // GetBool falls back to false, so a key that was never written turns the toggle off and
        // returns false. There is no way to pass a different fallback through this method.
        bool boolResult = GetBool(boolKey);

        // The toggle is set after the read, so a null toggle throws a NullReferenceException and
        // the value is never returned.
        toggle.On = boolResult;

        return boolResult;
    }

    /// <summary>
    /// Saves a boolean value under the provided key. Convenience wrapper around <see cref="FileBasedPrefs.SetBool">.
    /// </summary>
    /// <param name="boolKey">Key under which the value is saved.</param>
    /// <param name="boolValue">Value to save.</param>
    public static void SetBool(string boolKey, bool boolValue)
    {
        // Writes to the config-file store, not PlayerPrefs. Whether the file on disk changes
        // immediately is left to FileBasedPrefs, unlike SetVector3, which saves explicitly.
        FileBasedPrefs.SetBool(boolKey, boolValue);
    }

    /// <summary>
    /// Gets a boolean value saved under the provided key from disk. Convenience wrapper around <see cref="FileBasedPrefs.GetBool">.
    /// </summary>
    /// <param name="boolKey">Key under which the value is saved.</param>
    /// <returns>Read boolean value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static bool GetBool(string boolKey, bool defaultValue = false)
    {
        // Because startup writes a default for most keys, the fallback here mainly matters before
        // Awake has run. It also matters for bool keys that were never defaulted, such as the
        // multiplayer switches on platforms without Steam support.
        return FileBasedPrefs.GetBool(boolKey, defaultValue);
    }

    /// <summary>
    /// Saves an integer value under the provided key. Convenience wrapper around <see cref="FileBasedPrefs.SetInt">.
    /// </summary>
    /// <param name="intKey">Key under which the value is saved.</param>
    /// <param name="intValue">Value to save.</param>
    public static void SetInt(string intKey, int intValue)
    {
        // Enum settings kept as numbers, such as C_LINK_EYE_BLINK_SETTING and
        // C_COLOR_OVERLAY_ACTIVE_MONITOR, have to be written through this method as an int cast,
        // so they keep the integer form startup gave them.
        FileBasedPrefs.SetInt(intKey, intValue);
    }

    /// <summary>
    /// Gets an integer value saved under the provided key from disk. Convenience wrapper around <see cref="FileBasedPrefs.GetInt">.
    /// </summary>
    /// <param name="intKey">Key under which the value is saved.</param>
    /// <returns>Read integer value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static int GetInt(string intKey, int defaultValue = 0)
    {
        // No range check happens here: the stored number comes back as saved. For example, a
        // sensitivity that starts at 50 returns whatever a caller last wrote, and any clamping is
        // up to the reader.
        return FileBasedPrefs.GetInt(intKey, defaultValue);
    }

    /// <summary>
    /// Saves a string (text) value under the provided key. Convenience wrapper around <see cref="FileBasedPrefs.SetString">.
    /// </summary>
    /// <param name="stringKey">Key under which the value is saved.</param>
    /// <param name="stringValue">Value to save.</param>
    public static void SetString(string stringKey, string stringValue)
    {
        // Text is stored as given. Enum names from SetEnum, port numbers like "25565" and plain
        // labels all pass through here, so the format of each key is decided by its writers and
        // readers, not by this method.
        FileBasedPrefs.SetString(stringKey, stringValue);
    }

    /// <summary>
    /// Gets a string (text) value saved under the provided key from disk. Convenience wrapper around <see cref="FileBasedPrefs.GetString">.
    /// </summary>
    /// <param name="stringKey">Key under which the value is saved.</param>
    /// <returns>Read string (text) value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static string GetString(string stringKey, string defaultValue = "")
    {
        // The fallback is empty text. GetEnum relies on this parameter by passing the default
        // member's name, so a missing key gives text that parses cleanly instead of an empty
        // string.
        return FileBasedPrefs.GetString(stringKey, defaultValue);
    }

    /// <summary>
    /// Saves a float (number with decimal point) value under the provided key. Convenience wrapper around <see cref="FileBasedPrefs.SetFloat">.
    /// </summary>
    /// <param name="floatKey">Key under which the value is saved.</param>
    /// <param name="floatValue">Value to save.</param>
    public static void SetFloat(string floatKey, float floatValue)
    {
        // The frame-rate seeds use PlayerPrefs.SetFloat, not this method, so they are not in the
        // config file. Float settings written here include C_EXP_FADE_SECS, which starts at 0.25.
        FileBasedPrefs.SetFloat(floatKey, floatValue);
    }

    /// <summary>
    /// Gets a float (number with decimal point) value saved under the provided key from disk. Convenience wrapper around <see cref="FileBasedPrefs.GetFloat">.
    /// </summary>
    /// <param name="floatKey">Key under which the value is saved.</param>
    /// <returns>Read float (number with decimal point) value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static float GetFloat(string floatKey, float defaultValue = 0.0f)
    {
        // Returns 0.0 for a missing key unless the caller passes a fallback. Startup defaults such
        // as 0.71 for both audio volumes mean the fallback is rarely reached after Awake.
        return FileBasedPrefs.GetFloat(floatKey, defaultValue);
    }

    /// <summary>
    /// Saves a double (number with decimal point) value under the provided key. Convenience wrapper around <see cref="FileBasedPrefs.SetDouble">.
    /// </summary>
    /// <param name="doubleKey">Key under which the value is saved.</param>
    /// <param name="doubleValue">Value to save.</param>
    public static void SetDouble(string doubleKey, double doubleValue)
    {
        // Startup uses the double type only for C_MEDIAPIPE_UNITY_CAM_RES_FPS, with 30.0 as the
        // default. That key is therefore written with SetDouble and read back with GetDouble
        // rather than through the float pair.
        FileBasedPrefs.SetDouble(doubleKey, doubleValue);
    }

    /// <summary>
    /// Gets a double (number with decimal point) value saved under the provided key from disk. Convenience wrapper around <see cref="FileBasedPrefs.GetDouble">.
    /// </summary>
    /// <param name="doubleKey">Key under which the value is saved.</param>
    /// <returns>Read double (number with decimal point) value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static double GetDouble(string doubleKey, double defaultValue = 0.0d)
    {
        // Returns 0.0 for a missing key unless a fallback is given. For the camera frame-rate key,
        // startup guarantees an entry once Awake has run.
        return FileBasedPrefs.GetDouble(doubleKey, defaultValue);
    }


    /// <summary>
    /// Saves a vector3 value under the provided key. Convenience wrapper around <see cref="PlayerPrefsExtensions.SetVector3">.
    /// </summary>
    /// <param name="boolKey">Key under which the value is saved.</param>
    /// <param name="vectorValue">Value to save.</param>
    public static void SetVector3(string boolKey, Vector3 vectorValue)
    {
        // Unlike every other setter here, this goes through PlayerPrefsExtensions rather than
        // FileBasedPrefs. Vectors therefore never reach the config file and are not covered by the
        // migration list.
        PlayerPrefsExtensions.SetVector3(boolKey, vectorValue);
        // Flushes all pending PlayerPrefs changes to disk on every call, not only this vector.
        // Frequent vector writes therefore each cost a full PlayerPrefs save.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Gets a vector3 value saved under the provided key from disk. Convenience wrapper around <see cref="PlayerPrefsExtensions.GetVector3">.
    /// </summary>
    /// <param name="boolKey">Key under which the value is saved.</param>
    /// <returns>Read vector3 value or <paramref name="defaultValue"/> if no value was foun under the provided key.</returns>
    public static Vector3 GetVector3(string boolKey, Vector3 defaultValue)
    {
        // The fallback has no default value, so every caller must supply one. Reads come from the
        // same PlayerPrefs-side store SetVector3 writes to, so a vector written through
        // FileBasedPrefs by other code would not be seen here.
        return PlayerPrefsExtensions.GetVector3(boolKey, defaultValue);
    }

    /// <summary>
    /// Saves a color value under the provided key as a '#' prefixed RRGGBBAA hex value. <see cref="ColorUtility.ToHtmlStringRGBA">.
    /// </summary>
    /// <param name="colorKey">Key under which the value is saved.</param>
    /// <param name="colorValue">Value to save.</param>
    public static void SetColor(string colorKey, Color colorValue)
    {
        // ToHtmlStringRGBA returns eight hex digits without a leading '#', and alpha is always
        // included. For example, opaque red is saved as FF0000FF and fully transparent black as
        // 00000000.
        string colorStr = ColorUtility.ToHtmlStringRGBA(colorValue);
        FileBasedPrefs.SetString(colorKey, colorStr);
    }

    /// <summary>
    /// Gets a color value stored under the provided key from disk, expecting a '#' prefixed RRGGBBAA hex value. <see cref="ColorUtility.TryParseHtmlString">.
    /// </summary>
    /// <param name="colorKey">Key under which the value is saved.</param>
    /// <returns>Read color value or <paramref name="defaultValue"/>, <c>Color.white</c>, or other error value accordingly if no value was foun under the provided key or reading/parsing fails.</returns>
    public static Color GetColor(string colorKey, Color? defaultValue = null)
    {
        // Fast path: return default value if key does not exist
        if (!FileBasedPrefs.HasKey(colorKey))
        {
            // With no argument the nullable fallback is null, so a missing key returns
            // Color.white. Passing Color.black gets black back instead, even though no entry
            // exists.
            return (defaultValue != null && defaultValue.HasValue) ? defaultValue.Value : Color.white;
        }

        // Key exists: try reading and parsing color
        string colorStr = FileBasedPrefs.GetString(colorKey, "");

        Color color;
        // '#' is added because TryParseHtmlString reads hex colors only in that form. The stored
        // FF0000FF becomes #FF0000FF, red with full alpha, and a six-digit value like 00FF00
        // parses as opaque green. Malformed text fails and falls through to the fallback without
        // logging anything.
        if (colorStr != null && ColorUtility.TryParseHtmlString("#" + colorStr, out color))
        {
            return color;
        }
        else
        {
            // Reading or parsing failed => not a valid hex color
            return (defaultValue != null && defaultValue.HasValue) ? defaultValue.Value : Color.white;
        }
    }

    /// <summary>
    /// Gets an enum value stored under the provided key from disk via its name (not number!).
    /// </summary>
    /// <typeparam name="T">The specific enum type we expect</typeparam>
    /// <param name="enumKey">Key under which the enum value is saved.</param>
    /// <param name="defaultValue">Value which should be returned when no value is available and as a fallback when the value we tried to read is invalid.</param>
    /// <returns>Successfully read enum value, otherwise the default value and the default value will be set for that key in case a invalid value was saved that can't be read.</returns>
    public static T GetEnum<T>(string enumKey, T defaultValue) where T : Enum
    {
        // A null key becomes empty text so the lookups and the Length check below cannot throw on
        // it. An empty key then never has the default written back.
        if (enumKey == null)
        {
            enumKey = "";
        }

        // Both start as null, so the error message below can show how far the read got before
        // failing, for example a null value when the default itself was null.
        string valueRead = null;
        string defaultValueString = null;

        try
        {
            // The default's name serves twice: it is the fallback for GetString and the text
            // written back on failure. With a missing key, GetString returns that name, which
            // parses straight back to the default without logging or writing anything.
            if (defaultValue != null)
            {
                defaultValueString = defaultValue.ToString();
                valueRead = GetString(enumKey, defaultValueString);
                if (valueRead != null)
                {
                    // Parsing ignores case, so a stored "ulipsync" still reads as
                    // LipsyncType.ULipSync, and a string of digits is taken as the numeric value.
                    // An empty string, or a name matching no member, makes Enum.Parse throw, and
                    // the empty catch sends that case to the logging and fallback path below.
                    object enumObj = Enum.Parse(typeof(T), valueRead, true);
                    if (enumObj != null)
                    {
                        T enumValue = (T)enumObj;
                        if (enumValue != null)
                        {
                            // Reached on a successful parse. The method returns here without
                            // logging and without writing, so reading a valid value never changes
                            // the config.
                            return enumValue;
                        }
                    }
                }
            }
        }
        catch
        { }

        //we did not return on success, return default
        Debug.LogError(LOG_TAG + " Failed to parse enum value for config key \"" + enumKey + "\" of type \"" + typeof(T) + "\". " + 
            "Value was \"" + (valueRead == null ? null : valueRead) + "\", which is not a valid value for this enum type. Will return default: \"" +
            (defaultValueString == null ? null : defaultValueString) + "\". Will also write this to config.");

        //write default value if there wasn't already
        if (enumKey.Length > 0 && defaultValueString != null && defaultValueString.Length > 0)
        {
            // Writing the default back replaces the text that failed to parse, so the next read of
            // this key succeeds quietly. It is skipped when the key is empty or the default has no
            // name, so no entry is ever created under an empty key.
            SetString(enumKey, defaultValueString);
        }

        // Every failure ends here, so callers always receive a usable member and never an
        // exception from a bad stored value.
        return defaultValue;
    }

    /// <summary>
    /// Sets an enum value stored under the provided key to disk via its name (not number!).
    /// </summary>
    /// <typeparam name="T">The specific enum type we expect</typeparam>
    /// <param name="enumKey">Key under which the enum value is saved.</param>
    /// <param name="enumValue">Value to save. This is the actual enum value, e.g. <c>WebcamTrackingQuality.BEST</c></param>
    /// <seealso cref="GetEnum"/>
    public static void SetEnum<T>(string enumKey, T enumValue) where T : Enum
    {
        // Any exception is swallowed, and a null key or value writes nothing. A failed save is
        // therefore silent and the previously stored text stays in place.
        try
        {
            if (enumKey != null && enumValue != null)
            {
                // ToString gives the member name, for example ULipSync. A [Flags] combination
                // gives comma-separated names, and a value with no matching member gives its
                // digits; GetEnum's Enum.Parse accepts all three forms.
                string enumString = enumValue.ToString();
                if (enumString != null)
                {
                    // Goes through SetString, so enum values end up as ordinary text entries in
                    // the config file next to the other string settings.
                    SetString(enumKey, enumString);
                }
            }
        }
        catch
        { }
    }

    /// <summary>
    /// If there is a setting in PlayerPrefs under a known name, it is stored in the config file and removed from PlayerPrefs,
    /// thus migrating it. If there is no setting in the config file under the value already, a default is stored under the key.
    /// </summary>
    private void migrateOrSetDefaultSettings()
    {
        // Logged once per start before the whole list runs; each individual key that is moved or
        // defaulted then logs its own line from the helpers below.
        Debug.Log("[ConfigManager] Setting defaults for undefined settings or migrating from PlayerPrefs.");

        //default FPS will be different in builds for mobile devices
        int defaultFPSForBuildPlatform = (PlatformHelper.IsDesktop ? 0 : 0);
        // Every helper call in this method follows the same precedence. A value still in
        // PlayerPrefs is moved into the config file even if the file already holds one. Otherwise
        // a missing file entry gets the default, and otherwise nothing changes. Running the list
        // again on later starts therefore only touches keys that are new or were removed.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_FPS_OPTION, defaultFPSForBuildPlatform);

        //now define all other settings, only migrating from PlayerPrefs if available, otherwise writing default value
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REMEMBER_SCENE_SETUP, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WRITE_TO_LOG_FILE, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_HIDE_LOGO, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LOCK_SCREEN_ROTATION, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_START_SERVER, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_CONNECT_TO_SERVER, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_RECORD_MICROPHONE, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_SHOW_CAMERA_IMAGE, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_SHOW_FACE_MASK, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TRACKING_LOST_BEHAVIOUR, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUSE_X_MIN, 0);
        // The mouse ranges default to the current monitor resolution at the moment the entry is
        // first written. On a 1920x1080 display X max becomes 1920 and Y max 1080, and they keep
        // those numbers even if the resolution changes later.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUSE_X_MAX, Screen.currentResolution.width);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUSE_Y_MIN, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUSE_Y_MAX, Screen.currentResolution.height);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_STREAMING_MODE, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MIC_VOLUME_BOOST, 40);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MIC_VOLUME_CUTOFF, 10);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MIC_FREQUENCY_BOOST, 70);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MIC_LAST_MICROPHONE_NAME, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MIC_USE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MIC_POSITIVE_VISEMES, "EOX");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MIC_NEGATIVE_VISEMES, "AIU");
        // Startup only ensures the counter exists, starting at 0; nothing in this method
        // increments it.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TIMES_STARTED, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ASK_FOR_RATING, true);
        // Enum-typed defaults here are turned into text with ToString, so the stored value is a
        // member name that GetEnum can parse, not a number.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_QUALITY, WebcamTrackingQualityExtensions.DefaultLevel().ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_TRACKING_TYPE, WebcamTrackingType.DefaultType().ToString());
        // Webcam name, resolution, frame rate and format all start as empty text. Resolution and
        // frame rate are kept as strings rather than numbers, so readers must parse them.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_NAME, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_RESOLUTION, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_FPS, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WEBCAM_FPS_LIMIT, 60);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBCAM_FORMAT, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBCAM_AUTOSTART, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBCAM_LEGACY, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_BLINK_SENSITIVITY, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_EYE_OPEN_SENSITIVITY, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUTH_OPEN_SENSITIVITY, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOUTH_SMILE_SENSITIVITY, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_BROW_SENSITIVITY, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_IOS_BLINK_FIX_X, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_IOS_BLINK_FIX_Y, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_IOS_BLINK_FIX_Z, 0);
        // Cast to int, so this entry holds a number rather than the member name; reading it with
        // GetEnum would rely on Enum.Parse accepting digits.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_LINK_EYE_BLINK_SETTING, (int)(LinkEyeBlinkSetting.Never));
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_PARAM_CALC_MODE_SETTING, (int)ParameterCalcMode.MIN_MAX_BLENDSHAPE);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_PARAM_USE_V2_IOS_TRACKING, false);
        // The window size and the custom screenshot size below are two independent pairs of
        // integers, 1280x720 and 1920x1080 by default.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WINDOW_RESOLUTION_SETTER_X, 1280);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WINDOW_RESOLUTION_SETTER_Y, 720);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SCREENSHOT_SETTING_TRANSPARENT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_SCREENSHOT_SETTING_TIMER, 3);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SCREENSHOT_SETTING_CUSTOM_RES_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_SCREENSHOT_SETTING_CUSTOM_RES_W, 1920);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_SCREENSHOT_SETTING_CUSTOM_RES_H, 1080);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SCREENSHOT_SETTING_COLOR_FIX, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MODEL_CONFIG_LOCK_STATUS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_ITEM_SMOOTHING_DEFAULT, 0);
        // The server address starts empty and the port is text "25565". Both are strings so
        // readers receive them exactly as typed.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_PREVIOUS_SERVER_IP, "");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_PREVIOUS_SERVER_PORT, "25565");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_PREVIOUS_SERVER_PORT_PC, "25565");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_VIRTUAL_WEBCAM_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_VIRTUAL_WEBCAM_MIRROR, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_NDI_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_NDI_5, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_USB_CONNECTION_ON_PC, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_USB_CONNECTION_ON_SMARTPHONE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MODEL_CONFIG_LOCK_STATUS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_USB_PREVIOUS_DEVICE_ID, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_USB_PREVIOUS_DEVICE_NAME, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_API_AUTOSTART, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_PREVIOUS_SERVER_PORT_PC, 8001.ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_COLOR_OVERLAY_BASE_COLOR, 15);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_COLOR_OVERLAY_MONITOR_COLOR, 40);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_COLOR_OVERLAY_SMOOTHING, 3);
        // Another enum kept as an int cast, matching the GetInt reads this key needs.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_COLOR_OVERLAY_ACTIVE_MONITOR, (int)ActiveColorOverlayMonitor.WEBCAM);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_COLOR_OVERLAY_MONITOR_PART_ID, 7);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_COLOR_OVERLAY_INCLUDE_ITEMS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_START_IPHONE_UDP_BLENDSHAPE_SERVER, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_HAND_GESTURE_TIME_UNTIL_DETECTION, 10);
        // The thumbnail cache starts at 1024, while the two texture cache keys below start at 512
        // for PC and 32 for smartphone. All three are written on every platform, whichever one a
        // given build reads.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_ITEM_THUMBNAIL_TEXTURE_CACHE_SIZE, 1024);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WEBCAM_DELAY_FRAMES, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MANUAL_NDI_RESOLUTION, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_NDI_RESOLUTION_SETTER_X, 1024);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_NDI_RESOLUTION_SETTER_Y, 576);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TEXTURE_CACHE_SIZE_PC, 512);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TEXTURE_CACHE_SIZE_SMARTPHONE, 32);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_IOS_BLINK_FIX_TYPE, ARKitHeadFixType.X.ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SHOW_CONTROLS_WHEN_LOADING_MODEL, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_DOUBLETAP_OVERLAY_SHOWN_COUNT, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_GPU_SET_PRIORITY, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TIMER_SECONDS_WHEN_RECORDING_LIVE2D, 8);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MAX_TIMER_SECONDS_LIVE2D_RECORDING, 60);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SAVE_UNCHANGED_PARAMS_WHEN_RECORDING_LIVE2D, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ASK_LOAD_RANDOM_ITEM_WORKSHOP, true);
        // Default mask resolution and count are computed by CubismMaskTextureManager at the moment
        // the entry is first written. Changing what those functions return later affects only
        // configs that do not have the key yet.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_LIVE2D_MASK_RES, CubismMaskTextureManager.GetDefaultTextureResolution());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_LIVE2D_MASK_COUNT, CubismMaskTextureManager.GetDefaultMaskCount());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_USE_BILINEAR_FILTERING_LIVE2D_MASKS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SHOW_MX_IMAGE, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_AUTO_TEXTURE_CACHE_SIZE_PC, 512);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TWITCH_INTERACTION_ON, false);
        // Defaulting the version to 2 here means a brand-new config already matches the version
        // check further down, so the token reset there does not run on a first start.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TWITCH_INTERACTION_VERSION, 2);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MODEL_MOVEMENT_LOCK_STATUS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_LOGGER_LAST_FILTER, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LOGGER_LAST_ERROR_ONLY, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_DO_STARTUP_WEBCAM_ENUM, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SHOW_ON_SCREEN_HOTKEYS_WHEN_NO_MODEL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_API_CUSTOM_IMAGE_PIXELATE, false);
        // Starts at -1 rather than 0, and the backup reminder switch on the next line starts on.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_LAST_BACKUP_WARN_MONTH, -1);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_DO_BACKUP_REMINDER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SHOW_PINNING_NOTIFICATIONS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_VISUALIZE_WITHIN_MODEL_PINNING, true);
        // The fade time is a float in seconds starting at 0.25. The two MediaPipe confidence
        // thresholds a few lines down start at 0.5 for hands and 0.3 for faces.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_EXP_FADE_SECS, 0.25f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_EXP_EDITOR_FOLDER_TIP_SHOWN_COUNT, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MEDIAPIPE_LOG, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MEDIAPIPE_USE_NEW_HAND_TRACKER_MP, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MEDIAPIPE_MIN_HAND_CONFIDENCE, 0.5f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MEDIAPIPE_MIN_FACE_CONFIDENCE, 0.3f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TOBII_USE_EYE_TRACKING , false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TOBII_VISUALIZE_GAZE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TOBII_OVERWRITE_EYE_XY, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TOBII_OVERWRITE_HEAD_POS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TOBII_OVERWRITE_HEAD_ROT, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_ONOFF, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_TW_F_DROPPER_EMOTE_NAME_FILTER, "");
        // The four bounce edge values are integers that start uneven: 0 at top, 2 at bottom and 20
        // on each side.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_BOUNCE_TOP, 0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_BOUNCE_BOTTOM, 2);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_BOUNCE_LEFT, 20);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_BOUNCE_RIGHT, 20);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_PER_MESSAGE_LIMIT, 3);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_DROPPER_TOTAL_LIMIT, 50);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_BTTV_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_BTTV_GLOBAL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_7TV_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_7TV_GLOBAL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_FFZ_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_EMOTES_FFZ_GLOBAL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_REQUIRE_SUBSCRIBE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_REQUIRE_YOU_MOD_VIP, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_SMOOTH_EMT_BORDERS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_BOUNCE_MODEL, true);
        // The dropper's tuning values are floats that mostly start at 1.0 as neutral multipliers,
        // with bounciness at 0.5, initial speed at 0.3 and lifetime at 9.0.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_BOUNCINESS, 0.5f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_SIZE, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_ROTATION, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_ANIMATION_SPEED, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_GRAVITY_MULTIPLIER, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_INITIAL_DROP_SPEED, 0.3f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_LIFETIME, 9.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_OPACITY, 1.0f);
        // Stored as a percentage from 0 to 100 rather than a 0 to 1 fraction, starting at 100.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_DROPPER_DROP_CHANCE_PERCENT, 100.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_DROPPER_SHOW_NOTIFICATIONS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_ONOFF, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_INFRONT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_OPACITY, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_GRAYSCALE, 0.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_SHADOW_OPACITY, 0.7f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_SHADOW_DISTANCE, 0.7f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_MESSAGE_SPEED, 1f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_MESSAGE_RND_SPEED, 0.9f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_MESSAGE_SIZE, 1f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_MESSAGE_RND_SIZE, 0.9f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_BASE_ROTATION, 0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_RANDOM_ROTATION, 0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_Y_AREA_WIDTH, 1f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_Y_AREA_CENTER, 0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_TW_F_SCROLL_BLOCKED_WORD_LIST, "");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_BLOCK_SLURS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_BLOCK_PROFANITY, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_BLOCK_SCAMBOTS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_BLOCK_URLS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_BTTV_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_BTTV_GLOBAL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_7TV_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_7TV_GLOBAL, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_FFZ_USER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EMOTES_FFZ_GLOBAL, false);
        // Message length and on-screen count limits are integers, 600 and 130. Deleting the oldest
        // messages starts on, as written on the next lines.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_SCROLL_MAX_MSG_LEN, 600);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_SCROLL_MAX_MSG_ON_SCREEN, 130);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_DELETE_OLDEST_MSG, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_REQUIRE_SUBSCRIBE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_REQUIRE_YOU_MOD_VIP, false);
        // The two special-animation chances start at 15 for VIP and 0 for normal users. They are
        // floats, consistent with the percentage-style drop chance above.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_SP_ANIM_VIP, 15f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_SP_ANIM_NML, 0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_EXCLUDE_YOU_FILTER, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_THROW_IN_ANIMATION, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_SYNC_EMOTE_ANIMATION, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_TW_F_SCROLL_ANIMATION_SPEED, 1f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_TW_F_SCROLL_USER_RATELIMIT, 20);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_DO_USER_RATELIMIT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_SCROLL_SHOW_NOTIFICATIONS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_TRIGGERS_ONOFF, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_TRIGGERS_LOG_CHAT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_TW_F_TRIGGERS_SHOW_NOTIFICATIONS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SPOUT_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_SPOUT_MIRRORED, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_SPOUT_BG_SOURCE, "");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_ALT_M_PATH_LAST, "");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ALT_M_USE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_POST_PROCESSING_ON, false);
        // Uses the Max member of the default effect quality constant as the starting integer. The
        // experimental flag comes from another constant of the same class, so both follow that
        // class's values on a first write.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_GENERAL_VFX_QUALITY, GeneralPostProcessingConfig.DEFAULT_EFFECT_QUALITY.Max);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_GENERAL_VFX_USE_EXPERIMENTAL, GeneralPostProcessingConfig.DEFAULT_USE_EXPERIMENTAL);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_GENERAL_VFX_EXPERIMENTAL_SHOWN_WARNING, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MIC_LAST_MICROPHONE_NAME, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MIC_USE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_LIVE2D_API_TOKEN, string.Empty);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_LIVE2D_API_PORT, 22033);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_LIVE2D_API_REMOTE_IP, "127.0.0.1");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_SEND_PARAMS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_ONLY_SEND_TO_PHYSICS_WINDOW, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_SEND_INCLUDE_PHYSICS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_USE_REMOTE_IP, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LIVE2D_API_USE_EXPORT_NOTIFICATIONS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_DISCORD_SHOW_RICH_PRESENCE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REACTIVE_SHOWN_HELP, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REACTIVE_AUTO_START, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REACTIVE_CENSOR_NAMES, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REACTIVE_LOAD_OWN_IMAGE, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_REACTIVE_SPAWN_BOTTOM_LEFT, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_CLEAR_DATA_ON_RESTART, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_DOUBLE_CLICK_LOCK_ALLOWED, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WEBITEM_UPDATE_FPS, 30);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBITEM_INITIAL_URL, "https://callelin.com/web-items/");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_WEBITEM_DEFAULT_SCROLL_SENSITIVITY, 0.4f);
        // The gear-hiding defaults come from WebItemConstants rather than literals, so changing
        // those constants changes what new configs get.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_HIDE_GEAR_ENABLED, WebItemConstants.DEFAULT_HIDE_GEAR_ENABLED);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_WEBITEM_HIDE_GEAR_AFTER_SECS, WebItemConstants.DEFAULT_HIDE_GEAR_AFTER_SECONDS);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_DEFAULT_TRANSPARENT_BG, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_DEFAULT_ALLOW_LOCAL_URLS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_WEBITEM_DEFAULT_MUTED, false);
        // KeyCode.Mouse3 and KeyCode.Mouse4 are stored by name, so the entries read "Mouse3" and
        // "Mouse4" and can be parsed back into KeyCode.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBITEM_MOUSE_EXTRA_BACKWARD, KeyCode.Mouse3.ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_WEBITEM_MOUSE_EXTRA_FORWARD, KeyCode.Mouse4.ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAG_ON_OFF, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAG_WARNING, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAG_BLOCK_NOTIFICATIONS, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAG_ALLOW_DIFF_FRAME_SIZE, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAG_PATH_FILTER_ON, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_ITEM_DRAG_PATH_FILTER_TEXT, string.Empty);
        // Drag-and-drop file types start allowed for images, animation folders and audio or video,
        // while PDF, TXT, HTML and JSON start blocked.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_PNG, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_JPG, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_GIF, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_AnimFolder, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_Live2DFolder, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebP, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_MP4, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_MP3, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_WebM, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_BMP, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_PDF, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_TXT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_HTML, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_ITEM_DRAGALLOW_WebItem_JSON, false);
        // Scroll scaling and rotating speeds are float multipliers starting at 1.0. The two
        // cursor-centred options below start off.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MOUSE_SCROLL_SPEED_SCALING, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MOUSE_SCROLL_SPEED_ROTATING, 1.0f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MOUSE_SCROLL_SCALE_TOWARDS_CURSOR, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MOUSE_SCROLL_ROTATE_AROUND_CURSOR, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_LOG_MODEL_FINGERPRINTS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MEDIAPIPE_UNITY_CAM_NAME, string.Empty);
        // Tracking type is stored as the MobileTrackingType member name. The calculation and video
        // read modes below are the plain strings "GPU" and "CPU", not enum names from this file.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MEDIAPIPE_UNITY_TRACKING_TYPE, MobileTrackingType.Mocap4Face.ToString());
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MEDIAPIPE_UNITY_CAM_RES_WIDTH, 1280);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MEDIAPIPE_UNITY_CAM_RES_HEIGHT, 720);
        // The only double-typed default, 30.0, which is why this key pairs with GetDouble.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_DOUBLE(C_MEDIAPIPE_UNITY_CAM_RES_FPS, 30.0);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MEDIAPIPE_UNITY_CALC_MODE, "GPU");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MEDIAPIPE_UNITY_VIDEO_READ_MODE, "CPU");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MEDIAPIPE_UNITY_SHOW_CAM_VIDEO, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MEDIAPIPE_UNITY_FLIPPED, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MOCOPI_LOG_DETAILS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MOCOPI_CONNECT, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MOCOPI_SHOW_PARAMS, false);
        // The port is stored as an integer, 12351, unlike the older server ports kept as text.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MOCOPI_PORT, 12351);
        // Colors skip the PlayerPrefs check entirely and go through SetColor, so they end up as
        // RRGGBBAA hex text that GetColor can parse.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_COLOR(C_LAYER_GROUP_HIGHLIGHT_COLOR, ArtMeshGroupSetup.DEFAULT_HIGHLIGHT_COLOR);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_COLOR(C_LAYER_GROUP_UNHIGHLIGHT_COLOR, ArtMeshGroupSetup.DEFAULT_UNHIGHLIGHT_COLOR);

        //special handling: Default lipsync setting enum value assessed first via microphone settings, then value
        bool hasOVRLipsync = LipsyncHelper.HasOcculusVRLipsync();
        // This block must stay after the microphone keys are migrated above. It reads C_MIC_USE
        // and C_MIC_LAST_MICROPHONE_NAME from the config file, so a value still waiting in
        // PlayerPrefs would otherwise be missed. The flag is true when no lipsync key exists yet.
        bool hasSetLipsyncPref = !FileBasedPrefs.HasKey(ConfigManager.C_LIPSYNC_TYPE);
        string micDeviceName = ConfigManager.GetString(ConfigManager.C_MIC_LAST_MICROPHONE_NAME, string.Empty);
        // The device name must hold visible characters. For example, C_MIC_USE true with a saved
        // name of "   " still counts as not using a microphone.
        bool isUsingMicrophoneAlready = ConfigManager.GetBool(ConfigManager.C_MIC_USE, false) && micDeviceName != null && !StringHelper.IsNullOrEmptyOrWhitespace(micDeviceName);

        // Picks the OcculusVRLipsync default only on the first decision, when that lipsync is available and
        // a microphone was already set up. Example: mic on with a saved device, OVR present and no
        // lipsync key gives OcculusVRLipsync; any one of these missing gives ULipSync.
        bool lipsyncSettingForDefault = hasOVRLipsync && hasSetLipsyncPref && isUsingMicrophoneAlready;
        // The enum helper only writes when the key is missing, so the choice above matters once.
        // Afterwards the stored name is kept no matter how the microphone settings change.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_ENUM(ConfigManager.C_LIPSYNC_TYPE, (lipsyncSettingForDefault ? LipsyncType.OcculusVRLipsync : LipsyncType.ULipSync));

        // U lipsync multiplier settings
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(ConfigManager.C_MIC_FREQ_ULIPSYNC_A, -0.9f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(ConfigManager.C_MIC_FREQ_ULIPSYNC_I, -0.7f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(ConfigManager.C_MIC_FREQ_ULIPSYNC_U, -0.6f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(ConfigManager.C_MIC_FREQ_ULIPSYNC_E, 1f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(ConfigManager.C_MIC_FREQ_ULIPSYNC_O, 0.9f);

        // The controller ID defaults to the text "VTS-ALL-CONTROLLERS" and the name to "?", both
        // plain strings.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(ConfigManager.C_CONTROLLER_ID, "VTS-ALL-CONTROLLERS");
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(ConfigManager.C_CONTROLLER_NAME, "?");

        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_AUDIO_PREVIEW_HOTKEYS, false);
        // Both volumes are floats starting at 0.71, each with its own muted flag starting false.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_AUDIO_VOLUME_VTS, 0.71f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_AUDIO_MUTED_VTS, false);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_AUDIO_VOLUME_OBS, 0.71f);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_AUDIO_MUTED_OBS, false);
        // The VBAN destination port comes from VBANConstants. The two send and receive volumes
        // below are integers starting at 100 and 80, not floats like the volumes above.
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_AUDIO_VBAN_DEST_PORT, VBANConstants.DEFAULT_VBAN_PORT);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_AUDIO_VNET_SEND_ON_OFF, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_AUDIO_VNET_SEND_VOLUME, 100);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_AUDIO_VNET_RECEIVE_ON_OFF, true);
        migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_AUDIO_VNET_RECEIVE_VOLUME, 80);

        // Check Twitch-Interaction version (legacy v0 to v1 currently)
        int twitchInteractionVersion = GetInt(C_TWITCH_INTERACTION_VERSION, 0);
        // A new config already holds 2 from the default written above, so only a stored value
        // other than 2 enters this block: 0 or 1 from an older config, or anything larger. The
        // block always ends by writing 2, so it runs once per change.
        if (twitchInteractionVersion != 2)
        {
            Debug.Log(ConfigManager.LOG_TAG + " [TwitchInteraction] Twitch-Interaction version changed " +
                "(v" + twitchInteractionVersion + " => v2). Invalidating existing Twitch OAuth token and logging out.");

            bool hasOldInteractionBeenUsed = (twitchInteractionVersion < 2);

            //reset token in any case when version changes
            if (PlatformHelper.SupportsTwitch)
            {
                if (hasOldInteractionBeenUsed)
                {
                    TwitchOAuthCredentials.ClearTokenAndNotifyCleared();
                }
                else
                {
                    TwitchOAuthCredentials.ClearTokenAndNotifyCleared();
                }
            }

            //!IMPORTANT, keep that up-to-date with new versions of the OAuth token data structure!
            SetInt(C_TWITCH_INTERACTION_VERSION, 2);

            // The token is reset only where PlatformHelper.SupportsTwitch is true, but interaction
            // is switched off after every version change on every platform.
            SetBool(C_TWITCH_INTERACTION_ON, false);
        }

        //Steam / Multiplayer stuff
        if (PlatformHelper.SupportsSteam)
        {
            // On platforms without Steam support none of these keys are written, so multiplayer
            // readers there get their own fallbacks from the getters.
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS, true);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_DRAGGED_ITEMS, true);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_DETAILED_LOGS, false);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_SHOW_NOTIFICATIONS, true);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL, true);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_ALLOW_CROSS_PINNING, true);
            // The multiplayer frame rate starts at 50. The six user slots below start as empty
            // text.
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MULTIPLAYER_FPS, 50);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_1, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_2, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_3, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_4, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_5, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_USER_6, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_SHOW_NET_ANIMATION, true);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_NICKNAME, string.Empty);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(C_MULTIPLAYER_TYPE, 0);
            // The upload region default is computed by R2Regions when the key is first written, so
            // later changes to that logic do not reach existing configs.
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(C_MULTIPLAYER_FILE_UPLOAD_REGION, R2Regions.GetDefaultRegionStringForUser());
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_USE_CUSTOM_ORDER, false);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF, false);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF, false);
            // Upload and download rate-limit values are floats starting at 4.0, while their on/off
            // switches above start off.
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MULTIPLAYER_F_UL_RATE_LIMIT_VALUE, 4.0f);
            migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(C_MULTIPLAYER_F_DL_RATE_LIMIT_VALUE, 4.0f);
        }

        // Logged after every key, including the platform-dependent Steam keys, has been processed.
        Debug.Log(ConfigManager.LOG_TAG + " Config setup done.");
    }

    /// <summary>
    /// Example: PlayerPrefs holds C_MIC_VOLUME_BOOST as 55, so the config file gets 55 and the
    /// PlayerPrefs entry is deleted. On the next start only the file has it and nothing happens. On
    /// a fresh install neither store has it and the file gets 40.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_INT(string playerPrefName, int defaultValue)
    {
        // PlayerPrefs is checked first, so a value left there replaces one already present in the
        // config file instead of being ignored.
        if (PlayerPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Migrating INT PlayerPref with name \"" + playerPrefName + "\" to config file. Will be deleted from PlayerPrefs afterwards.");
            FileBasedPrefs.SetInt(playerPrefName, PlayerPrefs.GetInt(playerPrefName, defaultValue));
            // Deleting after copying makes the move one-way. Later starts no longer find a
            // PlayerPrefs key and go to the HasKey branch, which leaves the moved value alone.
            PlayerPrefs.DeleteKey(playerPrefName);
        }
        else if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for INT config entry with name \"" + playerPrefName + "\" in config file.");
            // Only reached when neither store has the key, so an existing config value, including
            // one the user changed, is never reset here.
            FileBasedPrefs.SetInt(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// Same precedence as the integer version, used for names, addresses, port text and enum member
    /// names alike.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_STRING(string playerPrefName, string defaultValue)
    {
        if (PlayerPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Migrating STRING PlayerPref with name \"" + playerPrefName + "\" to config file. Will be deleted from PlayerPrefs afterwards.");
            // The PlayerPrefs text is copied verbatim, so enum names or ports stored there keep
            // whatever form they had.
            FileBasedPrefs.SetString(playerPrefName, PlayerPrefs.GetString(playerPrefName, defaultValue));
            PlayerPrefs.DeleteKey(playerPrefName);
        }
        else if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for STRING config entry with name \"" + playerPrefName + "\" in config file.");
            FileBasedPrefs.SetString(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// PlayerPrefs has no bool type of its own, so the old value is read through
    /// PlayerPrefsExtensions.GetBool before being written with FileBasedPrefs.SetBool.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_BOOL(string playerPrefName, bool defaultValue)
    {
        if (PlayerPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Migrating BOOL PlayerPref with name \"" + playerPrefName + "\" to config file. Will be deleted from PlayerPrefs afterwards.");
            FileBasedPrefs.SetBool(playerPrefName, PlayerPrefsExtensions.GetBool(playerPrefName, defaultValue));
            PlayerPrefs.DeleteKey(playerPrefName);
        }
        else if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for BOOL config entry with name \"" + playerPrefName + "\" in config file.");
            // Only used when neither store has the key, so toggles the user already set stay as
            // they are.
            FileBasedPrefs.SetBool(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// Same precedence as the integer version. Multipliers, seconds, confidences and volumes move
    /// over as floats.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_FLOAT(string playerPrefName, float defaultValue)
    {
        if (PlayerPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Migrating FLOAT PlayerPref with name \"" + playerPrefName + "\" to config file. Will be deleted from PlayerPrefs afterwards.");
            // Reads the old value with PlayerPrefs.GetFloat, so a key stored there as float keeps
            // its number when moved.
            FileBasedPrefs.SetFloat(playerPrefName, PlayerPrefs.GetFloat(playerPrefName, defaultValue));
            PlayerPrefs.DeleteKey(playerPrefName);
        }
        else if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for FLOAT config entry with name \"" + playerPrefName + "\" in config file.");
            FileBasedPrefs.SetFloat(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// Only the camera frame-rate key goes through this helper. It deletes the PlayerPrefs key
    /// after writing, just as the other helpers do.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_DOUBLE(string playerPrefName, double defaultValue)
    {
        if (PlayerPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Migrating DOUBLE PlayerPref with name \"" + playerPrefName + "\" to config file. Will be deleted from PlayerPrefs afterwards.");
            FileBasedPrefs.SetDouble(playerPrefName, defaultValue);
            PlayerPrefs.DeleteKey(playerPrefName);
        }
        else if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for DOUBLE config entry with name \"" + playerPrefName + "\" in config file.");
            // Only used when neither store has the key, giving 30.0 for the camera frame rate.
            FileBasedPrefs.SetDouble(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// There is no PlayerPrefs lookup, so colors are only ever defaulted and never migrated.
    /// Writing through SetColor guarantees the stored text is in the hex form GetColor parses.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_COLOR(string playerPrefName, Color defaultValue)
    {
        if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for COLOR config entry with name \"" + playerPrefName + "\" in config file.");
            ConfigManager.SetColor(playerPrefName, defaultValue);
        }
    }

    /// <summary>
    /// T has no Enum constraint here, unlike GetEnum and SetEnum, so it relies on callers passing
    /// an enum member. Only the lipsync type uses it in this file.
    /// </summary>
    private void migrateIfInPlayerPrefs_OtherwiseDefaultValue_ENUM<T>(string playerPrefName, T defaultValue)
    {
        // migrating enum type numbers like 0 or 1 to enum value names like "UNITY" or "OCCULUS" not supported!
        if (!FileBasedPrefs.HasKey(playerPrefName))
        {
            Debug.Log(ConfigManager.LOG_TAG + " Setting default for ENUM config entry with name \"" + playerPrefName + "\" in config file.");
            // The stored text is the member name, for example "ULipSync", which
            // GetEnum<LipsyncType> parses back without error.
            FileBasedPrefs.SetString(playerPrefName, defaultValue.ToString());
        }
    }
}
