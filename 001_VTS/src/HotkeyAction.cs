/// <summary>
/// What a hotkey does. Saved by name; the hotkey type list in HotkeyConfigItem is cast to this
/// enum by position, so the order follows that list. Unset is what a name that can't be parsed
/// becomes.
/// </summary>
public enum HotkeyAction
{
    Unset = -1,
    TriggerAnimation,
    ChangeIdleAnimation,
    ToggleExpression,
    RemoveAllExpressions,
    MoveModel,
    ChangeBackground,
    ReloadMicrophone,
    ReloadTextures,
    CalibrateCam,
    ChangeVTSModel,
    TakeScreenshot,
    ScreenColorOverlay,
    RemoveAllItems,
    ToggleItemScene,
    DownloadRandomWorkshopItem,
    ExecuteItemAction,
    ArtMeshColorPreset,
    ToggleTracker,
    ToggleTwitchFeature,
    LoadEffectPreset,
    ToggleLive2DEditorAPI,
    WebItemAction,
    ToggleModelSound
}
