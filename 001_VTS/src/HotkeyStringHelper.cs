/*
 * Converts hotkey-related enum values to and from their stored string form and to localized UI
 * text, and builds readable key-combination strings for hotkeys. Parsing falls back to a None
 * value on null or unknown input, and each localized lookup maps an enum member to a fixed
 * localization key read through L.GetString. The class registers itself as a singleton in Awake,
 * but every helper here is static and touches no instance state, so callers can use them without
 * the scene object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HotkeyStringHelper : SingletonMonoBehaviour<HotkeyStringHelper>
{

    /// <summary>
    /// Registers this component as the shared instance through the singleton base class.
    /// </summary>
    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {

    }

    /// <summary>
    /// Reverses TwitchFeatureToggleTypeToString: the member name written by ToString parses back to
    /// the same value. Null or text that names no member yields None instead of throwing, so a
    /// missing or corrupted saved value reads as no selection.
    /// </summary>
    public static TwitchFeatureToggleType ParseTwitchToggleType(string twitchFeatureToggleTypeString)
    {
        TwitchFeatureToggleType returnType;
        // The null check runs first so TryParse never sees null. Enum.TryParse also accepts plain
        // numeric strings even when no member has that number, so such a value can pass here and
        // later fall to the "?" branch of the localized lookups.
        if(twitchFeatureToggleTypeString != null && TwitchFeatureToggleType.TryParse(twitchFeatureToggleTypeString, out returnType))
        {
            return returnType;
        }
        else
        {
            return TwitchFeatureToggleType.None;
        }
    }

    public static string TwitchFeatureToggleTypeToString(TwitchFeatureToggleType toggleType)
    {
        return toggleType.ToString();
    }

    /// <summary>
    /// Gives the short localized label for a toggle type. None maps to an empty string so nothing
    /// is shown for an unset choice.
    /// </summary>
    public static string GetLocalizedTwitchToggleType(TwitchFeatureToggleType twitchFeatureToggleType)
    {
        switch (twitchFeatureToggleType)
        {
            case TwitchFeatureToggleType.None:
                return "";
            case TwitchFeatureToggleType.TwitchEmoteDropper:
                return L.GetString("twitch_ft_emote_dropper_sel_1");
            case TwitchFeatureToggleType.TwitchChatScroll:
                return L.GetString("twitch_ft_message_fly_sel_1");
            case TwitchFeatureToggleType.TwitchHotkeyTriggers:
                return L.GetString("twitch_ft_hotkeys_sel_1");
            default:
                return "?"; // should never happen
        }
    }

    /// <summary>
    /// Same mapping as GetLocalizedTwitchToggleType, but reads the second ("_sel_2") key of each
    /// pair, the longer explanation text.
    /// </summary>
    public static string GetLocalizedTwitchToggleTypeExplanation(TwitchFeatureToggleType twitchFeatureToggleType)
    {
        switch (twitchFeatureToggleType)
        {
            case TwitchFeatureToggleType.None:
                return "";
            case TwitchFeatureToggleType.TwitchEmoteDropper:
                return L.GetString("twitch_ft_emote_dropper_sel_2");
            case TwitchFeatureToggleType.TwitchChatScroll:
                return L.GetString("twitch_ft_message_fly_sel_2");
            case TwitchFeatureToggleType.TwitchHotkeyTriggers:
                return L.GetString("twitch_ft_hotkeys_sel_2");
            default:
                return "?"; // should never happen
        }
    }

    /// <summary>
    /// Works like ParseTwitchToggleType for web item actions: null or unparsable text gives
    /// WebItemActionType.None, and the name from WebItemHotkeyActionTypeToString round-trips.
    /// </summary>
    public static WebItemActionType ParseWebItemHotkeyActionType(string webItemActionHotkeyTypeString)
    {
        WebItemActionType returnType;
        if (webItemActionHotkeyTypeString != null && WebItemActionType.TryParse(webItemActionHotkeyTypeString, out returnType))
        {
            return returnType;
        }
        else
        {
            return WebItemActionType.None;
        }
    }

    public static string WebItemHotkeyActionTypeToString(WebItemActionType toggleType)
    {
        return toggleType.ToString();
    }

    public static string GetLocalizedWebItemHotkeyType(WebItemActionType twitchFeatureToggleType)
    {
        switch (twitchFeatureToggleType)
        {
            case WebItemActionType.None:
                return "";
            case WebItemActionType.SpawnNew:
                return L.GetString("web_item_hotkey_atp_new");
            case WebItemActionType.DeleteAll:
                return L.GetString("web_item_hotkey_atp_delete");
            case WebItemActionType.ToggleInteractionForAll:
                return L.GetString("web_item_hotkey_atp_interact");
            case WebItemActionType.LockUnlockAll:
                return L.GetString("web_item_hotkey_atp_lock");
            case WebItemActionType.FindAll:
                return L.GetString("web_item_hotkey_atp_find");
            case WebItemActionType.ReloadAll:
                return L.GetString("web_item_hotkey_atp_reload");
            case WebItemActionType.ToggleAudioForAll:
                return L.GetString("web_item_hotkey_atp_audio");
            default:
                return "?"; // should never happen
        }
    }

    /// <summary>
    /// Maps every hotkey action to its localized display name. Unset and any value with no case
    /// share the "general_none_m" text, so an unknown action looks the same as an unset one in the
    /// UI.
    /// </summary>
    public static string GetLocalizedHotkeyAction(HotkeyAction hotkeyAction)
    {
        switch (hotkeyAction)
        {
            case HotkeyAction.Unset:
                return L.GetString("general_none_m");
            case HotkeyAction.TriggerAnimation:
                return L.GetString("play_one_time_animation");
            case HotkeyAction.ChangeIdleAnimation:
                return L.GetString("change_idle_motion");
            case HotkeyAction.ToggleExpression:
                return L.GetString("change_expression");
            case HotkeyAction.RemoveAllExpressions:
                return L.GetString("remove_all_expressions");
            case HotkeyAction.MoveModel:
                return L.GetString("move_model_hotkey_action");
            case HotkeyAction.ChangeBackground:
                return L.GetString("change_background_hotkey_action");
            case HotkeyAction.ReloadMicrophone:
                return L.GetString("reload_microphone_hotkey_action");
            case HotkeyAction.ReloadTextures:
                return L.GetString("reload_textures");
            case HotkeyAction.CalibrateCam:
                return L.GetString("calibrate_cam_hotkey_action");
            case HotkeyAction.ChangeVTSModel:
                return L.GetString("change_vts_model_hotkey_action");
            case HotkeyAction.TakeScreenshot:
                return L.GetString("take_screenshot_hotkey_action");
            case HotkeyAction.ScreenColorOverlay:
                return L.GetString("screen_overlay_hotkey_action");
            case HotkeyAction.RemoveAllItems:
                return L.GetString("remove_all_items_from_scene");
            case HotkeyAction.ToggleItemScene:
                return L.GetString("change_item_scene");
            case HotkeyAction.DownloadRandomWorkshopItem:
                return L.GetString("load_random_workshop_item_hotkey_b");
            case HotkeyAction.ExecuteItemAction:
                return L.GetString("live2d_item_action_long");
            case HotkeyAction.ArtMeshColorPreset:
                return L.GetString("model_color_preset_mult_screen");
            case HotkeyAction.ToggleTracker:
                return L.GetString("toggle_camera_hotkey_action");
            case HotkeyAction.ToggleTwitchFeature:
                return L.GetString("toggle_twitch_feature_hotkey_action");
            case HotkeyAction.LoadEffectPreset:
                return L.GetString("load_effect_preset_hotkey_action");
            case HotkeyAction.ToggleLive2DEditorAPI:
                return L.GetString("live2d_editor_api_hotkey_action");
            case HotkeyAction.WebItemAction:
                return L.GetString("web_item_action_hotkey_action");
            case HotkeyAction.ToggleModelSound:
                return L.GetString("toggle_model_sound_hotkey_action");
            default:
                return L.GetString("general_none_m");
        }
    }

    /// <summary>
    /// Reads a stored volume. Null or non-integer text gives the full value 100; a parsed integer
    /// is passed through ClampInt_0_100 before it is returned.
    /// </summary>
    public static int ParseSoundVolumeFromFile(string fileValue)
    {
        if(fileValue != null && int.TryParse(fileValue, out int volume))
        {
            return volume.ClampInt_0_100();
        }
        return 100;
    }

    /// <summary>
    /// Builds the label, a space, the number and a percent sign; for volume 75 the result ends in
    /// "75%".
    /// </summary>
    public static string GetLocalizedSoundVolumeText(int volume)
    {
        return L.GetString("toggle_model_sound_volume_display") + " " + volume.ToString() + "%";
    }

    /// <summary>
    /// Finds the keys bound to toggling a given expression file on a model and returns them as one
    /// display string, or an empty string when the model, its hotkey list or the file name is
    /// missing, or no matching hotkey has keys.
    /// </summary>
    public static string GetHotkeyStringForExpression(string expressionFileName, VTubeStudioModel vtsModelWithHotkeys, bool addPrefix, Color? dataColorOverride=null)
    {
        string hotkeyString = string.Empty;
        if (vtsModelWithHotkeys != null &&
            vtsModelWithHotkeys.ModelJSON != null &&
            vtsModelWithHotkeys.ModelJSON.Hotkeys != null &&
            vtsModelWithHotkeys.ModelJSON.Hotkeys.Count > 0 &&
            expressionFileName != null &&
            StringHelper.IsNotNullOrEmpty(expressionFileName))
        {
            // Only ToggleExpression entries whose File matches the requested file under
            // StringHelper.EQ are considered.
            foreach (HotkeyEntry hk in vtsModelWithHotkeys.ModelJSON.Hotkeys)
            {
                if (hk != null &&
                    hk.Hotkey.Action == HotkeyAction.ToggleExpression &&
                    hk.File != null &&
                    StringHelper.IsNotNullOrEmpty(hk.File) &&
                    expressionFileName != null &&
                    StringHelper.EQ(hk.File, expressionFileName))
                {
                    // Each trigger slot that is null, empty or whitespace becomes null, so
                    // AddIfNotNull below keeps only the filled slots in the order Trigger1,
                    // Trigger2, Trigger3.
                    string key1 = hk.Triggers.Trigger1 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hk.Triggers.Trigger1) ? hk.Triggers.Trigger1 : null;
                    string key2 = hk.Triggers.Trigger2 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hk.Triggers.Trigger2) ? hk.Triggers.Trigger2 : null;
                    string key3 = hk.Triggers.Trigger3 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hk.Triggers.Trigger3) ? hk.Triggers.Trigger3 : null;
                    List<string> fullKeystring = new List<string>();
                    ListHelper.AddIfNotNull(fullKeystring, key1, key2, key3);
                    // The localized prefix, followed by a space, is added only when addPrefix is
                    // set; it stays outside the coloured span.
                    string idText = addPrefix ? L.GetString("hotkey_live2d_item_list_item_hotkey_id") + " " : string.Empty;
                    // A matching entry with no filled trigger slots gives an empty string, and the
                    // loop then goes on to the next match.
                    if(fullKeystring.Count == 0) 
                    {
                        hotkeyString = string.Empty;
                    }
                    // override color with custom color if specified
                    else if(dataColorOverride != null && dataColorOverride is Color color)
                    {
                        // Only the joined key list is coloured, using " + " as the divider between
                        // keys.
                        hotkeyString = idText + StringHelper.GetInColor(StringHelper.CommaList(fullKeystring, " + "), color);
                    }
                    else
                    {
                        hotkeyString = idText + StringHelper.CommaList(fullKeystring, " + ");
                    }
                    // Stops at the first matching entry that produced text, so when several
                    // hotkeys toggle the same expression, the earliest one with keys is shown.
                    if(hotkeyString.Length > 0) break;
                }
            }
        }
        return hotkeyString;
    }

    /// <summary>
    /// Joins the text form of each raw key with the given divider. A null or empty list gives an
    /// empty string without calling CommaList.
    /// </summary>
    public static string GetKeyString(
        List<RestrictedRawKey> rawKeys,
        string divider)
    {
        if(rawKeys == null || rawKeys.Count == 0)
        {
            return string.Empty;
        }
        List<string> items = new List<string>();
        ListHelper.AddIfNotNull(items, rawKeys.Select(x => x.ToString()).ToArray());
        return StringHelper.CommaList(items, divider);
    }
}
