/*
 * Shared constants and a few tunable static values for the networking layer: log tags, session and
 * participant limits, upload limits, timing intervals and the markers for values excluded from
 * interpolation.
 */
using Live2D.Cubism.Core;
using Mirror;
using UnityEngine;

public static class VNet
{
	/// <summary>
	/// Static but not const, so it can be changed at runtime.
	/// </summary>
	public static bool DETAILED_LOG = true;
    public static readonly byte[] ZERO_BYTE_ARRAY_32 = new byte[32];
    public const string VNet_Name = "VNet";
	public const string VNET_NETCODE_VERSION = "1.7";//increment when changing message formats
	public const string LOG_TAG = "[" + VNet_Name + "]";
	public const string LOG_PREFIX = LOG_TAG;
	public const string DEBUG_PREFIX = "[" + VNet_Name + "][Debug]";
	public const string LOG_TAG_STATUS = "[" + VNet_Name + "][Status]";
	public const string VTS_HEX = "767475626573747564696f";
	public const string MULTIPLAYER_DETAILS = "https://docs.example/wiki/Multiplayer";

	public const float PING_INTERVAL_SECS = 1f;
	public const float ONLINE_INTERVAL_SECS = 5f;
	public const ulong NO_STEAM_ID = 0;

	public static float MIN_FOREIGN_MODEL_LOAD_TIME_UNTIL_VNET_RAYCAST_ALLOWED_SECONDS = 1.25f;

	public const int MAX_HOURS_SESSION = 45;
    /// <summary>
    /// 45 × 3600 = 162000 seconds.
    /// </summary>
    public const int MAX_SECONDS_SESSION = MAX_HOURS_SESSION * 3600;
    public const int MAX_PARTICIPANTS = 6;
	public const int MAX_CHAT_MESSAGES = 50;
	public const int CHAT_CHARACTER_LIMIT = 84;

	public const bool ASYNC_ENCRYPTION = true;
	public const bool USE_CF_R2 = true;

	public const float SPAWN_MODEL_AFTER_LOADED_SECONDS = 0.6f;
	/// <summary>
	/// The sender adds 10000 to values that must not be smoothed. The receiver treats anything
	/// above 9000 as marked and subtracts 10000, so 0.5 travels as 10000.5. This requires unmarked
	/// values to stay at or below 9000 and marked values to stay above -1000.
	/// </summary>
	public const int INTERPOLATE_EXCLUDE_ADD_VALUE = 10000;
	public const int INTERPOLATE_EXCLUDE_VALUE_THRESHOLD = 9000;

	public const float FADE_TIME_VNET_ITEM_SECONDS = 0.075f;

	public const int MAX_LIVE2D_ITEM_PARAMS_PER_USER = 120;

	public const int MAX_TOTAL_FILE_SIZE_PER_UPLOAD = 320; //MB
	public const int MAX_SINGLE_FILE_SIZE_PER_UPLOAD = 95; //MB
	public const int MAX_TOTAL_FILE_COUNT_PER_UPLOAD = 150; //Files

	public const int FREE_MINUTES_WITHOUT_DLC = 10;//minutes.

    public const int VNET_STATUS_CHECK_INTERVAL_MINUTES = 30;//check every 30 minutes for new status from server

	/// <summary>
	/// Playback lag used by VNetDynamicTimeBuffer when no value has been set for a sender.
	/// </summary>
	public const float BUFFER_DEFAULT_SECONDS = 0.05f;

	/// <summary>
	/// VNetDynamicTimeBuffer adds 10 to this, so it refreshes its target every 35 frames.
	/// </summary>
	public const int ITEM_DRAG_ABOVE_PARTICIPANTS_CHECK_EVERY_X_FRAMES = 25;


	public const float VNET_DEBUG_UPLOAD_FAIL_CHANCE = 0.0f;
	public const float VNET_DEBUG_DOWNLOAD_FAIL_CHANCE = 0.0f;

	public const float DEFAULT_FILE_DOWNLOAD_RATE_LIMIT_MB_S = 4f;//megabytes per second
	public const float DEFAULT_FILE_UPLOAD_RATE_LIMIT_MB_S = 4f;//megabytes per second

	public const bool LOAD_BORROWED_ITEMS_AT_SAME_POS = false;

	public const bool UPLOAD_EVEN_IF_ALONE = false;
}
