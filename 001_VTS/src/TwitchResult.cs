/*
 * Json.NET data types for two Twitch Helix list responses: custom channel-point rewards and
 * power-ups. Each wrapper holds a "data" array whose items share the cooldown, per-stream limit
 * and image types; a power-up carries a bits price where a reward carries a cost. Every property
 * maps a snake_case JSON key through JsonProperty and has a protected setter, which Json.NET fills
 * because the attribute is present. Keys absent from the JSON leave the default value of false, 0
 * or null.
 */
using Newtonsoft.Json;


////////////////////////////////////////////////////////////////////////////////////
//
//  https://api.twitch.tv/helix/channel_points/custom_rewards
//
////////////////////////////////////////////////////////////////////////////////////

public class GlobalCooldownSetting
{
    /// <summary>
    /// Read together with GlobalCooldownSeconds; the whole object is null when the entry lacks the
    /// global_cooldown_setting key.
    /// </summary>
    [JsonProperty(PropertyName = "is_enabled")]
    public bool IsEnabled { get; protected set; }

    [JsonProperty(PropertyName = "global_cooldown_seconds")]
    public int GlobalCooldownSeconds { get; protected set; }
}

/// <summary>
/// Same shape as the cooldown setting: an on/off flag paired with a count.
/// </summary>
public class MaxPerStreamSetting
{
    [JsonProperty(PropertyName = "is_enabled")]
    public bool IsEnabled { get; protected set; }

    [JsonProperty(PropertyName = "max_per_stream")]
    public int MaxPerStream { get; protected set; }
}

/// <summary>
/// Same flag-plus-count shape as MaxPerStreamSetting, under its own JSON key.
/// </summary>
public class MaxPerUserPerStreamSetting
{
    [JsonProperty(PropertyName = "is_enabled")]
    public bool IsEnabled { get; protected set; }

    [JsonProperty(PropertyName = "max_per_user_per_stream")]
    public int MaxPerUserPerStream { get; protected set; }
}

/// <summary>
/// Carries the same three URL keys as ImageTwitch but is a separate type, used only for the
/// default_image object.
/// </summary>
public class DefaultImageTwitch
{
    [JsonProperty(PropertyName = "url_1x")]
    public string Url1x { get; protected set; }

    [JsonProperty(PropertyName = "url_2x")]
    public string Url2x { get; protected set; }

    [JsonProperty(PropertyName = "url_4x")]
    public string Url4x { get; protected set; }
}

/// <summary>
/// Used for the image key; a JSON null there leaves the reference null rather than an empty object.
/// </summary>
public class ImageTwitch
{
    [JsonProperty(PropertyName = "url_1x")]
    public string Url1x { get; protected set; }

    [JsonProperty(PropertyName = "url_2x")]
    public string Url2x { get; protected set; }

    [JsonProperty(PropertyName = "url_4x")]
    public string Url4x { get; protected set; }
}

/// <summary>
/// One entry of the custom rewards list; all nested objects are optional and may be null.
/// </summary>
public class CustomReward
{
    [JsonProperty(PropertyName = "is_in_stock")]
    public bool IsInStock { get; protected set; }

    [JsonProperty(PropertyName = "is_paused")]
    public bool IsPaused { get; protected set; }

    [JsonProperty(PropertyName = "global_cooldown_setting")]
    public GlobalCooldownSetting GlobalCooldownSetting { get; protected set; }

    [JsonProperty(PropertyName = "max_per_user_per_stream_setting")]
    public MaxPerUserPerStreamSetting MaxPerUserPerStreamSetting { get; protected set; }

    [JsonProperty(PropertyName = "max_per_stream_setting")]
    public MaxPerStreamSetting MaxPerStreamSetting { get; protected set; }

    [JsonProperty(PropertyName = "is_user_input_required")]
    public bool IsUserInputRequired { get; protected set; }

    [JsonProperty(PropertyName = "is_enabled")]
    public bool IsEnabled { get; protected set; }

    /// <summary>
    /// Nullable so a JSON null deserializes to null, since Json.NET throws when converting null to
    /// a plain int.
    /// </summary>
    [JsonProperty(PropertyName = "redemptions_redeemed_current_stream")]
    public int? RedemptionsRedeemedCurrentStream { get; protected set; }

    /// <summary>
    /// Kept as the raw color text; nothing in these types parses it.
    /// </summary>
    [JsonProperty(PropertyName = "background_color")]
    public string BackgroundColor { get; protected set; }

    [JsonProperty(PropertyName = "image")]
    public ImageTwitch Image { get; protected set; }

    /// <summary>
    /// Price of the reward; power-ups use Bits in its place.
    /// </summary>
    [JsonProperty(PropertyName = "cost")]
    public int Cost { get; protected set; }

    [JsonProperty(PropertyName = "prompt")]
    public string Prompt { get; protected set; }

    [JsonProperty(PropertyName = "title")]
    public string Title { get; protected set; }

    [JsonProperty(PropertyName = "id")]
    public string Id { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_name")]
    public string BroadcasterName { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_login")]
    public string BroadcasterLogin { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_id")]
    public string BroadcasterId { get; protected set; }

    /// <summary>
    /// Deserialized into DefaultImageTwitch, separately from Image.
    /// </summary>
    [JsonProperty(PropertyName = "default_image")]
    public DefaultImageTwitch DefaultImage { get; protected set; }

    /// <summary>
    /// Stored as a string rather than a DateTime.
    /// </summary>
    [JsonProperty(PropertyName = "cooldown_expires_at")]
    public string CooldownExpiresAt { get; protected set; }
}

/// <summary>
/// Top-level object of the custom rewards reply.
/// </summary>
public class GetCustomRewardsResponse
{
    /// <summary>
    /// Null if the key is missing; an empty JSON array gives an empty array.
    /// </summary>
    [JsonProperty(PropertyName = "data")]
    public CustomReward[] Data { get; protected set; }
}


///////////////////////////////////////////////////////////////////////////////////////////
//
//  https://api.twitch.tv/helix/extensions/bits/products
//
///////////////////////////////////////////////////////////////////////////////////////////

public class CustomPowerUp
{
    [JsonProperty(PropertyName = "is_in_stock")]
    public bool IsInStock { get; protected set; }

    [JsonProperty(PropertyName = "is_paused")]
    public bool IsPaused { get; protected set; }

    /// <summary>
    /// Uses the same settings types as CustomReward, so both lists deserialize identical nested
    /// objects.
    /// </summary>
    [JsonProperty(PropertyName = "global_cooldown_setting")]
    public GlobalCooldownSetting GlobalCooldownSetting { get; protected set; }

    [JsonProperty(PropertyName = "max_per_user_per_stream_setting")]
    public MaxPerUserPerStreamSetting MaxPerUserPerStreamSetting { get; protected set; }

    [JsonProperty(PropertyName = "max_per_stream_setting")]
    public MaxPerStreamSetting MaxPerStreamSetting { get; protected set; }

    [JsonProperty(PropertyName = "is_user_input_required")]
    public bool IsUserInputRequired { get; protected set; }

    [JsonProperty(PropertyName = "is_enabled")]
    public bool IsEnabled { get; protected set; }

    /// <summary>
    /// Nullable for the same reason as on CustomReward.
    /// </summary>
    [JsonProperty(PropertyName = "redemptions_redeemed_current_stream")]
    public int? RedemptionsRedeemedCurrentStream { get; protected set; }

    [JsonProperty(PropertyName = "background_color")]
    public string BackgroundColor { get; protected set; }

    [JsonProperty(PropertyName = "image")]
    public ImageTwitch Image { get; protected set; }

    /// <summary>
    /// Takes the place of Cost on rewards.
    /// </summary>
    [JsonProperty(PropertyName = "bits")]
    public int Bits { get; protected set; }

    [JsonProperty(PropertyName = "prompt")]
    public string Prompt { get; protected set; }

    [JsonProperty(PropertyName = "title")]
    public string Title { get; protected set; }

    [JsonProperty(PropertyName = "id")]
    public string Id { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_name")]
    public string BroadcasterName { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_login")]
    public string BroadcasterLogin { get; protected set; }

    [JsonProperty(PropertyName = "broadcaster_id")]
    public string BroadcasterId { get; protected set; }

    [JsonProperty(PropertyName = "default_image")]
    public DefaultImageTwitch DefaultImage { get; protected set; }

    [JsonProperty(PropertyName = "cooldown_expires_at")]
    public string CooldownExpiresAt { get; protected set; }
}

/// <summary>
/// Wrapper for the power-up list, deserialized the same way as GetCustomRewardsResponse.
/// </summary>
public class GetCustomPowerUpsResponse
{
    /// <summary>
    /// Null if the key is missing, as with the rewards wrapper.
    /// </summary>
    [JsonProperty(PropertyName = "data")]
    public CustomPowerUp[] Data { get; protected set; }
}
