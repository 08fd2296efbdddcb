/*
 * Builds and runs the per-item settings window as a singleton component. ShowConfigForItem checks
 * that a SceneItem can be configured, then fills a MultiSelectionWindowRequest with entries for
 * between-layer pinning, pinning controls, expression and item controls, and visualization, and
 * shows it. Layer buttons open the shared art mesh list over the main model or the item's own
 * model. The picked cell comes back through selectedLayer, which writes the art mesh ID into the
 * item's metadata, updates the entry's text, tints the meshes and schedules removeTints. The open
 * item, the cached entries and the identifier components added to drawables are shared state, and
 * callback_windowClosed clears them; settingsActive gates Update and reopening. Static and public
 * helpers map the special layer strings, decide whether an item may pin to a drawable, and pick
 * one item from a burst of long clicks.
 */
using Colors;
using InfoWindowNamespace;
using Lean.Gui;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*
 * Layer selection window for items.
 */
public class ItemPinSettings 
  : SingletonMonoBehaviour<ItemPinSettings>
{

  #region Public constants and references

  /// <summary>The LOG tag for this component</summary>
  public const string LOG_TAG = "[ItemSettings]";

  /// <summary>Special layer for items that will be drawn on top of everything, including the main model.</summary>
  public const string SPECIAL_LAYER_TOP = "<<<LAYER_SPECIAL_TOP>>>";

  /// <summary>Special layer for items that will be drawn beneath everything, including the main model.</summary>
  public const string SPECIAL_LAYER_BOTTOM = "<<<LAYER_SPECIAL_BOTTOM>>>";

  #endregion

  #region Private consts

  /// <summary>Prefix to add during warnings</summary>
  private const string WARNING_PREFIX = "<color=#ffcccc><b><size=60>⚠ </size></b></color>";

  /// <summary> identifier for the expression selection list widget for long lists</summary>
  private const string WIDGET_ID_LONG_LIST_EXPR_SEL = "AlwaysOnExpressionListWidget";

  /// <summary> Help URL to open when question mark helps are clicked</summary>
  public const string HELP_URL = "https://github.com/CalleLin/VTubeStudio/wiki/Between-Layer-Item-Pinning";

  #endregion Private consts

  #region Fakers
  /// <summary>
  /// Fake cells passed to selectedLayer when Reset is pressed on the front or back entry. They
  /// carry no drawable, only the special layer type assigned in Start, so selectedLayer stores
  /// SPECIAL_LAYER_TOP for a front reset and SPECIAL_LAYER_BOTTOM for a back reset.
  /// </summary>
  private static ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh CELL_RESET_FRONT = new ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh();
  private static ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh CELL_RESET_BACK = new ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh();
  #endregion

  #region Help strings
  /// <summary>
  /// Filled in Start from localized strings. They are static, so their values are only valid once
  /// Start has run; before that they hold null.
  /// </summary>
  private static string HELP_FRONT_STRING;
  private static string HELP_BACK_STRING;
  private static string HELP_SPLIT_STRING;

  /// <summary>Help text shown about opening item settings with a long click</summary>
  private static string itemSettingsOpenHelp = string.Empty;
  #endregion

  #region Request IDs
  /// <summary>
  /// Passed to the art mesh list as the request ID and handed back to selectedLayer. selectedLayer
  /// compares them with StringHelper.EQ to choose which entry's text and which metadata field to
  /// update.
  /// </summary>
  private const string REQUEST_ID_FRONT = "front";
  private const string REQUEST_ID_BACK = "back";
  private const string REQUEST_ID_SPLIT = "split";
  private const string REQUEST_ID_ONLY_PIN_TO_SPECIFIC_LAYER = "specific_pin";
  #endregion

  #region Cache

  /// <summary>Item Settings request</summary>
  private MultiSelectionWindowRequest itemSettings;

  /// <summary> this is the item that is currently being configured</summary>
  private SceneItem                           currentlyConfiguringItem    = null;

  /// <summary>List of artmeshes</summary>
  private List<ArtMeshIdentification_SingleColor> artMeshIdentifiers          = new List<ArtMeshIdentification_SingleColor>();

  /// <summary>List of sceneitems that got a "long item click" in order of reporting</summary>
  private List<SceneItem> longClickedItemsList = new List<SceneItem>();

  /// <summary>The widget controller</summary>
  private WidgetController        widgetController            = null;

  /// <summary> the main vtubestudio model thats loaded</summary>
  private VTubeStudioModel                    currentMainModel            = null;

  /// <summary> the artmesh data adder</summary>
  private ArtMeshDataAdder                    dataAdder                   = null;

  /// <summary>If events should be ignored</summary>
  private bool                          ignoreUIEvents               = false;

  /// <summary> the reusable artmesh list</summary>
  private ArtMeshLongListWidget               artMeshList                 = null;

  /// <summary>Multiselection window</summary>
  private MultiSelectionWindow multiSelectionWindow = null;
  #endregion

  #region OnOffs

  /// <summary> Single config item for item flipping </summary>
  private MultiSelectionItemData configItem_flipped  = null;

  /// <summary> Single config item for item lock </summary>
  private MultiSelectionItemData configItem_locked  = null;

  /// <summary>Is the windwo currently active?</summary>
  private static bool settingsActive = false;

  /// <summary> should the app show notifications when pinning is successful?</summary>
  private bool showPinNotifications = false;
  
  /// <summary> should artmeshes be visualized in the app?</summary>
  private bool visualizeWithColors = false;

  /// <summary> The main script for the long list widget</summary>
  private LongListWidget longListWidgetMainScript = null;

  /// <summary>Info window</summary>
  private static InfoWindow infoWindow = null;

  /// <summary>The manager of general item settings</summary>
  private GeneralItemSettings generalItemSettings = null;
  #endregion OnOffs

  #region UI cache
  /// <summary> Single config item for INSERT FRONT</summary>
  private MultiSelectionItemData configItem_front  = null;

  /// <summary> Single config item for INSERT BACK</summary>
  private MultiSelectionItemData configItem_back  = null;

  /// <summary> Single config item for SPLIT</summary>
  private MultiSelectionItemData configItem_split  = null;

  /// <summary> Single config item for pinning to a specific layer</summary>
  private MultiSelectionItemData configItem_specificLayerPin  = null;

  /// <summary> Single config item for only pinning to layers below</summary>
  private MultiSelectionItemData configItem_onlyPinToBelowLayer  = null;
  
  /// <summary> Single config item for visualize</summary>
  private MultiSelectionItemData configItem_visualize  = null;

  /// <summary> Single config item for volume</summary>
  private MultiSelectionItemData configItem_modelVolume  = null;
  #endregion 

  #region Unity methods

  /// <summary>
  /// Registers the singleton in Awake, so other components can reach this instance through
  /// Instance() from their own Start.
  /// </summary>
  void Awake()
  {
    InitializeSingleton(this);
  }

  // Use this for initialization
  void Start()
  {
    // Resolves the collaborating singletons and scene objects once. All handlers below use these
    // cached references without re-checking them.
    artMeshList                 = SingletonMonoBehaviour<ArtMeshLongListWidget>.Instance();
    multiSelectionWindow        = MultiSelectionWindow.GetInstance();
    dataAdder                   = UnityEngine.Object.FindFirstObjectByType<ArtMeshDataAdder>();
    widgetController            = SingletonMonoBehaviour<WidgetController>.Instance();
    generalItemSettings         = SingletonMonoBehaviour<GeneralItemSettings>.Instance();
    infoWindow                  = InfoWindow.Instance();

    // Without these assignments, a Reset on the front or back button would not map to the top or
    // bottom special layer in selectedLayer.
    CELL_RESET_FRONT.SpecialLayerType = SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel;
    CELL_RESET_BACK.SpecialLayerType = SpecialWithinModelLayerType.AlwaysFullyBehindMainModel;

    // The front help joins three localized passages separated by blank lines, and the back help
    // joins two. The split help falls back to an empty string when the lookup gives null.
    HELP_FRONT_STRING = L.GetString("wip_insert_general_front") + " " + L.GetString("wip_insert_artmesh_id_info") + "\n\n"
                       + L.GetString("wip_insert_special_front") + "\n\n"
                       + L.GetString("wip_insert_special_back_1");
    HELP_BACK_STRING = L.GetString("wip_insert_below") + " " + L.GetString("wip_insert_artmesh_id_info") + "\n\n"
                       + L.GetString("wip_insert_special_back_2");
    HELP_SPLIT_STRING = L.GetString("wip_insert_below") ?? "";

    itemSettingsOpenHelp = L.GetString("long_click_item_settings_help");

    // The notification preference is read here and read again every time the window opens, so a
    // change saved elsewhere is picked up on the next open.
    showPinNotifications        = ConfigManager.GetBool(ConfigManager.C_SHOW_PINNING_NOTIFICATIONS, false);
  }

  /// <summary>
  /// Runs only while the window is open. It closes the window when the configured item is gone or
  /// being removed, or when the main model has been unloaded. It then keeps the flip and lock
  /// toggles in step with the item.
  /// </summary>
  void Update()
  {
    if (!settingsActive) return;

    // Covers an item that was deleted, for example through the delete button (RemovalTriggered),
    // and a main model that was unloaded while the window was open.
    if (currentlyConfiguringItem == null || currentlyConfiguringItem.RemovalTriggered() 
      || VTubeStudioModelLoader.GetMainModel() == null)
    {
      multiSelectionWindow.CancelClicked();
    }

    checkForExternallyChangedSettingsAndSetUI();
  }

  /// <summary>
  /// Checks the currently configured item for settings that may have changed outside of this object's interactions.
  /// If a changed setting is detected, the UI is changed accordingly to avoid outdated UI state inconsistencies.
  /// </summary>
  private void checkForExternallyChangedSettingsAndSetUI()
  {
    // Check flip
    if (configItem_flipped != null)
    {
      // Flipping can happen outside this window. When the item's state and the toggle disagree,
      // the toggle is switched to match. ignoreUIEvents stays true during Toggle, so
      // toggled_flipped does not call FlipNow again, which would flip the item back. The finally
      // block resets the flag even if Toggle throws.
      if ( currentlyConfiguringItem.ItemInfo.IsFlipped
        != configItem_flipped.UIEntryItem.OnOffToggle.On)
      {
        try
        {
          ignoreUIEvents = true;
          configItem_flipped.UIEntryItem.OnOffToggle.Toggle();
        }
        finally
        {
          ignoreUIEvents = false;
        }
      }
    }

    // Check lock
    if (configItem_locked != null)
    {
      // Same sync for the lock state. ignoreUIEvents keeps toggled_locked from calling ToggleLock
      // and undoing the external change.
      if (currentlyConfiguringItem.ItemInfo.IsLocked
        != configItem_locked.UIEntryItem.OnOffToggle.On)
      {
        try
        {
          ignoreUIEvents = true;
          configItem_locked.UIEntryItem.OnOffToggle.Toggle();
        }
        finally
        {
          ignoreUIEvents = false;
        }
      }
    }

  } // checkForExternallyChangedSettingsAndSetUI

  #endregion // Unity methods

  #region Public access

  /// <summary>
  /// Returns if the window can be opened now (not loading, not doing anything)
  /// </summary>
  public bool CanOpenNow()
  {
    // True only when no item is being configured and the selection window reports ready.
    // callback_windowClosed clears currentlyConfiguringItem, which turns this back to true.
    return currentlyConfiguringItem == null && multiSelectionWindow.IsReady();
  }

  /// <summary>
  /// Collects required information from the currently configurating item, creates the
  /// item settings, clones the artmesh list and shows the selection window.
  /// </summary>
  public async void ShowConfigForItem(SceneItem itemToConfigure)
  {
    // Item null, or doesn't have item info
    if (itemToConfigure == null || itemToConfigure.ItemInfo == null)
    {
      // The guards run in order: null item or metadata, same item already open, no main model
      // (also shown to the user), item pending deletion after a cross-pin, and VNet item. Each
      // guard logs and returns before any field is changed.
      Debug.Log(LOG_TAG + " Skipped opening settings for NULL item.");
      return;
    }
    // Is currently configuring this item
    if (currentlyConfiguringItem != null && currentlyConfiguringItem == itemToConfigure)
    {
      // Reopening the item that is already open is ignored. A different item is allowed; its open
      // window is cancelled further down before the new one is built.
      Debug.Log(LOG_TAG + " Skipped opening settings for Item: " + itemToConfigure.ItemInfo.ItemFileName
        + " (\"" + itemToConfigure.ItemInfo.ItemName + "\")." +
        " Item is already being configured.");
      return;
    }
    // No main model loaded
    if (VTubeStudioModelLoader.GetMainModel() == null)
    {
      Debug.Log(LOG_TAG + " Skipped opening settings for item: " + itemToConfigure.ItemInfo.ItemFileName + " (\"" 
        + itemToConfigure.ItemInfo.ItemName + "\"). No model loaded.");
      // This is the only guard that shows a message to the user; the others only write to the log.
      InfoWindow.Instance().ShowInfo(L.GetString("no_main_model_loaded_item"), null, false, true, -1, "m_inf_b_1");
      return;
    }
    // Item is waiting to be deleted after cross-pin
    if (itemToConfigure.ItemInfo.WaitingForDeletionAfterCrossPin)
    {
      Debug.Log(LOG_TAG + " Skipped opening settings for item: " + itemToConfigure.ItemInfo.ItemFileName + " (\""
        + itemToConfigure.ItemInfo.ItemName + "\"). Item was cross-pinned and is pending deletion.");
      return;
    }
    // Is a VNet spawned item or an item that doesn't work with VNet (such as props and text or blank items)
    if (itemToConfigure.IsAnyVNet())
    {
      string vNetItemName = itemToConfigure.ItemInfo.ItemName == null ? "V_NULL" : itemToConfigure.ItemInfo.ItemName;
      // A missing name becomes a placeholder, and the name is shortened through CensorAfterXChars
      // before it reaches the log.
      vNetItemName = vNetItemName.CensorAfterXChars("*", 6, 64, "...");
      Debug.Log(LOG_TAG + " Skipped opening item settings for \"" + vNetItemName + "\". Cannot edit settings of VNet models/items.");
      return;
    }

    // Close existing item settings
    if (settingsActive)
    {
      // Replaces an open window: it cancels the window, waits 0.302 s and one more frame for it to
      // finish closing, and gives up if it is still not ready. Because the method is async void,
      // the caller regains control at the first await and cannot observe the result.
      multiSelectionWindow.CancelClicked();
      await AsyncHelper.WaitSecondsAsync(0.302f);
      await SingletonMonoBehaviour<AsyncHelper>.Instance().WaitOneFrameAsync();

      if (!multiSelectionWindow.IsReady())
      {
        Debug.Log(LOG_TAG + " Failed to open settings for Item: " + itemToConfigure.ItemInfo.ItemFileName
          + " (\"" + itemToConfigure.ItemInfo.ItemName + "\"). Config window still open."
        );
        return;
      }
    }
    // Check if window is open on main screen
    else
    {
      // When no item window is open, opening is refused if the selection list, any LeanWindow or
      // the config window is visible, so this window never stacks on top of another one.
      bool selectListOpen = !multiSelectionWindow.IsReady();
      bool otherWindowOpen = !LeanWindow.NoWindowActive(LeanWindowType.Any);
      bool configWindowOpen = ConfigWindowController.IsConfigWindowVisible();

      if (selectListOpen || otherWindowOpen || configWindowOpen)
      {
        Debug.Log(LOG_TAG + " Failed to open settings for Item: " + itemToConfigure.ItemInfo.ItemFileName
          + " (\"" + itemToConfigure.ItemInfo.ItemName + "\"). Window or settings screen is currently open.");
        return;
      }
    }


    // Set the currently configuring item
    currentlyConfiguringItem = itemToConfigure;

    // Cache main model
    currentMainModel = VTubeStudioModelLoader.GetMainModel();

    // A null model or a null indexed list counts as zero art meshes.
    int artMeshOrderdCount = currentMainModel == null || currentMainModel.IndexedArtMeshes == null ? 0
      : currentMainModel.IndexedArtMeshes.Count;

    // dont do art mesh crazyness if model isnt loaded
    if (currentMainModel == null || artMeshOrderdCount < 1 || currentlyConfiguringItem == null)
    {
      // currentlyConfiguringItem was assigned just above, so it must be reset here. Otherwise
      // CanOpenNow would report false and later opens of this item would be skipped as "already
      // being configured".
      currentlyConfiguringItem = null;
      currentMainModel = null;
      itemSettings = null;
      settingsActive = false;
      return;
    }


    // Collect info
    ItemMetadata meta = currentlyConfiguringItem.ItemInfo;
    string itemName  = meta.ItemName == null ? string.Empty : meta.ItemName;
    Debug.Log(LOG_TAG + " Opening settings for Item: " + meta.ItemFileName
      + " (\"" + itemName + "\")");
    // True only when the metadata marks the item as a model and a loaded model object exists. The
    // drawable count falls back to 0 if any link in the chain to Drawables is null.
    bool itemIsModelWithModelInGame = meta.IsModel && currentlyConfiguringItem.GetVTubeStudioModel() != null;
    VTubeStudioModel  itemModel          = itemIsModelWithModelInGame ? currentlyConfiguringItem.GetVTubeStudioModel() : null;
    int itemModelCubismDrawableCount  = !itemIsModelWithModelInGame || itemModel == null || itemModel.Live2DModel == null
      || itemModel.Live2DModel.Drawables == null || itemModel.Live2DModel.Drawables.Length < 1
        ? 0 : itemModel.Live2DModel.Drawables.Length;

    // The back and split entries need at least two drawables, because there must be a layer on
    // each side of a split. For example, a model item with one drawable gets only the front entry
    // and the general front title.
    bool itemIsModelWithModelIngameIsActuallyModelWithMeshes = 
      itemIsModelWithModelInGame && itemModelCubismDrawableCount >= 2;

    // Create new settings
    itemSettings = new MultiSelectionWindowRequest();

    // Explanation string
    float explanationColorAlpha = 0.57F;
    // Live2D items show their drawable count and order, and other items show only their order.
    // Both texts are faded to alpha 0.57 under the title.
    string orderString = itemIsModelWithModelInGame
      ? StringHelper.GetWithAlphaModified(string.Format(L.GetString("general_live2d_layer_count"), itemModelCubismDrawableCount, meta.Order), explanationColorAlpha)
      : StringHelper.GetWithAlphaModified(string.Format(L.GetString("general_p_order"), meta.Order), explanationColorAlpha);

    // Birb?
    float birbChance = 0.002f; // 1/500
    
    // Window options
    itemSettings.AllowedItems           = -1;
    itemSettings.ShowBird               = RandomHelper.RollRandom(birbChance); // YOU ARE LEGENDARY!
    // The window has no filter field, no help button and no cancel button. DoNotReSort keeps
    // entries in the order they are added below, so the section dividers stay above their entries.
    // Every close goes through callback_windowClosed.
    itemSettings.ShowHelp               = false;
    itemSettings.HideFilterField        = true;
    itemSettings.ShowFreezeModelButton  = false;
    itemSettings.HideCancelButton       = true;
    itemSettings.ReSortMode             = MultiSelectionRequestSortMode.DoNotReSort;
    itemSettings.WindowClosedCallback   = callback_windowClosed;
    // Title
    itemSettings.ExplanationString = L.GetString("wip_settings_general_m") + " \"" 
                                   + /*emphasize this*/StringHelper.EmphasisNonBold(itemName) + "\""
                                   + "\n"
                                   + orderString;

    // Refreshes the cached draw orders before any order is read, so the layer texts reflect the
    // current draw order rather than one cached earlier.
    updateOrderCacheForMainAndItemModel();
    var builder = itemSettings.AddNewItemWithIDFromBuilder()
                              .SectionDivider_______________________________________________________________________________________("Between-Layer Pinning")
                              .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                              .SetFirstLine(L.GetString("wip_feature_name_a"));
    // Before or after?
    string artMeshID_front = StringHelper.EmptyIfNullOrEmptyOrWhitespace(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshID);
    // Turns the stored ID into an order for the texts. An empty ID gives the "none" text and "-"
    // on the button. A non-empty ID whose order is -1 or lower gives the not-found text, and its
    // button text gets WARNING_PREFIX.
    int artMeshOrder_front = currentMainModel.ArtMeshOrders.GetArtMeshOrder(artMeshID_front, true);
    string artMeshIDAndLayer_front = layerNumberAndNameForItemText(artMeshOrder_front, artMeshID_front, false);
    string chooseText_front = artMeshButtonText(artMeshOrder_front, artMeshID_front);

    // pin text depends on if its a model with a model in-game
    string pinTitleText_front = (itemIsModelWithModelIngameIsActuallyModelWithMeshes)
      ? L.GetString("wip_insert_into_model_general_b")
      : L.GetString("wip_insert_into_model_general_a");

    // Toggling this entry calls toggled_front, and its button calls clicked_front. The reference
    // is kept so selectedLayer can rewrite the button and second line after a pick. The initial
    // state comes from WithinModelPin_On.
    configItem_front  = itemSettings.AddNewItemWithIDFromBuilder()
                                    .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                                    .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                                    .SetFirstLine(pinTitleText_front)
                                    .SetSecondLine(artMeshIDAndLayer_front)
                                    .SetHelpLine(HELP_FRONT_STRING)
                                    .SetHelpURLMoreInfo(HELP_URL)
                                    .SetOnOffCallback(toggled_front)
                                    .SetGenericButtonText(chooseText_front)
                                    .SetGenericButtonCallback(clicked_front)
                                    .SetGenericButtonTooltip(tooltipCallback_mainModel)
                                    .SetInitiallyOn(currentlyConfiguringItem.ItemInfo.WithinModelPin_On);
    
    // The back and split entries exist only here. configItem_back and configItem_split stay null
    // for other items, and the back and split request IDs are only sent by their buttons.
    if (itemIsModelWithModelIngameIsActuallyModelWithMeshes)
    {
      string artMeshID_back = StringHelper.EmptyIfNullOrEmptyOrWhitespace(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers);
      int artMeshOrder_back = currentMainModel.ArtMeshOrders.GetArtMeshOrder(artMeshID_back, true);
      string artMeshIDAndLayer_back = layerNumberAndNameForItemText(artMeshOrder_back, artMeshID_back, false);
      string chooseText_back = artMeshButtonText(artMeshOrder_back, artMeshID_back);
      configItem_back  = itemSettings.AddNewItemWithIDFromBuilder()
                                      .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                                      .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                                      .SetFirstLine(L.GetString("wip_insert_into_model_back"))
                                      .SetSecondLine(artMeshIDAndLayer_back)
                                      .SetHelpLine(HELP_BACK_STRING)
                                      .SetHelpURLMoreInfo(HELP_URL)
                                      .SetOnOffCallback(toggled_back)
                                      .SetGenericButtonText(chooseText_back)
                                      .SetGenericButtonCallback(clicked_back)
                                      .SetGenericButtonTooltip(tooltipCallback_mainModel)
                                      .SetInitiallyOn(currentlyConfiguringItem.ItemInfo.WithinModelPin_BackOn);

      // Split live2d item at X
      string artMeshID_split = StringHelper.EmptyIfNullOrEmptyOrWhitespace(currentlyConfiguringItem.ItemInfo.WithinModelPin_SplitLive2DItemAt);
      // The split layer is looked up in the item's own model, not the main model, which is why
      // this entry uses the item-model tooltip.
      int artMeshOrder_split = itemModel.ArtMeshOrders.GetArtMeshOrder(artMeshID_split, true);
      string artMeshIDAndLayer_split = layerNumberAndNameForItemText(artMeshOrder_split, artMeshID_split, false);
      string chooseText_split = artMeshButtonText(artMeshOrder_split, artMeshID_split);
      
      configItem_split = itemSettings.AddNewItemWithIDFromBuilder()
                                      .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                                      .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                                      .SetFirstLine(L.GetString("wip_split_item_at_layer"))
                                      .SetSecondLine(artMeshIDAndLayer_split)
                                      .SetHelpLine(HELP_SPLIT_STRING)
                                      .SetGenericButtonText(chooseText_split)
                                      .SetGenericButtonCallback(clicked_splitItem)
                                      .SetGenericButtonTooltip(tooltipCallback_itemModel);
                
    }

    // pinning controls go here
    itemSettings.AddNewItemWithIDFromBuilder()
                .SectionDivider_______________________________________________________________________________________("Pinning Controls")
                .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                .SetFirstLine(L.GetString("wip_pinning_controls_name"));
    // The "only below" toggle and the specific-layer toggle exclude each other. The toggle
    // callbacks enforce this by turning the other one off.
    configItem_onlyPinToBelowLayer  = itemSettings.AddNewItemWithIDFromBuilder()
                                                  .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                                                  .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                                  .SetFirstLine(L.GetString("wip_only_pin_to_below"))
                                                  .SetOnOffCallback(toggled_doNotPinAboveLayers)
                                                  .SetInitiallyOn(currentlyConfiguringItem.ItemInfo.WithinModelPin_DoNotPinToLayersAboveItem);

    // For example, if "ArtMesh12" is stored and has order 5, the button reads "ArtMesh12". If it
    // is no longer in the model, its order is -1, the button gets the warning prefix, and
    // tooltipCallback_mainModel then shows its hint.
    string specificLayer = StringHelper.EmptyIfNullOrEmptyOrWhitespace(currentlyConfiguringItem.ItemInfo.WithinModelPin_SpecificPinLayer);
    int specificLayerOrder = currentMainModel.ArtMeshOrders.GetArtMeshOrder(specificLayer, true);
    string artMeshIDAndLayer_specificLayer = layerNumberAndNameForItemText(specificLayerOrder, specificLayer, false);
    string chooseText_specificLayer = artMeshButtonText(specificLayerOrder, specificLayer);
    configItem_specificLayerPin     = itemSettings.AddNewItemWithIDFromBuilder()
                                                  .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                                                  .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                                  .SetFirstLine(L.GetString("wip_pinning_specific_layer_m"))
                                                  .SetSecondLine(artMeshIDAndLayer_specificLayer)
                                                  .SetHelpLine(L.GetString("wip_insert_artmesh_id_info"))
                                                  .SetGenericButtonText(chooseText_specificLayer)
                                                  .SetOnOffCallback(toggled_onlyPinToSpecificLayer)
                                                  .SetInitiallyOn(currentlyConfiguringItem.ItemInfo.WithinModelPin_SpecificPinLayer_On)
                                                  .SetGenericButtonCallback(clicked_onlyPinToSpecificLayer)
                                                  .SetGenericButtonTooltip(tooltipCallback_mainModel);

    // Expression controls only apply if there's a model in the item
    if (itemIsModelWithModelInGame)
    {
      // The expression section and the remember toggle are added only when the item carries a
      // loaded model, since both read and write that model's JSON.
      itemSettings.AddNewItemWithIDFromBuilder()
                  .SectionDivider_______________________________________________________________________________________("Expression Controls")
                  .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                  .SetFirstLine(L.GetString("wip_item_expr_controls"));

      itemSettings.AddNewItemWithIDFromBuilder()
                  .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                  .SetInfoType(MultiSelectionRequestUIInfoType.None)
                  .SetFirstLine(L.GetString("wip_item_expr_config"))
                  .SetGenericButtonText(L.GetString("configure_general_m"))
                  .SetHideResetButtonForGenericButton(true)
                  .SetGenericButtonCallback(clicked_configureLive2DItemExpressions);

      // Missing GeneralSettings in the item's model JSON is treated as "do not remember".
      bool rememberExpressionState = itemModel.ModelJSON.GeneralSettings != null && itemModel.ModelJSON.GeneralSettings.EnableExpressionSaving;
      itemSettings.AddNewItemWithIDFromBuilder()
                  .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                  .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                  .SetFirstLine(L.GetString("wip_item_expr_remember"))
                  .SetSecondLine(L.GetString("remember_expression_active_m"))
                  .SetHelpLine(L.GetString("remember_expression_active_e"))
                  .SetOnOffCallback(toggled_rememberExpression)
                  .SetInitiallyOn(rememberExpressionState);
    }

    // Item settings
    itemSettings.AddNewItemWithIDFromBuilder()
                .SectionDivider_______________________________________________________________________________________("Item Controls")
                .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                .SetFirstLine(L.GetString("wip_item_controls_general"));

    // Kept in fields so that Update can resync these toggles when the item is flipped or locked
    // elsewhere.
    bool isFlipped = currentlyConfiguringItem.ItemInfo.IsFlipped;
    configItem_flipped = itemSettings.AddNewItemWithIDFromBuilder()
                                      .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                                      .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                      .SetFirstLine(L.GetString("webitem_m_flipped"))
                                      .SetOnOffCallback(toggled_flipped)
                                      .SetInitiallyOn(isFlipped);

    bool isLocked = currentlyConfiguringItem.ItemInfo.IsLocked;
    configItem_locked = itemSettings.AddNewItemWithIDFromBuilder()
                                      .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                                      .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                      .SetFirstLine(L.GetString("webitem_m_locked"))
                                      .SetOnOffCallback(toggled_locked)
                                      .SetInitiallyOn(isLocked);


    // General item settings
    itemSettings.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetHideResetButtonForGenericButton(true)
                .SetFirstLine(L.GetString("global_item_settings_m"))
                .SetHelpLine(string.Empty)
                .SetGenericButtonCallback(clicked_generalItemConfig)
                .SetGenericButtonText(L.GetString("general_open_settings"));


    // These buttons apply to Live2D items only. Each handler closes this window before opening its
    // own tool.
    if (itemIsModelWithModelInGame)
    {
      // Item finetune
      itemSettings.AddNewItemWithIDFromBuilder()
                  .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                  .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                  .SetHideResetButtonForGenericButton(true)
                  .SetFirstLine(L.GetString("wip_item_controls_configure"))
                  .SetHelpLine(L.GetString("live2d_item_config_explanation"))
                  .SetGenericButtonCallback(clicked_finetuneNow)
                  .SetGenericButtonText(L.GetString("general_open_settings"));

      // Item layer groups
      itemSettings.AddNewItemWithIDFromBuilder()
                  .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                  .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                  .SetHideResetButtonForGenericButton(true)
                  .SetFirstLine(L.GetString("artm_grp_set_up_groups"))
                  .SetHelpLine(L.GetString("artm_grp_main_help_info"))
                  .SetGenericButtonCallback(clicked_layerGroups)
                  .SetGenericButtonText(L.GetString("artm_grp_group_button"));

      // Tint now item
      itemSettings.AddNewItemWithIDFromBuilder()
                  .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                  .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                  .SetHideResetButtonForGenericButton(true)
                  .SetFirstLine(L.GetString("wip_item_controls_tint"))
                  .SetHelpLine(L.GetString("artm_fa_pin_screen_multiply_help"))
                  .SetGenericButtonCallback(clicked_colorizeNow)
                  .SetGenericButtonText(L.GetString("wip_item_controls_set"));

      // Parameter sound triggers and Volume only show when there's sound enabled on this platform
      if (PlatformHelper.SupportsSound)
      {
        // Sound triggers
        itemSettings.AddNewItemWithIDFromBuilder()
                    .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                    .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                    .SetHideResetButtonForGenericButton(true)
                    .SetFirstLine(L.GetString("sfx_p_sound_triggers"))
                    .SetSecondLine(L.GetString("sfx_conf_param_sound_trigger"))
                    .SetHelpLine(L.GetString("sfx_p_trigger_expl"))
                    .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
                    .SetGenericButtonCallback(clicked_paramSoundTriggers)
                    .SetGenericButtonText(L.GetString("configure_general_m"));

        // Volume
        int itemModelVolume = itemModel.ModelVolume;
        // The slider runs from 0 to 100 in whole numbers, with a reset value of 90. The reference
        // lets ModelVolumeHotkeyTriggered move the slider when a hotkey changes the volume.
        configItem_modelVolume = itemSettings.AddNewItemWithIDFromBuilder()
                                              .SetRequestType(MultiSelectionRequestUIEntryType.Value)
                                              .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                              .SetFirstLine(L.GetString("sfx_volume_model"))
                                              .SetMinValue(0)
                                              .SetMaxValue(100)
                                              .SetInitialValue(itemModelVolume)
                                              .SetCurrentValue(itemModelVolume)
                                              .SetDefaultValue(90)
                                              .SetOnlyIntegers(true)
                                              .SetValueChangedCallback(valueChanged_itemVolume);
      }
    }

    // Deletion
    itemSettings.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetHideResetButtonForGenericButton(true)
                .SetFirstLine(L.GetString("item_g_button_delete_this"))
                .SetGenericButtonCallback(clicked_deleteThis)
                .SetGenericButtonText(L.GetString("delete_b_1"));


    // Visualization
    itemSettings.AddNewItemWithIDFromBuilder()
                .SectionDivider_______________________________________________________________________________________("Visualization")
                .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                .SetFirstLine(L.GetString("wip_item_general_vis_1"));
    
    // The visualization preference defaults to on, and it is read at every open so the toggle
    // matches the stored setting.
    visualizeWithColors  = ConfigManager.GetBool(ConfigManager.C_VISUALIZE_WITHIN_MODEL_PINNING, true);
    configItem_visualize = itemSettings.AddNewItemWithIDFromBuilder()
                                        .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                                        .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                        .SetFirstLine(L.GetString("wip_colorize_debug_1"))
                                        .SetSecondLine(L.GetString("wip_colorize_debug_2"))
                                        .SetOnOffCallback(toggled_visualize)
                                        .SetInitiallyOn(visualizeWithColors);

    // pinning notification
    showPinNotifications  = ConfigManager.GetBool(ConfigManager.C_SHOW_PINNING_NOTIFICATIONS, false);
    itemSettings.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetFirstLine(L.GetString("pinning_show_notifications"))
                .SetOnOffCallback(toggled_showPinNotifications)
                .SetInitiallyOn(showPinNotifications);

    // Clearing first drops references left from an earlier session. An identifier component is
    // then added to every main-model drawable, and to every item-model drawable when the item has
    // at least two. selectedLayer tints them through these components, and callback_windowClosed
    // destroys them.
    artMeshIdentifiers.Clear();
   
    // Add art mesh identifier to every mesh
    foreach (CubismDrawable dr in currentMainModel.Live2DModel.Drawables)
      artMeshIdentifiers.Add(
        dr.gameObject.AddComponent<ArtMeshIdentification_SingleColor>());
    // Item-model identifiers are needed so that the split selection can tint the item's own
    // meshes.
    if (itemIsModelWithModelIngameIsActuallyModelWithMeshes)
     foreach (CubismDrawable dr in currentlyConfiguringItem.GetVTubeStudioModel().Live2DModel.Drawables)
      artMeshIdentifiers.Add(
        dr.gameObject.AddComponent<ArtMeshIdentification_SingleColor>());

    // Cool wiggle
    itemToConfigure.WiggleLeftRightNow(0.3f);

    // settingsActive is set after the window is shown, so Update starts its checks from the next
    // frame.
    multiSelectionWindow.ShowForResult(itemSettings);
    settingsActive = true;
  }

  /// <summary>If there's an active item config, deletes it</summary>
  private void clicked_deleteThis(MultiSelectionItem _1, MultiSelectionItemGenericButtonInteractionType _2)
  {
    // Deletes only if the item is still set and not already being removed. Update then sees
    // RemovalTriggered and cancels the window.
    if (currentlyConfiguringItem != null && currentlyConfiguringItem.ItemInfo != null
      && !currentlyConfiguringItem.RemovalTriggered())
    {
      string itemName = currentlyConfiguringItem.ItemInfo.ItemName == null ? "-" : currentlyConfiguringItem.ItemInfo.ItemName;
      Debug.Log(LOG_TAG + " Deleting currently configuring item: \"" + itemName + "\".");
      currentlyConfiguringItem.RemoveItem(false, true, false, false);
    }
  } // clicked_deleteThis

  /// <summary>
  /// Configure expressions for the model of the item, if possible
  /// </summary>
  private void clicked_configureLive2DItemExpressions(MultiSelectionItem arg1, MultiSelectionItemGenericButtonInteractionType arg2)
  {
    // The model is read before the window is cancelled, because cancelling can clear
    // currentlyConfiguringItem. The expression editor is found by type, and nothing happens if
    // none exists in the scene.
    VTubeStudioModel modelToConfigure = currentlyConfiguringItem.GetVTubeStudioModel();

    multiSelectionWindow.CancelClicked();

    ExpressionEditorWindow exprWindow = UnityEngine.Object.FindFirstObjectByType<ExpressionEditorWindow>();
    if (exprWindow != null)
    {
      exprWindow.ShowExpressionConfigForModel(modelToConfigure);
    }
  }

  /// <summary>
  /// Toggles whether expression states of the item model are remembered
  /// </summary>
  private void toggled_rememberExpression(MultiSelectionItem arg1, bool saveExpressions)
  {
    // Creates GeneralSettings when missing, writes the flag, lets the expression mixer react, and
    // saves the item model's JSON right away.
    VTubeStudioModel vtsModelInItem = currentlyConfiguringItem.GetVTubeStudioModel();

    if (vtsModelInItem.ModelJSON.GeneralSettings == null)
    {
      vtsModelInItem.ModelJSON.GeneralSettings = new GeneralSettings();
    }

    vtsModelInItem.ModelJSON.GeneralSettings.EnableExpressionSaving = saveExpressions;
    vtsModelInItem.ExpressionMixer.ToggledSaveExpressions();

    // Save the changes to JSON
    VTubeStudioModelLoader.Instance().SaveItemModel(vtsModelInItem.ModelJSON);
  }

  /// <summary> updates the order cache for item model and main model, if possible</summary>
  private void updateOrderCacheForMainAndItemModel()
  {
    // Each model's cache is refreshed only when the model and its order helper exist, so this is
    // safe to call with no item or no main model.
    if (currentMainModel != null && currentMainModel.ArtMeshOrders != null)
      currentMainModel.ArtMeshOrders.UpdateCachedOrders();

    if (currentlyConfiguringItem != null)
    {
      VTubeStudioModel model = currentlyConfiguringItem.GetVTubeStudioModel();

      if (model != null && model.ArtMeshOrders != null)
        model.ArtMeshOrders.UpdateCachedOrders();
    }
  }

  /// <summary>Window is closed by user</summary>
  private void callback_windowClosed(MultiSelectionWindowCloseType closeType)
  {
    // ItemConfigurationDone is reported only when the window closed normally with both the model
    // and the item still set. The identifier components are destroyed one by one inside try
    // blocks, so one failure does not stop the rest.
    Debug.Log(LOG_TAG + " Closing Item settings window.");

    // event on window closed normally
    if (closeType == MultiSelectionWindowCloseType.ClosedOK
      && currentMainModel != null && currentlyConfiguringItem != null)
    {
      SingletonMonoBehaviour<ItemDefaultsController>.Instance()
                                                    .ItemConfigurationDone(currentlyConfiguringItem);
    }

    // Remove indentifiers
    foreach (ArtMeshIdentification_SingleColor ai in artMeshIdentifiers)
      try
      {
        if (ai != null)
          GameObject.Destroy(ai);
      }
      catch
      {
        Debug.LogError(LOG_TAG + " Failed to destroy ArtMesh identifier object.");
      }

    // Clear identifiers
    artMeshIdentifiers.Clear();

    // Clear identifier remove invoke if window closed sooner and pending
    if (IsInvoking("removeTints"))
      CancelInvoke("removeTints");

    // Clear settings
    itemSettings.Dispose();
    // Clearing the item makes CanOpenNow true again and stops the layer callbacks from writing to
    // this item.
    itemSettings = null;
    currentMainModel = null;
    currentlyConfiguringItem = null;
    
    // Clear ui items
    configItem_front = null;
    configItem_back = null;
    configItem_split = null;
    configItem_flipped = null;
    configItem_locked = null;
    configItem_specificLayerPin = null;
    configItem_onlyPinToBelowLayer = null;
    
    // Long list widget unload
    if (longListWidgetMainScript != null)
    {
      // The long list widget is deleted only if the widget controller still has it loaded.
      if(widgetController.IsWidgetLoaded(WIDGET_ID_LONG_LIST_EXPR_SEL))
      {
        widgetController.DeleteWidget(WIDGET_ID_LONG_LIST_EXPR_SEL);
      }

      longListWidgetMainScript = null;
    }

    // Close artmesh
    artMeshList.CloseListNow();
    artMeshList.ResetSavedPosition();
    
    // Cleared last, so Update and IsWindowActive report the window as open until all cleanup above
    // has run.
    settingsActive = false;
  } // callback_windowClosed


  /// <summary>
  /// Shows text for layer numbers and ararngement
  /// </summary>
  private string layerNumberAndNameForItemText(int artMeshOrder, string artMeshID, bool showOrder)
  {
    // Special layers are checked first, because their IDs are non-empty but have no order. Next
    // comes "none" for an empty ID, then "not found" when the order is -1 or lower, then a normal
    // mesh. Every call in this class passes showOrder false, so the bracketed number or mark is
    // left out.
    bool isNone                   = artMeshID == null || StringHelper.IsNullOrEmptyOrWhitespace(artMeshID);
    bool foundButOrderNone        = !isNone && artMeshOrder <= -1;
    SpecialWithinModelLayerType specialLayerType = GetSelectedSpecialLayerIfAny(artMeshID);

    // Special layers
    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel)
    {
      return StringHelper.EmphasisNonBold(L.GetString("wip_layer")) + " "
             + L.GetString("wip_sp_always_in_front_b");
    }
    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel)
    {
      return StringHelper.EmphasisNonBold(L.GetString("wip_layer")) + " "
             + L.GetString("wip_sp_always_behind_b");
    }

    // General layers
    if (isNone)
    {
      return StringHelper.EmphasisNonBold(L.GetString("wip_layer")) + (showOrder ?  " [-] " : " ") + L.GetString("general_selected_none"); // [-]
    }
    else if (foundButOrderNone)
    {
      // With showOrder, a missing mesh would show the ⚠ mark before its ID; useTMPro is set to
      // true right here.
      bool useTMPro = true;
      return StringHelper.EmphasisNonBold(L.GetString("wip_layer_not_found")) + (showOrder ? " " 
        + (useTMPro ? "⚠" : "[???]") + " " : " ") + artMeshID; // [???]
    }
    else // Actual art mesh
    {
      string orderString = showOrder ? (" [" + artMeshOrder.ToString() + "] ") : " ";
      return StringHelper.EmphasisNonBold(L.GetString("wip_layer")) + orderString + artMeshID; // [3]
    }

  } // layerNumberAndNameForItemText

  /// <summary>Shows just the art mesh ID prior to opening the selection</summary>
  private string artMeshButtonText(int artMeshOrder, string artMeshID)
  {
    // Mirrors the layer text without the "layer" label. A special layer gives its short name, an
    // empty ID gives "-", a missing ID gives WARNING_PREFIX plus the trimmed ID, and a found ID
    // gives the trimmed ID.
    bool isNone                   = artMeshID == null || StringHelper.IsNullOrEmptyOrWhitespace(artMeshID);
    bool foundButOrderNone        = !isNone && artMeshOrder <= -1;
    SpecialWithinModelLayerType specialLayerType = GetSelectedSpecialLayerIfAny(artMeshID);

    // Special layers
    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel)
    {
      return L.GetString("wip_sp_always_in_front_a");
    }
    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel)
    {
      return L.GetString("wip_sp_always_behind_a");
    }

    // General layers
    if (isNone)
    {
      return "-";
    }
    else if (foundButOrderNone)
    {
      return WARNING_PREFIX + artMeshID.Trim(); // [???]
    }
    else // Actual art mesh
    {
      return artMeshID.Trim();
    }
  } // artMeshButtonText

  /// <summary>Infobar callback for selected art mesh</summary>
  private string textforInfobarCallback(LongListSimpleTextCell_Data selectedOrDeselectedCellData)
  {
    // The cell is cast to the art mesh cell type, so any other cell type throws. A selected normal
    // cell shows its drawable ID, or TextA when it has no drawable, and a special cell shows the
    // special name. Deselected cells give null.
    if (selectedOrDeselectedCellData == null) return null;

    ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh artMeshData =
      (ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh)selectedOrDeselectedCellData;

    if (artMeshData.Selected)
    {
      switch (artMeshData.SpecialLayerType)
      {
        case SpecialWithinModelLayerType.None:
          return artMeshData.Drawable != null ? artMeshData.Drawable.Id : artMeshData.TextA;
        case SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel:
          return L.GetString("wip_sp_always_in_front_b");
        case SpecialWithinModelLayerType.AlwaysFullyBehindMainModel:
          return L.GetString("wip_sp_always_behind_b");
        default:
          return "Error";
      }
    }

    return null;
  } // textforInfobarCallback

  /// <summary>Callback for slider text</summary>
  private string textForSliderCallback(LongListSimpleTextCell_Data cellToShowSliderTextFor)
  {
    // Normal cells show their layer number. Special cells show a red arrow, pointing up for "in
    // front" and down for "behind".
    if (cellToShowSliderTextFor == null) return string.Empty;

    ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh artMeshData =
      (ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh)cellToShowSliderTextFor;

    if (artMeshData.SpecialLayerType == SpecialWithinModelLayerType.None)
    {
      return artMeshData.Number.ToString();
    }
    else if (artMeshData.SpecialLayerType == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel)
    {
      return StringHelper.Arrow(Direction.Top, true, Colors.Color.RED100);
    }
    else if (artMeshData.SpecialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel)
    {
      return StringHelper.Arrow(Direction.Bottom, true, Colors.Color.RED100);
    }

    return string.Empty;
  } // textForSliderCallback

  /// <summary>
  /// Callback that returs a tooltip message to display 
  /// even if a button is interactable. If null is returned, no tooltip is shown.
  /// </summary>
  private string tooltipCallback_mainModel(MultiSelectionItem selectionItem)
  {
    // A tooltip appears only when the button text contains ⚠. That happens only when
    // artMeshButtonText added WARNING_PREFIX for a stored main-model ID with no order.
    return selectionItem == null
        || selectionItem.GenericSelectButtonText == null
        || selectionItem.GenericSelectButtonText.text == null
        || !selectionItem.GenericSelectButtonText.text.Contains("⚠", System.StringComparison.InvariantCultureIgnoreCase)
      ? null // null means show no tooltip
      : L.GetString("wip_no_layer_a"); // general tooltip for main model layers
  }

  /// <summary>
  /// Callback that returs a tooltip message to display 
  /// even if a button is interactable. If null is returned, no tooltip is shown.
  /// </summary>
  private string tooltipCallback_itemModel(MultiSelectionItem selectionItem)
  {
    // Same test as for the main model, but with the item-model hint text, used by the split
    // button.
    return selectionItem == null
        || selectionItem.GenericSelectButtonText == null
        || selectionItem.GenericSelectButtonText.text == null
        || !selectionItem.GenericSelectButtonText.text.Contains("⚠", System.StringComparison.InvariantCultureIgnoreCase)
      ? null // null means show no tooltip
      : L.GetString("wip_no_layer_b"); // general tooltip for item model layers
  }
  
  /// <summary>button clicked callback for FRONT</summary>
  private void clicked_front(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Refreshes the orders, then either resets to the top special layer or opens the list on the
    // main model. The stored order and any stored special layer are preselected. Both special
    // layers are offered, and the slider ends are labelled 0 at the bottom and the maximum order
    // at the top.
    updateOrderCacheForMainAndItemModel();

    VTubeStudioModel modelToDisplayInSelectionMenu = VTubeStudioModelLoader.GetMainModel();

    // Reset
    if (buttonPressType == MultiSelectionItemGenericButtonInteractionType.PressedReset)
    {
      VTubeStudioModel mainModel = modelToDisplayInSelectionMenu;
      selectedLayer(REQUEST_ID_FRONT, CELL_RESET_FRONT, false, mainModel);
      return; // DONE HERE
    }

    // What was picked before?
    int currentlySelectedLayer   = modelToDisplayInSelectionMenu.ArtMeshOrders.GetArtMeshOrder(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshID, true);
    SpecialWithinModelLayerType specialLayerType = GetSelectedSpecialLayerIfAny(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshID);
    string viz = visualizeWithColors ? (" " + L.GetString("wip_color_front")) : " ";

    artMeshList.OpenListForModel(
                 modelToDisplayInSelectionMenu,
                 REQUEST_ID_FRONT,
                 true,
                  false,
                  false,
                  false,
                  false,
                 currentlySelectedLayer,
                  true,
                 null,
                  L.GetString("wip_insert_general_front") + viz,
                  HELP_FRONT_STRING + "\n\n" + L.GetString("wip_artmesh_orders_change"),
                  HELP_URL,
                 null,
                 selectedLayer,
                 callback_anySelectDoneWithWindowClosed,
                 callback_anySelectDoneWithWindowClosed,
                 callback_visualizeToggledExternally,
                  visualizeWithColors,
                 textForSliderCallback,
                 textforInfobarCallback,
                 new List<SpecialWithinModelLayerType>()
                  {
                    SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel,
                    SpecialWithinModelLayerType.AlwaysFullyBehindMainModel
                  },
                  specialLayerType,
                 new Tuple<string, string>
                  (
                    StringHelper.Arrow(Direction.Bottom, true, Colors.Color.TurquoiseDarkGreen) + "    0",
                    string.Format("{0}    ", modelToDisplayInSelectionMenu.ArtMeshOrders.GetMaxOrder()) + StringHelper.Arrow(Direction.Top, true, Colors.Color.TurquoiseDarkGreen)
                  )
    );
  } // clicked_front

  /// <summary>button clicked callback for BACK</summary>
  private void clicked_back(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Like the front handler, but for the back ID. Reset stores the bottom special layer, and only
    // the "behind" special layer is offered in the list.
    updateOrderCacheForMainAndItemModel();

    VTubeStudioModel modelToDisplayInSelectionMenu = VTubeStudioModelLoader.GetMainModel();

    // Reset
    if (buttonPressType == MultiSelectionItemGenericButtonInteractionType.PressedReset)
    {
      VTubeStudioModel mainModel = modelToDisplayInSelectionMenu;
      selectedLayer(REQUEST_ID_BACK, CELL_RESET_BACK, false, mainModel);
      return; // DONE HERE
    }

    // What was picked before?
    int currentlySelectedLayer   = modelToDisplayInSelectionMenu.ArtMeshOrders.GetArtMeshOrder(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers, true);
    SpecialWithinModelLayerType specialLayerType = GetSelectedSpecialLayerIfAny(currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers);
    string viz = visualizeWithColors ? (" " + L.GetString("wip_color_back")) : " ";

    artMeshList.OpenListForModel(
                  modelToDisplayInSelectionMenu,
                  REQUEST_ID_BACK,
                  true,
                  false,
                  false,
                  false,
                  false,
                  currentlySelectedLayer,
                  true,
                 null,
                  L.GetString("wip_insert_general_back") + viz,
                  HELP_BACK_STRING + "\n\n" + L.GetString("wip_artmesh_orders_change"),
                  HELP_URL,
                 null,
                 selectedLayer,
                 callback_anySelectDoneWithWindowClosed,
                 callback_anySelectDoneWithWindowClosed,
                 callback_visualizeToggledExternally,
                 visualizeWithColors,
                 textForSliderCallback,
                 textforInfobarCallback,
                 new List<SpecialWithinModelLayerType>()
                 {
                    SpecialWithinModelLayerType.AlwaysFullyBehindMainModel
                 },
                  specialLayerType,
                 new Tuple<string, string>
                  (
                   StringHelper.Arrow(Direction.Bottom, true, Colors.Color.TurquoiseDarkGreen) + "    0",
                   modelToDisplayInSelectionMenu.ArtMeshOrders.GetMaxOrder().ToString()
                 )
    );
  } // clicked_back

  /// <summary>button clicked callback for SPLIT</summary>
  private void clicked_splitItem(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Uses the item's own model. Reset picks the center-order mesh, or the first mesh whose name
    // contains the split marker if there is one. If neither exists, null is passed and
    // selectedLayer stores an empty ID.
    updateOrderCacheForMainAndItemModel();

    VTubeStudioModel modelToDisplayInSelectionMenu = currentlyConfiguringItem.GetVTubeStudioModel();

    // Reset
    if (buttonPressType == MultiSelectionItemGenericButtonInteractionType.PressedReset)
    {
      // Use center layer in item model
      CubismDrawable firstArtMeshWithSplit = modelToDisplayInSelectionMenu.ArtMeshOrders.GetCenterOrderArtMesh_CACHED();

      // Search for first mesh with "splt"
      CubismDrawable splt = modelToDisplayInSelectionMenu.ArtMeshOrders.GetFirstArtMeshWithSplitInName();
      if (splt != null && splt.Id != null)
        firstArtMeshWithSplit = splt;

      // Fake
      ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh faker_firstArtMeshWithSplit = 
        new ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh();
      faker_firstArtMeshWithSplit.Drawable = firstArtMeshWithSplit;
      faker_firstArtMeshWithSplit.Selected = true;
      
      // The fake cell is marked Selected, because selectedLayer stores an empty ID for unselected
      // cells.
      selectedLayer(REQUEST_ID_SPLIT, firstArtMeshWithSplit == null ? null : faker_firstArtMeshWithSplit,
                                false, modelToDisplayInSelectionMenu);
      return; // DONE HERE
    }


    // What was picked before?
    int currentlySelectedLayer = modelToDisplayInSelectionMenu.ArtMeshOrders.GetArtMeshOrder(currentlyConfiguringItem.ItemInfo.WithinModelPin_SplitLive2DItemAt, true);

    artMeshList.OpenListForModel(
                     modelToDisplayInSelectionMenu,
                     REQUEST_ID_SPLIT,
                      true,
                      false,
                      false,
                      true,
                      false,
                      currentlySelectedLayer,
                      true,
                     null,
                      L.GetString("wip_split_item_front_back"),
                      HELP_SPLIT_STRING + "\n\n" + L.GetString("wip_artmesh_orders_change"),
                      HELP_URL,
                     null,
                     selectedLayer,
                     callback_anySelectDoneWithWindowClosed,
                     callback_anySelectDoneWithWindowClosed,
                     callback_visualizeToggledExternally,
                     visualizeWithColors,
                     textForSliderCallback,
                     textforInfobarCallback,
                     new List<SpecialWithinModelLayerType>());
  } // clicked_splitItem

  /// <summary>button clicked callback for pinning to a specific layer</summary>
  private void clicked_onlyPinToSpecificLayer(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Reset passes a null cell, so selectedLayer stores an empty ID and the entry shows "none".
    // The list offers no special layers.
    updateOrderCacheForMainAndItemModel();

    VTubeStudioModel modelToDisplayInSelectionMenu = VTubeStudioModelLoader.GetMainModel();

    // Reset
    if (buttonPressType == MultiSelectionItemGenericButtonInteractionType.PressedReset)
    {
      selectedLayer(REQUEST_ID_ONLY_PIN_TO_SPECIFIC_LAYER, null, false, modelToDisplayInSelectionMenu);
      return; // DONE HERE
    }

    int currentlySelectedLayer = currentMainModel.ArtMeshOrders.GetArtMeshOrder(currentlyConfiguringItem.ItemInfo.WithinModelPin_SpecificPinLayer, true);
    bool wereUsedToFirstLayer = false;

    artMeshList.OpenListForModel(
                     currentMainModel,
                     REQUEST_ID_ONLY_PIN_TO_SPECIFIC_LAYER,
                      true,
                      false,
                      false,
                      false,
                      wereUsedToFirstLayer,
                      currentlySelectedLayer,
                      true,
                     null,
                      L.GetString("wip_pinning_specific_layer_sel"),
                      L.GetString("wip_artmesh_orders_change"),
                      HELP_URL,
                     null,
                     selectedLayer,
                     callback_anySelectDoneWithWindowClosed,
                     callback_anySelectDoneWithWindowClosed,
                     callback_visualizeToggledExternally,
                     visualizeWithColors,
                     textForSliderCallback,
                     textforInfobarCallback,
                     new List<SpecialWithinModelLayerType>());
  } // clicked_onlyPinToSpecificLayer


  /// <summary>Applies parameter color change to the art meshes on the item as preview</summary>
  private async void clicked_colorizeNow(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // The item is kept in a local before cancelling, because callback_windowClosed clears
    // currentlyConfiguringItem. The tool opens only after the window reports ready and the item
    // still has a model.
    SceneItem currentlyConfiguringItem_Cached = currentlyConfiguringItem;
    multiSelectionWindow.CancelClicked();
    await multiSelectionWindow.WaitUntilReady();

    if (currentlyConfiguringItem_Cached != null && currentlyConfiguringItem_Cached.ItemInfo != null
      && currentlyConfiguringItem_Cached.GetVTubeStudioModel() != null)
      dataAdder.CustomizeColorsForItemModel(currentlyConfiguringItem_Cached);
  } // colorizeNow

  /// <summary>Configures the group of layers</summary>
  private async void clicked_layerGroups(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Same close-then-open sequence as colorize, ending in the layer group setup for the item's
    // model.
    SceneItem currentlyConfiguringItem_Cached = currentlyConfiguringItem;
    multiSelectionWindow.CancelClicked();
    await multiSelectionWindow.WaitUntilReady();

    if (currentlyConfiguringItem_Cached != null && currentlyConfiguringItem_Cached.ItemInfo != null
      && currentlyConfiguringItem_Cached.GetVTubeStudioModel() != null)
      dataAdder.SetUpLayerGroupsForItemModel(currentlyConfiguringItem_Cached);
  } // clicked_layerGroups

  /// <summary>Opens the parameter sound trigger setup for the item model</summary>
  private async void clicked_paramSoundTriggers(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // VNet and borrowed items are turned away with a pushdown before the window is closed, so the
    // user stays in the settings.
    if (currentlyConfiguringItem == null || currentlyConfiguringItem.ItemInfo == null)
      return;

    // Cannot use on other user/vnet item
    if (currentlyConfiguringItem.IsAnyVNet() || currentlyConfiguringItem.ItemInfo.IsVNetBorrowed)
    {
      SingletonMonoBehaviour<InfoPushdown>.Instance().Push(
        InfoPushdownType.CatForbidden, L.GetString("coll_cannot_br_item_m"), 20);
      return;
    }

    SceneItem currentlyConfiguringItem_Cached = currentlyConfiguringItem;
    multiSelectionWindow.CancelClicked();
    await multiSelectionWindow.WaitUntilReady();

    if (currentlyConfiguringItem_Cached != null && currentlyConfiguringItem_Cached.ItemInfo != null
      && currentlyConfiguringItem_Cached.GetVTubeStudioModel() != null)
      dataAdder.SetUpParameterSoundTriggersForItemModel(currentlyConfiguringItem_Cached);
  }

  /// <summary>Item sound volume multiplier changed callback</summary>
  private void valueChanged_itemVolume(MultiSelectionItem item, GenericSlider slider, bool stillDragging, 
                                         bool isOn, float newValue)
  {
    // The live volume is updated on every drag step. GeneralSettings is written and the JSON saved
    // only on release, so a drag from 40 to 70 saves once, with 70.
    VTubeStudioModel itemModel = currentlyConfiguringItem == null ? null : currentlyConfiguringItem.GetVTubeStudioModel();
    if (itemModel == null) return;

    // directly set text (no changes in model)
    itemModel.ModelVolume = (int)newValue;

    // check final
    if (!stillDragging)
    {
      // set
      if (itemModel.ModelJSON.GeneralSettings == null) { itemModel.ModelJSON.GeneralSettings = new GeneralSettings(); }
      itemModel.ModelJSON.GeneralSettings.ModelVolume = itemModel.ModelVolume; // DIRECTLY ADJUST THE MODEL JSON?
      VTubeStudioModelLoader.Instance().SaveItemModel(itemModel.ModelJSON);
    }
  }

  /// <summary>Clicked callback for advanced item configuration window</summary>
  private async void clicked_finetuneNow(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Keeps the item across the close, then opens the Live2D item configuration window for it if
    // it still has a model.
    SceneItem currentlyConfiguringItem_Cached = currentlyConfiguringItem;

    multiSelectionWindow.CancelClicked();
    await multiSelectionWindow.WaitUntilReady();

    if (currentlyConfiguringItem_Cached != null && currentlyConfiguringItem_Cached.ItemInfo != null 
      && currentlyConfiguringItem_Cached.GetVTubeStudioModel() != null)
      SingletonMonoBehaviour<Live2DItemConfiguration>.Instance()
                                                    .InitializeItemConfigurationWindow(
                                                    currentlyConfiguringItem_Cached);
  } // clicked_finetuneNow

  /// <summary>Open the settings window for item params</summary>
  private async void clicked_generalItemConfig(MultiSelectionItem a, MultiSelectionItemGenericButtonInteractionType buttonPressType)
  {
    // Besides the wait, readiness is checked once more, and general settings open only if the
    // window really finished closing.
    SceneItem currentlyConfiguringItem_Cached = currentlyConfiguringItem;

    multiSelectionWindow.CancelClicked();
    await multiSelectionWindow.WaitUntilReady();

    if (!multiSelectionWindow.IsReady()) return;

    generalItemSettings.ShowSettings(currentlyConfiguringItem_Cached);
  }


  /// <summary>Toggles front on or off</summary>
  private void toggled_front(MultiSelectionItem a, bool toggleState)
  {
    // Writes the flag, then asks the item to re-evaluate its pinning so the change takes effect at
    // once.
    currentlyConfiguringItem.ItemInfo.WithinModelPin_On     = toggleState;
    currentlyConfiguringItem.WithinModelPinStatusMayHaveChanged();
  }

  /// <summary>Toggles back on or off</summary>
  private void toggled_back(MultiSelectionItem a, bool toggleState)
  {
    // Same for the back pin flag.
    currentlyConfiguringItem.ItemInfo.WithinModelPin_BackOn = toggleState;
    currentlyConfiguringItem.WithinModelPinStatusMayHaveChanged();
  }

  /// <summary>Toggles to only pin to this specific layer</summary>
  private void toggled_onlyPinToSpecificLayer(MultiSelectionItem a, bool toggleState)
  {
    // Only switching this on clears the other toggle; switching it off leaves "only below" as it
    // is.
    currentlyConfiguringItem.ItemInfo.WithinModelPin_SpecificPinLayer_On = toggleState;

    // either specific layer or this option
    if (toggleState == true && configItem_onlyPinToBelowLayer.UIEntryItem.OnOffToggle.On)
    {
      configItem_onlyPinToBelowLayer.UIEntryItem.OnOffToggle.TurnOff();
    }

    currentlyConfiguringItem.WithinModelPinStatusMayHaveChanged();
  }

  /// <summary>Only pin to layer below currently picked layer? not layers above</summary>
  private void toggled_doNotPinAboveLayers(MultiSelectionItem a, bool toggleState)
  {
    // Mirror of the specific-layer rule: turning this on turns the specific-layer toggle off.
    currentlyConfiguringItem.ItemInfo.WithinModelPin_DoNotPinToLayersAboveItem = toggleState;

    // either specific layer or this option
    if (toggleState == true && configItem_specificLayerPin.UIEntryItem.OnOffToggle.On)
    {
      configItem_specificLayerPin.UIEntryItem.OnOffToggle.TurnOff();
    }

    currentlyConfiguringItem.WithinModelPinStatusMayHaveChanged();
  }

  /// <summary>Flips the item</summary>
  private void toggled_flipped(MultiSelectionItem a, bool toggleState)
  {
    // Skipped while Update syncs the toggle to an external flip, so the item is not flipped back.
    if (ignoreUIEvents) return;
    currentlyConfiguringItem.FlipNow();
  }

  /// <summary>Locks the item</summary>
  private void toggled_locked(MultiSelectionItem a, bool toggleState)
  {
    // Same guard for the lock toggle.
    if (ignoreUIEvents) return;
    currentlyConfiguringItem.ToggleLock();
  }

  /// <summary>Toggles visualization</summary>
  private void toggled_visualize(MultiSelectionItem a, bool toggleState)
  {
    // Saves the preference and clears the current tints at once, so stale colors do not remain
    // after visualization is turned off.
    visualizeWithColors  = toggleState;
    ConfigManager.SetBool(ConfigManager.C_VISUALIZE_WITHIN_MODEL_PINNING, visualizeWithColors);
    
    removeTints();
  }

  /// <summary>Toggles notifications</summary>
  private void toggled_showPinNotifications(MultiSelectionItem a, bool toggleState)
  {
    showPinNotifications = toggleState;

    ConfigManager.SetBool(ConfigManager.C_SHOW_PINNING_NOTIFICATIONS, toggleState);

    // When notifications are switched on, an example notification at 97% text size is pushed right
    // away.
    if (showPinNotifications)
    {
      string notificationBody = StringHelper.SizePercent(L.GetString("pinning_m_notification_example"), 97);
      SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.Cat, 
        notificationBody, 120);
    }
  }

  /// <summary>Selected a new layer</summary>
  private void selectedLayer(string requestID, 
                              ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh selectedDataCell, 
                              bool wasHighlight, VTubeStudioModel vtsModel)
  {
    // Highlight events are ignored, so only real picks change metadata or tints.
    if (wasHighlight) return;

    CubismDrawable dr = selectedDataCell == null ? null : selectedDataCell.Drawable;

    bool     isSelected = (selectedDataCell != null && selectedDataCell.Selected);
    // A deselected cell or one without a drawable gives an empty ID. A special type then overrides
    // it, so the front reset cell becomes SPECIAL_LAYER_TOP.
    string  selectedID = StringHelper.EmptyIfNullOrEmptyOrWhitespace( (dr == null || !isSelected) ? string.Empty : dr.Id );

    // Special layers
    bool isSpecialLayerInFront = selectedDataCell != null && selectedDataCell.SpecialLayerType == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel;
    bool isSpecialLayerBehind = selectedDataCell != null && selectedDataCell.SpecialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel;
    if (isSpecialLayerInFront)
    {
      selectedID = SPECIAL_LAYER_TOP;
    }
    else if (isSpecialLayerBehind)
    {
      selectedID = SPECIAL_LAYER_BOTTOM;
    }

    // The order is looked up in vtsModel, which is the model the list showed: the item model for
    // split, the main model otherwise.
    int    selectedOrder  = vtsModel.ArtMeshOrders   .GetArtMeshOrder(selectedID, false);
    string artMeshIDAndLayer = layerNumberAndNameForItemText(selectedOrder, selectedID, false);
    string chooseText = artMeshButtonText(selectedOrder, selectedID);

    // Set info on the UI items for specific items
    if (StringHelper.EQ(requestID, REQUEST_ID_FRONT))
    {
      // Only the front pick also stores WithinModelPin_Layer; the other requests store only the
      // ID.
      configItem_front.UIEntryItem.GenericSelectButtonText.text = chooseText;
      configItem_front.UIEntryItem.SecondTextLine.text          = artMeshIDAndLayer;

      currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshID = selectedID;
      currentlyConfiguringItem.ItemInfo.WithinModelPin_Layer     = selectedOrder;
    }
    else if (StringHelper.EQ(requestID, REQUEST_ID_BACK))
    {
      configItem_back.UIEntryItem.GenericSelectButtonText.text  = chooseText;
      configItem_back.UIEntryItem.SecondTextLine.text           = artMeshIDAndLayer;

      currentlyConfiguringItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers = selectedID;
    }
    else if (StringHelper.EQ(requestID, REQUEST_ID_SPLIT))
    {
      configItem_split.UIEntryItem.GenericSelectButtonText.text  = chooseText;
      configItem_split.UIEntryItem.SecondTextLine.text           = artMeshIDAndLayer;

      currentlyConfiguringItem.ItemInfo.WithinModelPin_SplitLive2DItemAt = selectedID;
    }
    else if (StringHelper.EQ(requestID, REQUEST_ID_ONLY_PIN_TO_SPECIFIC_LAYER))
    {
      configItem_specificLayerPin.UIEntryItem.GenericSelectButtonText.text  = chooseText;
      configItem_specificLayerPin.UIEntryItem.SecondTextLine.text           = artMeshIDAndLayer;

      currentlyConfiguringItem.ItemInfo.WithinModelPin_SpecificPinLayer = selectedID;
    }

    // Show on model
    CubismDrawable[] artMeshes = vtsModel.Live2DModel.Drawables;
    bool isSplit = StringHelper.EQ(requestID, REQUEST_ID_SPLIT);
    bool isSpecificPickWithoutOrder = StringHelper.EQ(requestID, REQUEST_ID_ONLY_PIN_TO_SPECIFIC_LAYER);
    foreach (CubismDrawable artMesh in artMeshes)
    {
      ArtMeshIdentification_SingleColor identif = artMesh.GetComponent<ArtMeshIdentification_SingleColor>();

      int artMeshOrder = vtsModel.ArtMeshOrders.GetArtMeshOrder(artMesh.Id, false);

      // Visualize
      if (visualizeWithColors)
      {
        // Goes from bottom to top
        bool inactive = false;
        bool isPicked = false;
        if (isSplit)
        {
          inactive = artMeshOrder < selectedOrder;
        }
        else if (isSpecificPickWithoutOrder)
        {
          isPicked = artMeshOrder == selectedOrder;
          inactive = artMeshOrder == selectedOrder || artMeshOrder < selectedOrder;
        }
        else
        {
          // Standard behavior
          inactive = artMeshOrder == selectedOrder || artMeshOrder < selectedOrder;
        }

        // Show all in front when top layer, and all behind at layer 0
        if (isSpecialLayerInFront)
        {
          inactive = true;
        } 
        else if (isSpecialLayerBehind)
        {
          inactive = false;
        }

        // Assign colors, alpha and activeness
        identif.SetColor(inactive ? Colors.Color.ArtMeshInactive : Colors.Color.ArtMeshActive, 
          inactive, 
          isPicked, 1.0f);
      }
    }

    // Check if this layer was valid to select
    currentlyConfiguringItem.WithinModelPinStatusMayHaveChanged();

    // Queue up a reset
    if (IsInvoking("removeTints")) CancelInvoke("removeTints");
    // Any pending reset is replaced, so the tints last 2.2 s after the latest pick, or 0.1 s when
    // visualization is off.
    Invoke("removeTints", visualizeWithColors ? 2.2f : 0.1f);
  } // selectedLayer

  /// <summary>Removes the tints after an Invoke</summary>
  private void removeTints()
  {
    // Resets every identifier's color without removing the components; callback_windowClosed
    // removes them.
    if (artMeshIdentifiers != null && !artMeshIdentifiers.IsEmpty())
      foreach (ArtMeshIdentification_SingleColor id in artMeshIdentifiers)
        id.ResetColorToDefault();
  }

  /// <summary>Resets tints (does not remove)</summary>
  private void callback_anySelectDoneWithWindowClosed()
  {
    // Called by the art mesh list when a selection ends and its window closes, so tints do not
    // wait for the timer.
    removeTints();
  } // anySelectDone

  /// <summary>Visualization toggled callback</summary>
  private void callback_visualizeToggledExternally(bool onOff)
  {
    // Keeps the window's visualize toggle in step when the art mesh list switches visualization.
    // The null-conditional covers the toggle before the window is built.
    configItem_visualize?.UIEntryItem.OnOffToggle.Set(onOff);
  }

  #endregion // Public access

  #region Public static check helpers for usage

  /// <summary>
  /// Checks if a specific layer type is selected as special layer 
  /// identifier (top, bottom, or none), based on the art mesh ID as specified
  /// in the constants
  /// </summary>
  public static SpecialWithinModelLayerType GetSelectedSpecialLayerIfAny(string artMeshID)
  {
    // A null, empty or whitespace ID gives None. Any other ID that matches neither constant also
    // gives None.
    if (artMeshID == null || StringHelper.IsNullOrEmptyOrWhitespace(artMeshID) )
      return SpecialWithinModelLayerType.None;

    // Careful, EQ is case-insensitive, however I hold responsbility
    if (StringHelper.EQ(artMeshID, SPECIAL_LAYER_TOP))
      return SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel;
    else if (StringHelper.EQ(artMeshID, SPECIAL_LAYER_BOTTOM))
      return SpecialWithinModelLayerType.AlwaysFullyBehindMainModel;

    return SpecialWithinModelLayerType.None;
  } // idGivesSpecialLayerTypeIfAny


  /// <summary>Returns if the app should show when an item is pinned to the main model and the layer it was placed on</summary>
  public bool ShouldShowPinNotifications()
  {
    // Read by other code when an item is pinned; the value is refreshed in Start, when the window
    // opens and when the toggle changes.
    return showPinNotifications;
  }

  /// <summary>
  /// Checks if an item can attach to a specific art mesh based on its settings, models and state.
  /// Place this check before or after the natural order has been decided, depending 
  /// on if this only applies to a specific ArtMesh, or if it depends on what's pinned
  /// </summary>
  /// <returns>True if it can pin to this particular ArtMesh</returns>
  public bool ItemCanPinToDrawableWithinModel(CubismDrawable artMeshToPinTo, VTubeStudioModel modelThatHasArtMesh,
                                              ItemMetadata itemToBePinned)
  {
    // Check if can pin to this specific layer
    if (itemToBePinned.WithinModelPin_SpecificPinLayer_On)
    {
      // new: if layer choice of item doesn't exist anymore, pin nearest artmesh
      if (modelThatHasArtMesh.ArtMeshOrders.GetArtMeshOrder(itemToBePinned.WithinModelPin_SpecificPinLayer, false)
        <= -1)
        return true;

      // Otherwise: can and should only pin to requested layer
      return StringHelper.EQ(itemToBePinned.WithinModelPin_SpecificPinLayer, artMeshToPinTo.Id);
    }

    // Check if can pin above specific layer
    if (!itemToBePinned.WithinModelPin_On
      || !itemToBePinned.WithinModelPin_DoNotPinToLayersAboveItem)
      return true;

    // Start
    int totalDrawables                = modelThatHasArtMesh.IndexedArtMeshes.Count;
    // This point is reached only when the front pin and "do not pin above" are both on. If the
    // item's pinned mesh is no longer found (order -1 or lower), any mesh is allowed. Otherwise a
    // candidate is allowed when its order is at most the pinned one: pinned at 12, a candidate at
    // 9 passes and one at 15 fails.
    string artMeshIDThatTheItemIsAtNow     = itemToBePinned.WithinModelPin_ArtMeshID;
    int orderOfArtMeshThatItemIsAtNow      = modelThatHasArtMesh.ArtMeshOrders.GetArtMeshOrder(artMeshIDThatTheItemIsAtNow, false);
    if (orderOfArtMeshThatItemIsAtNow <= -1)
      return true;

    string artMeshIDToCheckByThisFunction  = artMeshToPinTo.Id;
    int orderOfArtMeshToCheckByThisFunction = modelThatHasArtMesh.ArtMeshOrders.GetArtMeshOrder(artMeshToPinTo.Id, false);

    // Response
    bool allowed = orderOfArtMeshThatItemIsAtNow >= orderOfArtMeshToCheckByThisFunction;
    // Every check is logged with both IDs, both orders and the drawable count, whether it passes
    // or fails.
    string conditionMsg = allowed ? "OK" : "FAILED";
    Debug.Log(string.Format("{0} Item should not pin to ArtMeshes above \"{1}\" (order {2}).", LOG_TAG, 
      artMeshIDThatTheItemIsAtNow, orderOfArtMeshThatItemIsAtNow) + 
      string.Format("The currently checking ArtMesh \"{0}\" is at layer {1}. Total drawable count: {2}. [{3}]", 
      artMeshIDToCheckByThisFunction, orderOfArtMeshToCheckByThisFunction, totalDrawables, conditionMsg));
    

    return allowed;
  } // itemCanPinToDrawableWithinModel

  /// <summary>Shows the long hold help</summary>
  public static void ShowItemSettingsLongPressInfo()
  {
    // The help appears only when its text is longer than five characters, when the info window's
    // do-not-show check passes, and once more than 14 s of play time have passed. It is pushed
    // 2.21 s later. It relies on the static infoWindow, which Start sets.
    if(itemSettingsOpenHelp != null && itemSettingsOpenHelp.Length > 5 
      && !infoWindow.CheckIfMessageIsInDoNotShowListAndAdd_External(itemSettingsOpenHelp)
      && Time.time > 14.0f)
        SingletonMonoBehaviour<ItemPinSettings>.Instance().InvokeLambda(() =>
        {
          SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatMedal, itemSettingsOpenHelp, 550, 
            4.343f
          );
        }, 2.21f);
  }

  /// <summary>true if window is active (regardless of state, but that probably doesnt matter)</summary>
  public static bool IsWindowActive()
  {
    // Static, so callers need no instance. It stays true from ShowForResult until
    // callback_windowClosed ends.
    return settingsActive;
  }

  /// <summary> reports sceneitem was pressed for a long time</summary>
  public void ItemLongClicked(SceneItem sceneItem)
  {
    // Several items under one press can report a long click. Duplicates are skipped, and the first
    // report starts a 0.13 s timer; later reports join the same batch.
    ListHelper.AddIfNotContained<SceneItem>(longClickedItemsList, sceneItem);

    if(!IsInvoking(nameof(longClickCooldownDone)))
      Invoke(nameof(longClickCooldownDone), 0.13f);
  }

  /// <summary> after cooldown for long click report, resets the list of reported sceneitems and opens the config window for the topmost or biggest item</summary>
  private void longClickCooldownDone()
  {
    if (longClickedItemsList == null || longClickedItemsList.Count <= 0) return;

    // Drops null, removed and VNet items, then picks the highest sprite renderer order, with ties
    // going to the higher item order. For example, renderer orders 3 and 5 give the item at 5.
    SceneItem item = longClickedItemsList.Where(item => item != null && !item.RemovalTriggered() && !item.IsAnyVNet())
                                         .OrderByDescending(item => item.GetSpriteRendererOrder())
                                         .ThenByDescending(item => item.ItemInfo.Order).FirstOrDefault();

    // The list is cleared before opening, so clicks during the open start a new batch.
    longClickedItemsList.Clear();

    // careful with vnet (ray returns topmost item)
    if (item != null)
      ShowConfigForItem(item);
  }

  /// <summary> got new model volume for model via hotkey</summary>
  public void ModelVolumeHotkeyTriggered(int newVolume, VTubeStudioModel newVolumeModel)
  {
    // The slider moves only when the hotkey targets the model of the item being configured and the
    // volume entry exists. Setting it through the text field runs the normal value-changed path.
    if (currentlyConfiguringItem == null || newVolumeModel == null || 
      currentlyConfiguringItem.GetVTubeStudioModel() == null
    || newVolumeModel != currentlyConfiguringItem.GetVTubeStudioModel() || configItem_modelVolume == null)
        return;
    
    configItem_modelVolume.UIEntryItem.SetValueFromTextField(newVolume.ToString());
  }

  #endregion

  public VTSWidget longListWidgetPrefab;

}
