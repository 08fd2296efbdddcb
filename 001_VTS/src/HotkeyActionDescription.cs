using System;
using System.Collections.Generic;

/// <summary>
/// Readable descriptions of the hotkey actions, sent to plugins with the hotkey list.
/// </summary>
public static class HotkeyActionDescription
{
    private static readonly Dictionary<HotkeyAction, string> descriptions = new Dictionary<HotkeyAction, string>()
    {
        { HotkeyAction.TriggerAnimation, "Plays an animation" },
        { HotkeyAction.ChangeIdleAnimation, "Changes the idle animation" },
        { HotkeyAction.ToggleExpression, "Toggles an expression" },
        { HotkeyAction.RemoveAllExpressions, "Removes all active expressions" },
        { HotkeyAction.MoveModel, "Moves the model to a saved position" },
        { HotkeyAction.ChangeBackground, "Changes the background" },
        { HotkeyAction.ReloadMicrophone, "Reloads the microphone" },
        { HotkeyAction.ReloadTextures, "Reloads the model textures" },
        { HotkeyAction.CalibrateCam, "Calibrates the face tracking" },
        { HotkeyAction.ChangeVTSModel, "Loads another model" },
        { HotkeyAction.TakeScreenshot, "Takes a screenshot" },
        { HotkeyAction.ScreenColorOverlay, "Toggles the screen color overlay" },
        { HotkeyAction.RemoveAllItems, "Removes all items from the scene" },
        { HotkeyAction.ToggleItemScene, "Loads or unloads an item scene" },
        { HotkeyAction.DownloadRandomWorkshopItem, "Downloads a random workshop item" },
        { HotkeyAction.ExecuteItemAction, "Runs an item action" },
        { HotkeyAction.ArtMeshColorPreset, "Applies an ArtMesh color preset" },
        { HotkeyAction.ToggleTracker, "Turns a tracker on or off" },
        { HotkeyAction.ToggleTwitchFeature, "Turns a Twitch feature on or off" },
        { HotkeyAction.LoadEffectPreset, "Loads a visual effect preset" },
        { HotkeyAction.ToggleLive2DEditorAPI, "Connects or disconnects the Live2D Cubism Editor" },
        { HotkeyAction.WebItemAction, "Runs a web item action" },
        { HotkeyAction.ToggleModelSound, "Turns the model sounds on or off" },
    };

    public static string GetHotkeyActionDescription(HotkeyAction action, string fallback)
    {
        return descriptions.TryGetValue(action, out string description) ? description : fallback;
    }

    public static bool CheckComplete()
    {
        foreach (HotkeyAction action in Enum.GetValues(typeof(HotkeyAction)))
        {
            if (action != HotkeyAction.Unset && !descriptions.ContainsKey(action))
            {
                return false;
            }
        }
        return true;
    }
}
