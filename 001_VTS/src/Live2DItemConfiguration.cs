/*
 * Runs a settings dialog for one Live2D scene item, built on the shared multi-selection window.
 * InitializeItemConfigurationWindow picks the item, copies its model's current item and physics
 * settings into a snapshot, builds help text listing the model's hotkeys, and then builds and
 * shows a request of toggles and sliders. While the window is open, MultiSelectWindowEvent writes
 * each toggle or slider change straight into the model's ModelJSON and rebuilds its head-angle
 * smoothing filters, so edits take effect at once. Save persists ModelJSON through ModelLoader,
 * and Cancel copies the snapshot back. Either way a coroutine then waits until ItemPinSettings can
 * open and hands the same item to it. The static WindowActive flag blocks a second window and is
 * cleared on save, on cancel, or when the configured item is removed.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Live2DItemParamCustomization;

/// <summary>
/// Simple options UI for configuring choosing triggering hotkey for a live2d item & some other settings.
/// </summary>
public class Live2DItemConfiguration : SingletonMonoBehaviour<Live2DItemConfiguration>, IMultiSelectionWindowResultReceiver
{
    const string LOG_TAG = "[Live2DItemConfig]";

    /// <summary>
    /// Set to true right after the window is shown. It is cleared by Save, by Cancel, or by removal
    /// of the item being configured, and while true both initialization methods return early.
    /// </summary>
    public static bool WindowActive;

    public VTubeStudioModelLoader ModelLoader;
    public ItemSelectionWindow SelectionWindow;
    public ArtMeshDataAdder DataAdder;

    /// <summary>
    /// Snapshot of the model's item settings taken when the window opens. The same object is
    /// overwritten on each open, and Cancel copies its fields back into ModelJSON.
    /// </summary>
    Live2DItemSettings initialItemSettings = new Live2DItemSettings();
    /// <summary>
    /// Snapshot of the dragging physics strength, restored on Cancel. The value 10 applies only
    /// until the first snapshot is taken.
    /// </summary>
    int initialDraggingPhysics = 10;

    MultiSelectionWindow multiSelectionWindow;
    /// <summary>
    /// Request for the window currently open. The enum value stored as each entry's generic data is
    /// how events are mapped back to a setting. It is disposed when the window closes.
    /// </summary>
    MultiSelectionWindowRequest artmeshInclusionRequest;

    /// <summary>
    /// Kept after the window closes so the delayed coroutine can pass it to ItemPinSettings. It is
    /// nulled there, or when the item is removed while the window is open.
    /// </summary>
    SceneItem configuringLive2DItem;
    /// <summary>
    /// Model whose ModelJSON is edited live by the sliders and toggles. Both Save and Cancel act on
    /// this model.
    /// </summary>
    VTubeStudioModel configuringVTSModel;
    VTubeStudioModel currentMainModel;
    /// <summary>
    /// Rebuilt on each call to InitializeItemConfigurationWindow and shown as the help line of the
    /// hotkey toggle.
    /// </summary>
    string live2DNormalHotkeyHelp = string.Empty;

    #region Unity
    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        // Stays null until Start runs. initializeWindowWithNewestItem calls ShowForResult on it,
        // so the window cannot be opened before this point.
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
    }
    #endregion

    /// <summary>
    /// Run in the beginning. If no values are passed, it will initialize with the last loaded item.
    /// </summary>
    /// <param name="itemToConfigure"></param>
    public void InitializeItemConfigurationWindow(SceneItem itemToConfigure = null)
    {
        // Only one configuration window at a time; the open window keeps its item and snapshot.
        if (WindowActive)
        {
            return;
        }

        // Defaults to the most recently loaded Live2D item. A non-null argument replaces it below.
        configuringLive2DItem = ItemController.LastLoadedLive2DItem();

        // if a item is given, override
        if (itemToConfigure != null)
        {
            configuringLive2DItem = itemToConfigure;
        }

        // no item, error
        if (configuringLive2DItem == null)
        {
            // No window is opened and WindowActive stays false, so a later call can try again.
            Debug.LogError("[Live2DItem] Tried to configure Live2D item with value NULL. Ignoring.");
            return;
        }

        // store current values
        configuringVTSModel = configuringLive2DItem.GetVTubeStudioModel();
        // The snapshot must be taken before the window is shown, because valueChanged and the
        // toggle handler overwrite these same ModelJSON fields as soon as the user edits them.
        initialDraggingPhysics = configuringVTSModel.ModelJSON.PhysicsSettings.DraggingPhysicsStrength;
        initialItemSettings.OnlyMoveWhenPinned = configuringVTSModel.ModelJSON.ItemSettings.OnlyMoveWhenPinned;
        initialItemSettings.AllowNormalHotkeyTriggers = configuringVTSModel.ModelJSON.ItemSettings.AllowNormalHotkeyTriggers;
        initialItemSettings.Multiplier_HeadAngleX = configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleX;
        initialItemSettings.Multiplier_HeadAngleY = configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleY;
        initialItemSettings.Multiplier_HeadAngleZ = configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleZ;
        initialItemSettings.Smoothing_HeadAngleX = configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleX;
        initialItemSettings.Smoothing_HeadAngleY = configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleY;
        initialItemSettings.Smoothing_HeadAngleZ = configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleZ;
        initialItemSettings.Shift_HeadAngleX = configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleX;
        initialItemSettings.Shift_HeadAngleY = configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleY;

        // create live2d item hotkey help
        live2DNormalHotkeyHelp = L.GetString("allow_normal_hotkey_activation_l2d_items_e") + "\n\n"
            + L.GetString("hotkeys_in_this_item_h") + "\n\n";
        // At most six hotkeys are listed. The loop keeps running past six only to build any
        // missing Hotkey objects. For example, eight supported hotkeys produce six lines followed
        // by "...".
        int hotkeyEntryAdds = 0;
        int maxAmount = 6;
        if (configuringVTSModel.ModelJSON.Hotkeys != null && !configuringVTSModel.ModelJSON.Hotkeys.IsEmpty())
        {
            foreach (HotkeyEntry hotkeyEntry in configuringVTSModel.ModelJSON.Hotkeys)
            {
                // hotkey not initialized yet 
                if (hotkeyEntry.Hotkey == null)
                {
                    // Builds the hotkey lazily from its JSON entry and stores it on the entry for
                    // later use. If it is still null afterwards, the entry is skipped by the check
                    // below.
                    hotkeyEntry.Hotkey = HotkeyManager.CreateHotkeyFromHotkeyEntryJSON(hotkeyEntry);
                }

                // count only hotkeys that can be used in Live2D items, up to the maximum amount
                if (hotkeyEntryAdds < maxAmount && hotkeyEntry.Hotkey != null && hotkeyEntry.Triggers != null && hotkeyEntry.Hotkey.Action.IsSupportedByLive2DItems())
                {
                    hotkeyEntryAdds++;
                    // A null hotkey name is shown as empty text.
                    string hotkeyName = hotkeyEntry.Hotkey.HotkeyName == null ? string.Empty : hotkeyEntry.Hotkey.HotkeyName;

                    List<string> triggers = new List<string>();
                    // Blank triggers become null so that AddIfNotNull drops them. For example,
                    // triggers "Ctrl", "" and "K" are joined as "Ctrl + K", with each key
                    // emphasised.
                    string trigger1 = (hotkeyEntry.Triggers.Trigger1 != null && !hotkeyEntry.Triggers.Trigger1.IsNullOrEmptyOrWhitespace()) ? hotkeyEntry.Triggers.Trigger1 : null;
                    string trigger2 = (hotkeyEntry.Triggers.Trigger2 != null && !hotkeyEntry.Triggers.Trigger2.IsNullOrEmptyOrWhitespace()) ? hotkeyEntry.Triggers.Trigger2 : null;
                    string trigger3 = (hotkeyEntry.Triggers.Trigger3 != null && !hotkeyEntry.Triggers.Trigger3.IsNullOrEmptyOrWhitespace()) ? hotkeyEntry.Triggers.Trigger3 : null;

                    trigger1 = trigger1?.EmphasisNonBold();
                    trigger2 = trigger2?.EmphasisNonBold();
                    trigger3 = trigger3?.EmphasisNonBold();

                    triggers.AddIfNotNull(trigger1, trigger2, trigger3);
                    // With no usable triggers, the trigger part of the line is left empty.
                    string triggerString = (triggers == null || triggers.Count == 0) ? string.Empty : string.Join(" + ", triggers);

                    string quot = "\"".EmphasisNonBold();
                    // The localized template gets two arguments, each prefixed with a space: the
                    // hotkey name wrapped in emphasised quote marks, and the joined triggers.
                    string itemHotkeyString = string.Format(L.GetString("hotkeys_in_this_item_item"), " " + quot + hotkeyName.EmphasisNonBold() + quot, " " + triggerString);

                    live2DNormalHotkeyHelp += itemHotkeyString + "\n\n";
                }
            }
        }

        // Reaching the cap of six appends an ellipsis. If no hotkey qualified, a single dash is
        // appended instead.
        if (hotkeyEntryAdds >= maxAmount)
        {
            live2DNormalHotkeyHelp += "...";
        }
        else if(hotkeyEntryAdds == 0)
        {
            live2DNormalHotkeyHelp += "-";
        }

        initializeWindowWithNewestItem();
    }

    /// <summary>
    /// Opens the window for where you can set some params on a item.
    /// </summary>
    private void initializeWindowWithNewestItem()
    {
        // Only one configuration window at a time; a second call while open does nothing.
        if (WindowActive)
        {
            return;
        }

        // get text, because now where is in place we have valid localizations...
        string multiplierText = L.GetString("multiplier_general_m").SizePercent(102);
        string smoothingText = L.GetString("smoothing").SizePercent(102);

        // Stored values are clamped to the slider range of 0 to 100. For example, a stored
        // smoothing of 130 opens at 100. The dragging physics value is clamped as an int and then
        // converted to float.
        float initialSmoothing_X = initialItemSettings.Smoothing_HeadAngleX.ClampBetween(0f, 100f);
        float initialSmoothing_Y = initialItemSettings.Smoothing_HeadAngleY.ClampBetween(0f, 100f);
        float initialSmoothing_Z = initialItemSettings.Smoothing_HeadAngleZ.ClampBetween(0f, 100f);
        float initialWorldPhysicsValueFloat = initialDraggingPhysics.ClampBetween(0, 100);

        // A fresh request is built on each open, since the previous one was disposed when its
        // window closed.
        artmeshInclusionRequest = new MultiSelectionWindowRequest();

        // configure options
        artmeshInclusionRequest.AllowedItems = -1;
        artmeshInclusionRequest.ShowHelp = true;
        artmeshInclusionRequest.ShowFreezeModelButton = false;
        artmeshInclusionRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        artmeshInclusionRequest.OkButtonTextOverride = L.GetString("general_save");
        artmeshInclusionRequest.CancelButtonTextOverride = L.GetString("cancel");
        artmeshInclusionRequest.ExplanationString = L.GetString("live2d_item_config_explanation");
        artmeshInclusionRequest.HelpString = L.GetString("live2d_item_config_help");

        // toggle - configure if the whole item only matters when pinning it
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("return_default_when_not_pinned"))
            .SetGenericData(Live2DItemParamCustomization.Tracking_ReturnToDefaultWhenNotPinned) // do not use default values to identify stuff
            .SetInitiallyOn(initialItemSettings.OnlyMoveWhenPinned);

        // hotkey activation
        currentMainModel = VTubeStudioModelLoader.GetMainModel();
        // Toggle with a question-mark icon whose help line shows the hotkey list assembled in
        // InitializeItemConfigurationWindow.
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("allow_normal_hotkey_activation_l2d_items"))
            .SetHelpLine(live2DNormalHotkeyHelp)
            .SetGenericData(Live2DItemParamCustomization.Hotkeys_AllowNormalTriggers)
            .SetInitiallyOn(initialItemSettings.AllowNormalHotkeyTriggers);

        // world space param
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialValue(initialWorldPhysicsValueFloat)
            .SetCurrentValue(initialWorldPhysicsValueFloat)
            .SetDefaultValue(initialWorldPhysicsValueFloat)
            .SetFirstLine(L.GetString("world_space_physics"))
            .SetGenericData(Live2DItemParamCustomization.Physics_WorldSpacePhysics);

        // multipliers
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(-2f)
            .SetMaxValue(2f)
            .SetInitialValue(initialItemSettings.Multiplier_HeadAngleX)
            .SetCurrentValue(initialItemSettings.Multiplier_HeadAngleX)
            .SetDefaultValue(1f)
            .SetFirstLine(getLive2DParamCustomizationTitle(multiplierText, "Angle X"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleX_Live2D_Multiplier);
        // The multiplier sliders allow -2 to 2 and reset to 1. Their initial and current values
        // come from the snapshot.
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(-2f)
            .SetMaxValue(2f)
            .SetInitialValue(initialItemSettings.Multiplier_HeadAngleY)
            .SetCurrentValue(initialItemSettings.Multiplier_HeadAngleY)
            .SetDefaultValue(1f)
            .SetFirstLine(getLive2DParamCustomizationTitle(multiplierText, "Angle Y"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleY_Live2D_Multiplier);
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(-2f)
            .SetMaxValue(2f)
            .SetInitialValue(initialItemSettings.Multiplier_HeadAngleZ)
            .SetCurrentValue(initialItemSettings.Multiplier_HeadAngleZ)
            .SetDefaultValue(1f)
            .SetFirstLine(getLive2DParamCustomizationTitle(multiplierText, "Angle Z"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleZ_Live2D_Multiplier);

        // shifts
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetInitialValue(initialItemSettings.Shift_HeadAngleX)
            .SetCurrentValue(initialItemSettings.Shift_HeadAngleX)
            .SetDefaultValue(0f)
            .SetFirstLine(getLive2DParamCustomizationTitle(multiplierText, "Shift X"))
            .SetGenericData(Live2DItemParamCustomization.Shift_HeadAngleX);
        // The shift sliders allow -1 to 1 and reset to 0.
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetInitialValue(initialItemSettings.Shift_HeadAngleY)
            .SetCurrentValue(initialItemSettings.Shift_HeadAngleY)
            .SetDefaultValue(0f)
            .SetFirstLine(getLive2DParamCustomizationTitle(multiplierText, "Shift Y"))
            .SetGenericData(Live2DItemParamCustomization.Shift_HeadAngleY);

        // smoothings
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialValue(initialSmoothing_X)
            .SetCurrentValue(initialSmoothing_X)
            .SetDefaultValue(initialSmoothing_X)
            .SetFirstLine(getLive2DParamCustomizationTitle(smoothingText, "Angle X"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleX_Live2D_Smoothing);
        // For smoothing, as for world space physics, the reset value is the clamped value the
        // window opened with, not a fixed constant.
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialValue(initialSmoothing_Y)
            .SetCurrentValue(initialSmoothing_Y)
            .SetDefaultValue(initialSmoothing_Y)
            .SetFirstLine(getLive2DParamCustomizationTitle(smoothingText, "Angle Y"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleY_Live2D_Smoothing);
        artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialValue(initialSmoothing_Z)
            .SetCurrentValue(initialSmoothing_Z)
            .SetDefaultValue(initialSmoothing_Z)
            .SetFirstLine(getLive2DParamCustomizationTitle(smoothingText, "Angle Z"))
            .SetGenericData(Live2DItemParamCustomization.ParamAngleZ_Live2D_Smoothing);

        // show
        multiSelectionWindow.ShowForResult(artmeshInclusionRequest);
        // Set only after the window is shown. Until Save, Cancel or item removal clears it, both
        // initialization methods return early.
        WindowActive = true;
    }

    /// <summary>
    /// Basically make sure that if values are changed, they stay changed even before saving.
    /// </summary>
    private void valueChanged(Live2DItemParamCustomization changedSlider, float currentValue)
    {
        // Receives slider values as floats. Physics strength is truncated to an int, so 37.8
        // becomes 37. Any tag not listed falls through without a write. The smoothing filters are
        // rebuilt after every change, including multiplier and shift changes.
        switch (changedSlider)
        {
            // Physics
            case Live2DItemParamCustomization.Physics_WorldSpacePhysics:
                // Written both to the JSON, which Save persists, and to the live model property,
                // so the drag physics reacts before saving.
                configuringVTSModel.ModelJSON.PhysicsSettings.DraggingPhysicsStrength = (int)currentValue;               // save
                configuringVTSModel.DraggingPhysicsStrength = (int)currentValue;                                          // refresh physics
                break;

            // Multipliers
            case Live2DItemParamCustomization.ParamAngleX_Live2D_Multiplier:                                              // save
                configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleX = currentValue;
                break;
            case Live2DItemParamCustomization.ParamAngleY_Live2D_Multiplier:                                              // save
                configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleY = currentValue;
                break;
            case Live2DItemParamCustomization.ParamAngleZ_Live2D_Multiplier:                                              // save
                configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleZ = currentValue;
                break;

            // Smoothing
            case Live2DItemParamCustomization.ParamAngleX_Live2D_Smoothing:                                           // save
                configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleX = currentValue;
                break;
            case Live2DItemParamCustomization.ParamAngleY_Live2D_Smoothing:
                configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleY = currentValue;
                break;
            case Live2DItemParamCustomization.ParamAngleZ_Live2D_Smoothing:
                configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleZ = currentValue;
                break;

            // Shifting
            case Live2DItemParamCustomization.Shift_HeadAngleX:                                                           // save
                configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleX = currentValue;
                break;
            case Live2DItemParamCustomization.Shift_HeadAngleY:
                configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleY = currentValue;
                break;
        }

        // Update smoothing values
        UpdateSmoothingFiltersForLive2DModelBasedOnItemSmoothingValues(configuringVTSModel);
    }

    /// <summary>
    /// Set item window title.
    /// </summary>
    private static string getLive2DParamCustomizationTitle(string configType, string paramName)
    {
        // A null parameter name becomes empty text, so the result is the label, a colon, and an
        // emphasised name.
        return configType + ": " + (paramName ?? string.Empty).EmphasisNonBold();
    }

    /// <summary>
    /// Apply newly saved values to the model that is this particular item. Only applies previously saved values, cancel resets settings anyway.
    /// </summary>
    public static void UpdateSmoothingFiltersForLive2DModelBasedOnItemSmoothingValues(VTubeStudioModel itemVtsModel)
    {
        // A null model is ignored and no filter is touched.
        if (itemVtsModel == null)
        {
            return;
        }

        //find parameters of angle
        CubismParameter xAxis;
        CubismParameter yAxis;
        CubismParameter zAxis;

        string xAxisName = "";
        string yAxisName = "";
        string zAxisName = "";

        bool xAxisFound = false;
        // Each axis is looked up under its newer name first and then under its older upper-case
        // name. The first match decides which key is used in SmoothingFilters.
        if (itemVtsModel.NamedParams.TryGetValue("ParamAngleX", out xAxis))
        {
            xAxisName = "ParamAngleX";
            xAxisFound = true;
        }
        else if (itemVtsModel.NamedParams.TryGetValue("PARAM_ANGLE_X", out xAxis))
        {
            xAxisName = "PARAM_ANGLE_X";
            xAxisFound = true;
        }

        bool yAxisFound = false;
        if (itemVtsModel.NamedParams.TryGetValue("ParamAngleY", out yAxis))
        {
            yAxisName = "ParamAngleY";
            yAxisFound = true;
        }
        else if (itemVtsModel.NamedParams.TryGetValue("PARAM_ANGLE_Y", out yAxis))
        {
            yAxisName = "PARAM_ANGLE_Y";
            yAxisFound = true;
        }

        bool zAxisFound = false;
        if (itemVtsModel.NamedParams.TryGetValue("ParamAngleZ", out zAxis))
        {
            zAxisName = "ParamAngleZ";
            zAxisFound = true;
        }
        else if (itemVtsModel.NamedParams.TryGetValue("PARAM_ANGLE_Z", out zAxis))
        {
            zAxisName = "PARAM_ANGLE_Z";
            zAxisFound = true;
        }

        //create filter based on the difference in max to minimum value of the param
        if (xAxis != null)
        {
            // The filter range is the absolute span of the parameter. For example, a parameter
            // from -30 to 30 gives 60.
            float paramXmax = xAxisFound ? Mathf.Abs(xAxis.MaximumValue - xAxis.MinimumValue) : 10f;

            // Only an existing filter under this name is replaced, and none is created if the key
            // is missing. The smoothing setting is truncated to an int, so 45.7 becomes 45.
            if(itemVtsModel.SmoothingFilters.ContainsKey(xAxisName))
            {
                itemVtsModel.SmoothingFilters[xAxisName] = new OneEuroFilter(
                new OneEuroFilter.OneEuroParams((int)itemVtsModel.ModelJSON.ItemSettings.Smoothing_HeadAngleX, paramXmax));
            }
        }
        if (yAxis != null)
        {
            float paramYmax = yAxisFound ? Mathf.Abs(yAxis.MaximumValue - yAxis.MinimumValue) : 10f;

            if (itemVtsModel.SmoothingFilters.ContainsKey(yAxisName))
            {
                itemVtsModel.SmoothingFilters[yAxisName] = new OneEuroFilter(
                new OneEuroFilter.OneEuroParams((int)itemVtsModel.ModelJSON.ItemSettings.Smoothing_HeadAngleY, paramYmax));
            }
        }
        if (zAxis != null)
        {
            float paramZmax = zAxisFound ? Mathf.Abs(zAxis.MaximumValue - zAxis.MinimumValue) : 10f;

            if (itemVtsModel.SmoothingFilters.ContainsKey(zAxisName))
            {
                itemVtsModel.SmoothingFilters[zAxisName] = new OneEuroFilter(
                new OneEuroFilter.OneEuroParams((int)itemVtsModel.ModelJSON.ItemSettings.Smoothing_HeadAngleZ, paramZmax));
            }
        }
    }

    #region Unity & Other Callbacks
    /// <summary>
    /// Get any changes to items. This class only cares about added Live2D items. 
    /// When an item gets added, it will open a Info window that explains some things.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="action"></param>
    public void ItemLoadedUnloaded(SceneItem item, ItemController.ItemAction action)
    {
        // first time info window: for Live2D items
        if (item != null && item.ItemInfo != null && item.ItemInfo.AssetType == ItemAssetType.Live2D && action == ItemController.ItemAction.Added && !item.IsAnyVNet())
        {
            // Shows an explanatory info window with a help link each time a Live2D item is added,
            // unless the item is a VNet item.
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("live2d_item_interact_info"), "https://github.com/CalleLin/VTubeStudio/wiki/Live2D-Items", true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }

        // VNet items and null items get no further handling.
        if (item == null || item.IsAnyVNet())
        {
            return;
        }

        // the current config window was closed because the item was removed..
        if (WindowActive && configuringLive2DItem != null && item == configuringLive2DItem && action == ItemController.ItemAction.Removed)
        {
            // The configured item was removed while its window was open. The request is disposed
            // and the state cleared before the window is cancelled, so the window is closed and
            // the flag is already reset.
            if (artmeshInclusionRequest != null)
            {
                artmeshInclusionRequest.Dispose();
            }

            WindowActive = false;
            configuringLive2DItem = null;

            multiSelectionWindow.CancelClicked();
        }
    }
    #endregion

    #region Window Events
    /// <summary>
    /// Yeah whatever - Save everything!
    /// </summary>
    /// <param name="id"></param>
    /// <param name="interaction"></param>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        MultiSelectionItemData eventData;
        // Ignores events when no request exists or when the id does not belong to the current
        // request.
        if (artmeshInclusionRequest == null || !artmeshInclusionRequest.TryGetData(id, out eventData))
        {
            return;
        }

        switch (interaction.InteractionType)
        {
            // Saving persists ModelJSON, which already holds every live edit. After that the
            // request is released and the per-item pin config is opened.
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:                 // overrides save
                {
                    // save items
                    ModelLoader.SaveItemModel(configuringVTSModel.ModelJSON);

                    artmeshInclusionRequest.Dispose();
                    WindowActive = false;

                    // per item config
                    openGeneralPerItemConfig();
                    break;
                }
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                {
                    // set everything to original state
                    configuringVTSModel.ModelJSON.ItemSettings.OnlyMoveWhenPinned = initialItemSettings.OnlyMoveWhenPinned;
                    configuringVTSModel.ModelJSON.ItemSettings.AllowNormalHotkeyTriggers = initialItemSettings.AllowNormalHotkeyTriggers;
                    configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleX = initialItemSettings.Multiplier_HeadAngleX;
                    configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleY = initialItemSettings.Multiplier_HeadAngleY;
                    configuringVTSModel.ModelJSON.ItemSettings.Multiplier_HeadAngleZ = initialItemSettings.Multiplier_HeadAngleZ;
                    configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleX = initialItemSettings.Smoothing_HeadAngleX;
                    configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleY = initialItemSettings.Smoothing_HeadAngleY;
                    configuringVTSModel.ModelJSON.ItemSettings.Smoothing_HeadAngleZ = initialItemSettings.Smoothing_HeadAngleZ;
                    configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleX = initialItemSettings.Shift_HeadAngleX;
                    configuringVTSModel.ModelJSON.ItemSettings.Shift_HeadAngleY = initialItemSettings.Shift_HeadAngleY;
                    configuringVTSModel.ModelJSON.PhysicsSettings.DraggingPhysicsStrength = initialDraggingPhysics;
                    configuringVTSModel.DraggingPhysicsStrength = initialDraggingPhysics;

                    UpdateSmoothingFiltersForLive2DModelBasedOnItemSmoothingValues(configuringVTSModel);

                    artmeshInclusionRequest.Dispose();
                    WindowActive = false;

                    // per item config
                    openGeneralPerItemConfig();
                    break;
                }
            case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
                {
                    // auto apply params on change for smoothing
                    valueChanged((Live2DItemParamCustomization)eventData.GenericData, eventData.CurrentValue);
                    break;
                }
            case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:                  // overrides save
                {
                    // The generic data was set to a Live2DItemParamCustomization value in the
                    // builder, so it is cast back here. Toggles with any other tag are ignored.
                    Live2DItemParamCustomization configType = (Live2DItemParamCustomization)eventData.GenericData;

                    if (configType == Live2DItemParamCustomization.Tracking_ReturnToDefaultWhenNotPinned)
                    {
                        configuringVTSModel.ModelJSON.ItemSettings.OnlyMoveWhenPinned = eventData.CurrentlyOn;
                    }
                    else if (configType == Live2DItemParamCustomization.Hotkeys_AllowNormalTriggers)
                    {
                        configuringVTSModel.ModelJSON.ItemSettings.AllowNormalHotkeyTriggers = eventData.CurrentlyOn;
                    }
                    break;
                }
            // These interactions have no effect on the settings.
            case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
            case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
            case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
            default:
                break;
        }
    }

    /// <summary>
    /// Opens after some time.
    /// </summary>
    private void openGeneralPerItemConfig()
    {
        // Runs as a coroutine on this MonoBehaviour, so the delay does not block the event handler
        // that called it.
        StartCoroutine(settingsOpenCoroutine());
    }

    /// <summary>
    /// Opening this has to have some wait on it, since the model is still loading & setting settings can break that.
    /// </summary>
    private System.Collections.IEnumerator settingsOpenCoroutine()
    {
        // Waits for the end of the frame plus 0.05 seconds, then checks once per frame for up to
        // 500 frames. If CanOpenNow never becomes true, the config is still shown after the loop
        // ends.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.05f);

        for (int i=0; i<500; i++)
        {
            yield return new WaitForEndOfFrame();

            // item is loaded now and item refs are set
            if (ItemPinSettings.Instance().CanOpenNow())
            {
                break;
            }
        }

        // per item
        ItemPinSettings.Instance().ShowConfigForItem(configuringLive2DItem);
        // The item is handed over to ItemPinSettings and no longer held here.
        configuringLive2DItem = null;
    }
    #endregion

    #region ItemSelectionWindow events
    /// <summary>
    /// Atm does nothing.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
    }
    #endregion
}
