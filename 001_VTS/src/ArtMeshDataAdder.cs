/*
 * Lets the user pick an editing mode for the loaded model's ArtMeshes, then opens a
 * multi-selection list with one entry per drawable and writes the choices into the model's
 * definition JSON. ShowArtMeshDataAdderActionList offers the modes, and OnItemSelectionEventOver
 * maps the chosen index to a show method. Group and sound-trigger setup are handed to other
 * windows; the other modes go through initializeWindowBasedOnModel, which snapshots every
 * drawable's state into paired current and initial dictionaries. MultiSelectWindowEvent then
 * updates the current dictionaries as the user edits and rewrites the JSON on every change. On
 * success the current state is saved to disk; on cancel the initial snapshot is written back and
 * saved. While the list is open, Update raycasts the model each frame so that hovering and
 * clicking on an ArtMesh highlights and filters it.
 */
using System;
using System.Collections.Generic;

using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Raycasting;
using UnityEngine;
using System.Linq;
using InfoWindowNamespace;
using System.Threading.Tasks;

/// <summary>
/// Handler for: 
/// <list type="bullet">
/// <item>Opening the "Select what to do" window</item>
/// <item>Opening the <see cref="MultiSelectionWindow"/> for adding/removing artmeshes to the declarations inside <see cref="VTubeStudioModel.ModelJSON"/></item>
/// <item>Storing the data inside the <see cref="ModelJSON"/></item>
/// </list>
///
/// Current data types it can work with: <br />
/// <item><see cref="VTubeStudioModel.ArtMeshesExcludedFromPinning"/></item>
/// <item><see cref="VTubeStudioModel.ArtMeshesThatDeleteItemsOnDrop"/></item>
/// </summary>
public class ArtMeshDataAdder : MonoBehaviour, IMultiSelectionWindowResultReceiver, IColorSelectionWindowResultReceiver
{
    /// <summary>
    /// For logging.
    /// </summary>
    private const string LOG_TAG = "[ArtMeshDataAdder]";

    /// <summary>
    /// If the user clicks within this area around the click, the click is counted. <br />
    /// If the click goes to other places, its not counted as we dont know what exactly the user clicked on.
    /// </summary>
    private const int CLICK_DELTA_PIXELS = 30;

    /// <summary>
    /// Toggle this to <c>true</c> to log any UI events for this or other handlers issued by this handler.
    /// </summary>
    private const bool LOG_UI_EVENTS = false;

    /// <summary>
    /// Event ID for the artmesh add data related windows.
    /// </summary>
    private string ArtMeshDataAdderEventID = ItemSelectionWindow.EventID("ArtMeshDataAdderSelectAction");

    /// <summary>
    /// Static, so other code can see whether a list is open; it is set to true only after the list
    /// is shown and reset when the list closes, and every entry point returns early while it is
    /// true.
    /// </summary>
    public static bool WindowActive;

    /// <summary>
    /// Current data type set to the window.
    /// </summary>
    public static ArtMeshDataAddType CurrentDataType;

    #region Common fields

    /// <summary>
    /// These icons are shown beside the mode entries built in ShowArtMeshDataAdderActionList.
    /// </summary>
    public Texture2D Icon_ArtMeshGroups;
    public Texture2D Icon_ParameterSoundTriggers;
    public Texture2D Icon_PinExclusion;
    public Texture2D Icon_PinCausesDelete;
    public Texture2D Icon_LightingOverlay;
    public Texture2D Icon_MultiplyScreenColor;
    public Texture2D Icon_VNetInterpolation;
    /// <summary>
    /// Used only for its CheckIfOnUI result, which decides whether a hover or click over the model
    /// is ignored.
    /// </summary>
    public TransformController ModelTransformController;
    public VTubeStudioModelLoader ModelLoader;
    public GameObject ButtonGameObject;
    public ConfigWindowController ConfigWindowBase;
    public ItemSelectionWindow SelectionWindow;
    public VNetInterpolationCustomization VNetCustomization;

    /// <summary>
    /// mainVTSModel is the model last passed to ModelLoaded and is used for the menu and API
    /// requests; vtsModel is the model of the list currently open, and it is null when no list is
    /// open.
    /// </summary>
    private VTubeStudioModel mainVTSModel;
    private VTubeStudioModel vtsModel;

    #endregion

    /// <summary>
    /// The request that backs the open list; event IDs are matched against it in
    /// MultiSelectWindowEvent, and it is disposed when the list closes or when a mode is handed to
    /// another window.
    /// </summary>
    private MultiSelectionWindowRequest artmeshInclusionRequest;

    /// <summary>
    /// To reset the lastSelectedArtMeshID variable on each window open/close.
    /// </summary>
    private string lastSelectedArtMeshID = string.Empty;

    /// <summary>
    /// Keyed by ArtMesh ID, this pairs each drawable with its list entry so that group selection
    /// and clear-all can reach the entry's toggle.
    /// </summary>
    private Dictionary<string, Tuple<CubismDrawable, MultiSelectionItemData>> artMeshDataItems = new Dictionary<string, Tuple<CubismDrawable, MultiSelectionItemData>>();
    private Dictionary<string, bool> artMeshesOnOff = new Dictionary<string, bool>();
    private Dictionary<string, float> artMeshesValue = new Dictionary<string, float>();

    /// <summary>
    /// These snapshots of each ArtMesh's state are taken when the list opens; on cancel they are
    /// written back in place of the edited values.
    /// </summary>
    private Dictionary<string, bool> artMeshesOnOffInitial = new Dictionary<string, bool>();
    private Dictionary<string, float> artMeshesValueInitial = new Dictionary<string, float>();

    private InfoBar infoBar;

    private MultiSelectionWindow multiSelectionWindow;
    /// <summary>
    /// Tracks a left-button press across frames, so that a press and a release can be treated as
    /// one click when both happen close together.
    /// </summary>
    private bool clickStarted;
    private Vector2 clickStartedPosition;

    private GenericColorSelectionRequest colorRequestMultiply;

    private GenericColorSelectionRequest colorRequestScreen;

    /// <summary>
    /// Shared between the multiply and screen color callbacks in this class.
    /// Only used for <see cref="ArtMeshDataAddType.CustomizeMultiplyScreenColor"/>.
    /// </summary>
    private CubismDrawable currentColorCustomizationArtMesh;

    /// <summary>
    /// For each ArtMesh ID, Item1 is the multiply color and Item2 is the screen color; white and
    /// black are the neutral values used whenever nothing is set.
    /// </summary>
    private Dictionary<string, Tuple<Color, Color>> artMeshesMultiplyScreen = new Dictionary<string, Tuple<Color, Color>>();
    private Dictionary<string, Tuple<Color, Color>> artMeshesMultiplyScreenInitial = new Dictionary<string, Tuple<Color, Color>>();

    /// <summary>
    /// Offered as the previous color in the pickers, so a color picked for one ArtMesh can be
    /// pasted onto the next one.
    /// </summary>
    private Color lastMultiplyColor = Color.white;
    private Color lastScreenColor = Color.black;

    /// <summary>
    /// Callback from an API selection request; sendAPI calls it once with the on and off lists and
    /// then clears it.
    /// </summary>
    private Action<bool, string[], string[]> apiResponseDelegate;
    
    /// <summary>
    /// When true, the list was opened for a scene item's model, so the config window is not shown
    /// again and the item's pin settings open afterwards.
    /// </summary>
    private bool currentModelIsItem;
    private SceneItem currentlyConfiguringSceneItem;

    /// <summary>
    /// Set while group selection turns list toggles on in code, so that
    /// showColorSelectorsIfCurrentDataTypeMatches does not open a single-ArtMesh picker for each of
    /// them.
    /// </summary>
    private bool fromGroupSelection;

    void Start()
    {
        // The info bar is fetched only on desktop; checkIfMousePointerOverModel returns before
        // using it on other platforms.
        multiSelectionWindow = MultiSelectionWindow.GetInstance();

        if (PlatformHelper.IsDesktop)
        {
            infoBar = InfoBar.GetInstance();
        }
    }

    void Update()
    {
        // The hover and click check runs every frame while a list is open, and never otherwise.
        if (WindowActive)
        {
            checkIfMousePointerOverModel();
        }
    }

    #region Showing MultiSelectionWindow for result

    private void showWindowForResult_SetUpArtMeshGroups(VTubeStudioModel model)
    {
        // Each show method returns while a list is open, so a second request cannot clear the
        // dictionaries of the list in use.
        if (WindowActive)
        {
            return;
        }

        // Opening from the main menu always targets the main model, so the item-model flag is
        // cleared.
        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.ArtMeshGroup, model);
    }

    private void showWindowForResult_SetUpParameterSoundTriggers(VTubeStudioModel model)
    {
        if (WindowActive)
        {
            return;
        }

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.ParameterSoundTriggers, model);
    }

    private void showWindowForResult_PinArtMeshExclusion(VTubeStudioModel model)
    {
        if (WindowActive)
        {
            return;
        }

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.ItemPinExclcusion, model);
    }

    private void showWindowForResult_ItemPinCausesDelete(VTubeStudioModel model)
    {
        if (WindowActive)
        {
            return;
        }

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.ItemPinCausesDelete, model);
    }

    private void showWindowForResult_ExcludeFromLightingOverlay(VTubeStudioModel model)
    {
        if (WindowActive)
        {
            return;
        }

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.CustomizeLightingOverlay, model);
    }

    private void showWindowForResult_CustomizeMultiplyScreenColor(VTubeStudioModel model)
    {
        if (WindowActive)
        {
            return;
        }

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.CustomizeMultiplyScreenColor, model);
    }

    /// <summary>
    /// Opens the multiply/screen list for a Live2D model loaded as a scene item; the item is stored
    /// so its pin settings can be reopened when the list closes.
    /// </summary>
    public void CustomizeColorsForItemModel(SceneItem modelItem)
    {
        if (modelItem == null || WindowActive)
        {
            return;
        }

        VTubeStudioModel vTubeModel = modelItem.GetVTubeStudioModel();
        if (vTubeModel == null)
        {
            return;
        }

        // This flag stops saveCurrentArtMeshFunctionalityData and
        // removeArtMeshIdentificationObjects from showing the main config window for an item
        // model.
        currentModelIsItem = true;

        // Save item for dealing with it after the config window is done
        currentlyConfiguringSceneItem = modelItem;

        initializeWindowBasedOnModel(ArtMeshDataAddType.CustomizeMultiplyScreenColor, vTubeModel);
    }

    /// <summary>
    /// This hands the item's model straight to the group setup window without opening a list here,
    /// so no local state is changed.
    /// </summary>
    public void SetUpLayerGroupsForItemModel(SceneItem modelItem)
    {
        if (modelItem == null || WindowActive)
        {
            return;
        }

        VTubeStudioModel vTubeModel = modelItem.GetVTubeStudioModel();
        if (vTubeModel == null)
        {
            return;
        }

        SingletonMonoBehaviour<ArtMeshGroupSetup>.Instance().OpenGroupSelectionListWindowFor(vTubeModel);
    }

    /// <summary>
    /// Like SetUpLayerGroupsForItemModel, this only hands the item's model to the sound trigger
    /// setup window.
    /// </summary>
    public void SetUpParameterSoundTriggersForItemModel(SceneItem modelItem)
    {
        if (modelItem == null || WindowActive)
        {
            return;
        }

        VTubeStudioModel vTubeModel = modelItem.GetVTubeStudioModel();
        if (vTubeModel == null)
        {
            return;
        }

        SingletonMonoBehaviour<ParameterSoundTriggerSetup>.Instance().OpenParameterSoundTriggerListWindowFor(vTubeModel);
    }

    /// <summary>
    /// <see cref="showWindowForResult_PinArtMeshExclusion(VTubeStudioModel)"/>, 
    /// <see cref="showWindowForResult_ItemPinCausesDelete(VTubeStudioModel)"/>, 
    /// </summary>
    private void initializeWindowBasedOnModel(ArtMeshDataAddType newDataType, VTubeStudioModel model, Executor_ArtMeshSelectionRequest.APIArtMeshSelectionRequestData? apiData = null)
    {
        // Central setup for every list mode. It records the model and mode, clears all state
        // dictionaries, builds one entry per drawable from the saved JSON, and shows the window.
        // apiData is read only for APIRequestCustom and must then be set, because apiData.Value is
        // read.
        if (model == null || WindowActive)
        {
            return;
        }

        vtsModel = model;
        CurrentDataType = newDataType;

        // The config window is hidden for every mode here, including the two that are handed to
        // other windows below.
        ConfigWindowBase.Hide();

        // Wipe pre-existing dictionaries

        artMeshDataItems.Clear();

        // The dictionaries are cleared before the loop below fills them with Dictionary.Add, which
        // throws on a key left over from the last list.
        artMeshesOnOff.Clear();
        artMeshesOnOffInitial.Clear();

        artMeshesValue.Clear();
        artMeshesValueInitial.Clear();

        artMeshesMultiplyScreen.Clear();
        artMeshesMultiplyScreenInitial.Clear();

        // Populate all applicable dictionaries but leave them empty if not applicable to the current type/state
        List<string> listToCheck = null;
        // Each mode fills only the sources it needs; the helper methods fall back to defaults when
        // a source is left null.
        Dictionary<string, float> valueDictionary = null;
        Dictionary<string, Tuple<Color, Color>> colorsValueDictionary = null;

        // Defer to another window
        if (CurrentDataType == ArtMeshDataAddType.ArtMeshGroup)
        {
            // Group setup has its own window, so this method resets its own state, disposes any
            // old request, and returns without opening the multi-selection list.
            VTubeStudioModel vTSModel = vtsModel;
            WindowActive = false;
            vtsModel = null;

            artmeshInclusionRequest?.Dispose();

            SingletonMonoBehaviour<ArtMeshGroupSetup>.Instance().OpenGroupSelectionListWindowFor(vTSModel);
            return;
        }
        else if (CurrentDataType == ArtMeshDataAddType.ParameterSoundTriggers)
        {
            // Sound trigger setup is also handed off, with the same reset as the group branch
            // above.
            VTubeStudioModel vTSModel = vtsModel;
            WindowActive = false;
            vtsModel = null;

            artmeshInclusionRequest?.Dispose();

            SingletonMonoBehaviour<ParameterSoundTriggerSetup>.Instance().OpenParameterSoundTriggerListWindowFor(vTSModel);
            return;
        }

        ///////////////////////////
        // Columns

        artmeshInclusionRequest = new MultiSelectionWindowRequest();
        // AllowedItems is set to -1 for every mode.
        artmeshInclusionRequest.AllowedItems = -1;
        artmeshInclusionRequest.ShowHelp = true;
        artmeshInclusionRequest.ShowFreezeModelButton = true;
        // The sort order follows the mode: for example, pin exclusion puts unchecked (excluded)
        // ArtMeshes first, while pin delete puts checked ones first.
        artmeshInclusionRequest.ReSortMode = getReSortModeForCurrentType();

        artmeshInclusionRequest.HelpString = getHelpForCurrentType();
        artmeshInclusionRequest.ExplanationString = getExplanationForCurrentType();

        // API requests may override the OK check and the texts; the explanation and help are
        // replaced only when the request supplies non-blank text.
        if (CurrentDataType == ArtMeshDataAddType.APIRequestCustom)
        {
            var apiRequestData = apiData.Value;
            // With RequestedCount 3, OK is allowed only when exactly 3 entries are on, so 2 or 4
            // are rejected; with RequestedCount 0 or less, any count from 1 upward passes.
            artmeshInclusionRequest.OkCheckFunction = (textContent, allItemCount, activeItemCount) =>
            {
                if (apiRequestData.RequestedCount > 0)
                {
                    return activeItemCount == apiRequestData.RequestedCount;
                }

                return activeItemCount >= 1;
            };

            if (!string.IsNullOrWhiteSpace(apiRequestData.ListText))
            {
                artmeshInclusionRequest.ExplanationString = apiRequestData.ListText;
            }

            if (!string.IsNullOrWhiteSpace(apiRequestData.ListHelp))
            {
                artmeshInclusionRequest.HelpString = apiRequestData.ListHelp;
            }
        }

        // Load the lists/dictionaries for each function's data behind the artmeshes
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                // Stored JSON lists are read as "currently on" values and then inverted in the
                // loop below; see getActiveForCurrentType for how each mode maps stored data to
                // the checkbox.
                listToCheck = vtsModel.ModelJSON.ArtMeshDetails.ArtMeshesExcludedFromPinning;
                break;
            case ArtMeshDataAddType.ItemPinCausesDelete:
                listToCheck = vtsModel.ModelJSON.ArtMeshDetails.ArtMeshesThatDeleteItemsOnDrop;
                break;
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                // Lighting uses values, not toggles, so the list is empty; only multipliers saved
                // in the JSON are loaded, and any ArtMesh missing from them gets 1.
                listToCheck = new List<string>();
                valueDictionary = vtsModel.ModelJSON.ArtMeshDetails.ArtMeshSceneLightingMultipliers.ToDictionary(tuple => tuple.ID, tuple => tuple.Value);
                break;
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                // ArtMeshes that already have a color override are the ones shown as on for this
                // mode.
                listToCheck = vtsModel.ColorMultiplyScreenOverrides.Keys.ToList();
                colorsValueDictionary = vtsModel.ColorMultiplyScreenOverrides;
                break;
            case ArtMeshDataAddType.APIRequestCustom:
                // The list holds every drawable not named in InitialOnArtMeshes, and its entries
                // end up unchecked. For drawables A, B and C with InitialOnArtMeshes [B], the list
                // is [A, C], so only B starts checked. ArtMeshRequest replaces a null array with
                // an empty one because Except throws on null.
                listToCheck = vtsModel.Live2DModel.Drawables.
                    Select(x => x.Id).
                    Except(apiData.Value.InitialOnArtMeshes).
                    ToList();
                break;
        }

        // Only the color mode gets the top button, which colors a whole ArtMesh group at once, and
        // the delete button, which turns all entries off.
        if (CurrentDataType == ArtMeshDataAddType.CustomizeMultiplyScreenColor)
        {
            artmeshInclusionRequest.TopButtonText = StringHelper.SizePercent(L.GetString("artm_grp_from_group"), 89);
            artmeshInclusionRequest.ShowTopButton = true;
            artmeshInclusionRequest.TopButtonHasCancel = false;
            artmeshInclusionRequest.MainTopButtonClickedCallback = clickedSetFromArtMeshGroup;

            artmeshInclusionRequest.DeleteButtonCallback = clickedDeleteInMainList;
            artmeshInclusionRequest.DeleteButtonUseCleanIcon = true;
        }

        // Build the main window list's items
        foreach (var artMesh in vtsModel.Live2DModel.Drawables)
        {
            // currentlyOn is inverted for the entry and both on/off dictionaries. The helper
            // inverts too for the delete and color modes, so there a checkbox is on exactly when
            // the ArtMesh is in the stored list.
            bool currentlyOn = getActiveForCurrentType(listToCheck, artMesh.Id);
            // Only lighting reads a real value here; every other mode gets default(float), which
            // is 0.
            float currentValue = getValueForCurrentType(valueDictionary, artMesh.Id, 1f);

            // If the ArtMesh has no override, the neutral pair is used: white multiply and black
            // screen.
            var colorTuple = getColorsForCurrentType(colorsValueDictionary, artMesh.Id,
                Color.white, Color.black);

            MultiSelectionItemData item = artmeshInclusionRequest.AddNewItemWithIDFromBuilder()
                .SetRequestType(getRequestTypeForCurrentType())
                .SetInfoType(MultiSelectionRequestUIInfoType.Eye)
                .SetMinValue(0)
                .SetMaxValue(1)
                .SetInitialValue(currentValue)
                .SetCurrentValue(currentValue)
                .SetDefaultValue(1)
                .SetFirstLine(artMesh.Id)
                .SetSecondLine(string.Empty)
                .SetGenericData(artMesh)
                .SetInitiallyOn(!currentlyOn);

            // Drawable IDs are used as dictionary keys, so two drawables with the same ID would
            // make Add throw.
            artMeshDataItems.Add(artMesh.Id, new Tuple<CubismDrawable, MultiSelectionItemData>(artMesh, item));

            artMeshesOnOff.Add(artMesh.Id, !currentlyOn);
            artMeshesOnOffInitial.Add(artMesh.Id, !currentlyOn);

            artMeshesValue.Add(artMesh.Id, currentValue);
            artMeshesValueInitial.Add(artMesh.Id, currentValue);

            // Both color dictionaries start with the same tuple. Edits later replace the current
            // entry with a new tuple and never change the stored one, so the initial snapshot
            // keeps the opening colors.
            artMeshesMultiplyScreen.Add(artMesh.Id, colorTuple);
            artMeshesMultiplyScreenInitial.Add(artMesh.Id, colorTuple);

            // DestroyImmediate removes the old component at once. With Destroy the old component
            // would stay until the end of the frame, next to the one added below, and GetComponent
            // could return either of them.
            var alreadyExisting = artMesh.GetComponent<ArtMeshIdentification>();
            if (alreadyExisting != null)
            {
                DestroyImmediate(alreadyExisting);
            }

            artMesh.gameObject.AddComponent<ArtMeshIdentification>();
        }

        // Open the window
        lastSelectedArtMeshID = string.Empty;
        // The filter state is reset before showing, and WindowActive is raised only after the
        // window is up, so Update starts its hover check once the list exists.
        multiSelectionWindow.ShowForResult(artmeshInclusionRequest);

        warnAboutRecoloring();
        WindowActive = true;
    }

    /// <summary>
    /// Color mode warns the user when the list opens; no other mode shows this message.
    /// </summary>
    private void warnAboutRecoloring()
    {
        if (CurrentDataType == ArtMeshDataAddType.CustomizeMultiplyScreenColor)
        {
            InfoWindow.Instance().ShowInfo(L.GetString("change_color_warning"), null, true);
        }
    }
    #endregion

    #region Set stuff up

    /// <summary>
    /// Lighting mode returns the saved multiplier, or defaultValue when none is saved; every other
    /// mode returns 0 whatever the inputs are.
    /// </summary>
    private float getValueForCurrentType(Dictionary<string, float> values, string id, float defaultValue)
    {
        if (CurrentDataType == ArtMeshDataAddType.CustomizeLightingOverlay && values != null)
        {
            if (values.TryGetValue(id, out float value))
            {
                return value;
            }

            return defaultValue;
        }

        return default;
    }

    /// <summary>
    /// Lighting overlay is the only mode that edits a slider value; the others, and any unlisted
    /// mode, use on/off checkboxes.
    /// </summary>
    private MultiSelectionRequestUIEntryType getRequestTypeForCurrentType()
    {
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                return MultiSelectionRequestUIEntryType.OnOff;
            case ArtMeshDataAddType.ItemPinCausesDelete:
                return MultiSelectionRequestUIEntryType.OnOff;
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                return MultiSelectionRequestUIEntryType.Value;
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                return MultiSelectionRequestUIEntryType.OnOff;
            case ArtMeshDataAddType.APIRequestCustom:
                return MultiSelectionRequestUIEntryType.OnOff;
        }

        return MultiSelectionRequestUIEntryType.OnOff;
    }

    /// <summary>
    /// Returns whether the ArtMesh counts as active, and the caller stores the opposite as the
    /// checkbox state. Pin exclusion: listed means excluded, so unchecked. Pin delete and color:
    /// listed means checked. Lighting: always unchecked. API: the list holds drawables that were
    /// not requested as on, so a listed one is unchecked.
    /// </summary>
    private bool getActiveForCurrentType(List<string> selectedArtMeshes, string id)
    {
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                return selectedArtMeshes.Contains(id);
            case ArtMeshDataAddType.ItemPinCausesDelete:
                return !selectedArtMeshes.Contains(id);
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                return true;
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                return !selectedArtMeshes.Contains(id);
            case ArtMeshDataAddType.APIRequestCustom:
                return selectedArtMeshes.Contains(id);
        }

        return selectedArtMeshes.Contains(id);
    }

    /// <summary>
    /// Panel "pin area exclusion" -> uncheck artmeshes that can not be used to pin anything to.
    /// Panel "pin item deleting" -> uncheck artmeshes that dont delete items when an item is dropped on that mesh.
    /// </summary>
    public MultiSelectionRequestSortMode getReSortModeForCurrentType()
    {
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                return MultiSelectionRequestSortMode.ReSortInactiveOnTop;
            case ArtMeshDataAddType.ItemPinCausesDelete:
                return MultiSelectionRequestSortMode.ReSortActiveOnTop;
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                return MultiSelectionRequestSortMode.ReSortNonDefaultValueOnTop;
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                return MultiSelectionRequestSortMode.ReSortActiveOnTop;
            case ArtMeshDataAddType.APIRequestCustom:
                return MultiSelectionRequestSortMode.ReSortActiveOnTop;
        }

        return MultiSelectionRequestSortMode.ReSortInactiveOnTop;
    }
    #endregion

    #region Getting texts

    /// <summary>
    /// Only color mode looks up stored colors; in every other case, and for ArtMeshes without an
    /// override, the given defaults are returned.
    /// </summary>
    private Tuple<Color, Color> getColorsForCurrentType(Dictionary<string, Tuple<Color, Color>> colors, string id,
        Color defaultMultiply, Color defaultScreen)
    {
        if (CurrentDataType == ArtMeshDataAddType.CustomizeMultiplyScreenColor && colors != null)
        {
            if (colors.TryGetValue(id, out var tuple))
            {
                return tuple;
            }

            return new Tuple<Color, Color>(defaultMultiply, defaultScreen);
        }

        return new Tuple<Color, Color>(defaultMultiply, defaultScreen);
    }

    /// <summary>
    /// This adds information for the user about which parameter is currently being set,
    /// and is added below the item list in the window UI.
    /// </summary>
    public string getHelpForCurrentType()
    {
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                return L.GetString("artm_fa_pin_excludes_help");
            case ArtMeshDataAddType.ItemPinCausesDelete:
                return L.GetString("artm_fa_pin_delete_x_help");
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                return L.GetString("artm_fa_pin_lighting_help");
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                return L.GetString("artm_fa_pin_screen_multiply_help");
            case ArtMeshDataAddType.APIRequestCustom:
                return L.GetString("artm_fa_custom_api_expl");
        }

        return "-";
    }

    /// <summary>
    /// This is also information for the user, but contains how to use the entries in the <see cref="MultiSelectionWindow"/>.
    /// </summary>
    public string getExplanationForCurrentType()
    {
        switch (CurrentDataType)
        {
            case ArtMeshDataAddType.ItemPinExclcusion:
                return L.GetString("artm_fa_pin_excludes_expl");
            case ArtMeshDataAddType.ItemPinCausesDelete:
                return L.GetString("artm_fa_pin_delete_x_expl");
            case ArtMeshDataAddType.CustomizeLightingOverlay:
                return L.GetString("artm_fa_pin_lighting_expl");
            case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                return L.GetString("artm_fa_pin_screen_multiply_expl");
            case ArtMeshDataAddType.APIRequestCustom:
                return L.GetString("artm_fa_custom_api_expl");
        }

        return "-";
    }
    #endregion

    /// <summary>
    /// Rebuilds the current mode's JSON data from either the edited dictionaries or the initial
    /// snapshot. It is called with saveToDisk false after every edit as a live preview, with the
    /// current state on success, and with resetToInitialState on cancel; the last two also write to
    /// disk. API requests store nothing.
    /// </summary>
    private void saveCurrentArtMeshFunctionalityData(bool saveToDisk, bool resetToInitialState, bool hideWindowAfter)
    {
        if (CurrentDataType == ArtMeshDataAddType.APIRequestCustom)
        {
            return;
        }

        if (vtsModel != null && vtsModel.ModelJSON != null)
        {
            ModelDefinitionJSON json = vtsModel.ModelJSON;

            switch (CurrentDataType)
            {
                case ArtMeshDataAddType.ItemPinExclcusion:
                    // The list is rebuilt each time, so ArtMeshes turned back on drop out of it;
                    // entries that are off (unchecked) are the excluded ones.
                    json.ArtMeshDetails.ArtMeshesExcludedFromPinning = new List<string>();

                    var dictionaryToUse = resetToInitialState ? artMeshesOnOffInitial : artMeshesOnOff;
                    foreach (var kvp in dictionaryToUse)
                    {
                        if (kvp.Value == false) // off
                        {
                            json.ArtMeshDetails.ArtMeshesExcludedFromPinning.Add(kvp.Key);
                        }
                    }
                    break;
                case ArtMeshDataAddType.ItemPinCausesDelete:
                    // Only checked entries are written, because a checked entry here means
                    // dropping an item on that ArtMesh deletes the item.
                    json.ArtMeshDetails.ArtMeshesThatDeleteItemsOnDrop = new List<string>();

                    dictionaryToUse = resetToInitialState ? artMeshesOnOffInitial : artMeshesOnOff;
                    foreach (var kvp in dictionaryToUse)
                    {
                        if (kvp.Value)
                        {
                            json.ArtMeshDetails.ArtMeshesThatDeleteItemsOnDrop.Add(kvp.Key);
                        }
                    }

                    break;
                case ArtMeshDataAddType.CustomizeLightingOverlay:
                    json.ArtMeshDetails.ArtMeshSceneLightingMultipliers = new List<StringFloatTuple>();

                    var valueDictionaryToUse = resetToInitialState ? artMeshesValueInitial : artMeshesValue;
                    foreach (var kvp in valueDictionaryToUse)
                    {
                        // Values within 0.0001 of 1 are left out as neutral: 0.5 is stored, while
                        // 1.00005 is not.
                        if (!kvp.Value.FloatEquals(1f, 0.0001f))
                        {
                            json.ArtMeshDetails.ArtMeshSceneLightingMultipliers.Add(new StringFloatTuple(kvp.Key, kvp.Value));
                        }
                    }

                    // The runtime lookup is rebuilt from the JSON list, so the change applies to
                    // the model right away.
                    vtsModel.LightingMultipliers = vtsModel.ModelJSON.ArtMeshDetails.ArtMeshSceneLightingMultipliers.
                        ToDictionary(tuple => tuple.ID, tuple => tuple.Value);
                    break;
                case ArtMeshDataAddType.CustomizeMultiplyScreenColor:
                    json.ArtMeshDetails.ArtMeshMultiplyAndScreenColors = new List<StringStringTuple>();
                    vtsModel.ColorMultiplyScreenOverrides = new Dictionary<string, Tuple<Color, Color>>();

                    // This maps each ID to its drawable, so the loop can recolor every ArtMesh,
                    // including ones that are switched off.
                    var artMeshDictionary = vtsModel.Live2DModel.Drawables.
                        ToDictionary(x => x.Id, x => x);

                    // The dictionary "-UseInitial" is the one that is given when the window
                    // is closed/cancelled.
                    var isOnOffDictUseInitial = resetToInitialState ? artMeshesOnOffInitial : artMeshesOnOff;
                    foreach (var kvp in isOnOffDictUseInitial)
                    {
                        Tuple<Color, Color> colors = null;
                        if (resetToInitialState)
                        {
                            // On reset only the opening colors are used; otherwise the edited
                            // colors are used, falling back to the opening ones when an ID has no
                            // edited entry.
                            artMeshesMultiplyScreenInitial.TryGetValue(kvp.Key, out colors);
                        }
                        else
                        {
                            if (!artMeshesMultiplyScreen.TryGetValue(kvp.Key, out colors))
                            {
                                artMeshesMultiplyScreenInitial.TryGetValue(kvp.Key, out colors);
                            }
                        }

                        if (kvp.Value == true && colors != null) // is on
                        {
                            // Colors are stored as two RGBA hex strings joined by "|", multiply
                            // first and screen second.
                            string htmlMultiply = ColorUtility.ToHtmlStringRGBA(colors.Item1);
                            string htmlScreen = ColorUtility.ToHtmlStringRGBA(colors.Item2);

                            vtsModel.ColorMultiplyScreenOverrides.Add(kvp.Key, colors);
                            json.ArtMeshDetails.ArtMeshMultiplyAndScreenColors.
                                Add(new StringStringTuple(kvp.Key, $"{htmlMultiply}|{htmlScreen}"));
                        }

                        var artMesh = artMeshDictionary[kvp.Key];
                        // On ArtMeshes get their stored colors back; off ArtMeshes get null for
                        // both tints, which clears them.
                        if (kvp.Value == true) // Apply colors to the artmesh
                        {
                            setMultiplyScreenColorForArtMesh(artMesh, colors.Item1, PerArtMeshColorTintType.Multiply);
                            setMultiplyScreenColorForArtMesh(artMesh, colors.Item2, PerArtMeshColorTintType.Screen);
                        }
                        else // Reset an ArtMesh to no colors
                        {
                            setMultiplyScreenColorForArtMesh(artMesh, null, PerArtMeshColorTintType.Multiply);
                            setMultiplyScreenColorForArtMesh(artMesh, null, PerArtMeshColorTintType.Screen);
                        }
                    }

                    break;
            }

            if (saveToDisk)
            {
                ModelLoader.SaveModel(vtsModel.ModelJSON);
            }
        }

        // The main config window comes back only for the main model; for an item model the pin
        // settings are reopened in openPerItemSettingsFor instead.
        if (hideWindowAfter)
        {
            if (!currentModelIsItem)
            {
                ConfigWindowBase.Show();
            }
        }
    }

    /// <summary>
    /// Removes <see cref="ArtMeshIdentification"/> components on every artmesh on the model to avoid getting an unintential ArtMesh,
    /// and reopens the <see cref="ConfigWindowController"/>.
    /// </summary>
    private void removeArtMeshIdentificationObjects()
    {
        // These markers are added in initializeWindowBasedOnModel and removed when the list
        // closes, so that ArtMeshes are not left marked once editing ends.
        if (vtsModel != null && vtsModel.Live2DModel != null)
        {
            foreach (CubismDrawable cubismDrawable in vtsModel.Live2DModel.Drawables)
            {
                var identification = cubismDrawable.GetComponent<ArtMeshIdentification>();
                if (identification != null)
                {
                    Destroy(identification);
                }
            }
        }

        // API requests do not come from the config window, so it is not shown again for them.
        if (!currentModelIsItem)
        {
            if (CurrentDataType != ArtMeshDataAddType.APIRequestCustom)
            {
                ConfigWindowBase.Show();
            }
        }
    }

    /// <summary>
    /// Plays a 'highlighted' animation on the ArtMesh.
    /// <see cref="ArtMeshIdentification.PlayAnimation"/>, <see cref="VTubeStudioModelController.PlayArtMeshClickedAnimation(CubismDrawable)"/>
    /// </summary>
    private void showArtMesh(CubismDrawable artMesh)
    {
        // Nothing is played when no list is open or the drawable lacks the marker component added
        // when the list was built.
        if (artMesh != null && vtsModel != null && WindowActive)
        {
            var identification = artMesh.GetComponent<ArtMeshIdentification>();
            if (identification != null)
            {
                identification.PlayAnimation();
            }
        }
    }

    /// <summary>
    /// Runs every frame while a list is open on desktop. It raycasts the model under the mouse,
    /// highlights the topmost relevant ArtMesh and shows its name, and on a short click narrows the
    /// list to the ArtMeshes under the pointer; a click on empty space clears the filter.
    /// </summary>
    private void checkIfMousePointerOverModel()
    {
        if (vtsModel == null || WindowActive == false)
        {
            return;
        }

        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        List<CubismRaycastHit> anyArtMeshHits = new List<CubismRaycastHit>();
        List<CubismRaycastHit> artMeshesToCheck = new List<CubismRaycastHit>();
        anyArtMeshHits = vtsModel.Raycast(Live2DRaycastType.AllArtMeshes);

        // In pin exclusion mode only checked, pinnable ArtMeshes are highlighted, matching where
        // items can be pinned; in other modes every hit counts.
        if (CurrentDataType == ArtMeshDataAddType.ItemPinExclcusion)
        {
            /*  unchecked ones can not be pinned to  */
            artMeshesToCheck = anyArtMeshHits.
                Where(hit => hit.Drawable != null && artMeshesOnOff[hit.Drawable.name]).
                ToList();
        }
        else
        {
            /*  check any artmesh (checked or unchecked) */
            artMeshesToCheck = anyArtMeshHits.
                Where(hit => hit.Drawable != null).
                ToList();
        }

        bool clickCounts = false;
        // A click counts only on the frame the button is released, and only if the release is
        // within CLICK_DELTA_PIXELS of the press. A press at (100,100) released at (120,115) is 25
        // px away and counts; released at (130,140), it is 50 px away and is ignored as a drag.
        if (!clickStarted)
        {
            clickStarted = Input.GetMouseButton(0);
            if (clickStarted)
            {
                clickStartedPosition.x = Input.mousePosition.x;
                clickStartedPosition.y = Input.mousePosition.y;
            }
        }
        else
        {
            clickStarted = Input.GetMouseButton(0);
            if (!clickStarted)
            {
                // Check within the click delta
                Vector2 upTacticalPosition = new Vector2(clickStartedPosition.x - Input.mousePosition.x,
                    clickStartedPosition.y - Input.mousePosition.y);
                if (upTacticalPosition.magnitude <= CLICK_DELTA_PIXELS)
                {
                    clickCounts = true;
                }
            }
        }

        var hasAnyClickToCheck = anyArtMeshHits.HasItems();
        var hasArtMeshesToCheck = artMeshesToCheck.HasItems();

        if (hasAnyClickToCheck)
        {
            //  Check if any UI object is overlapping
            if (ModelTransformController.CheckIfOnUI().Item2 >= 2)
            {
                return;
            }
            
            // Send ID being hovered for filtering to the UI
            List<string> listWithArtMesh;

            if (hasArtMeshesToCheck)
            {
                // The last hit in the raycast result is the one that gets highlighted and named.
                CubismRaycastHit artMeshToCheck = artMeshesToCheck.Last();
                var identification = artMeshToCheck.Drawable.gameObject.GetComponent<ArtMeshIdentification>();
                string drawableName = artMeshToCheck.Drawable.name;

                if (PlatformHelper.IsDesktop)
                {
                    infoBar.ShowOnBar(drawableName, 0.1f);
                }

                // Highlight
                if (identification != null)
                {
                    identification.SetTintTime(1.4f); 
                }
            }

            // The filter uses every ArtMesh under the pointer, not just the highlighted one, so
            // overlapping ArtMeshes all stay visible in the list.
            listWithArtMesh = anyArtMeshHits.
                Select(hit => hit.Drawable.Id).
                ToList();

            if (clickCounts)
            {
                multiSelectionWindow.ApplyFilterExact(listWithArtMesh);
                return;
            }
        }
        else if (clickCounts && ModelTransformController.CheckIfOnUI().Item2 <= 2)
        {
            lastSelectedArtMeshID = string.Empty;
            multiSelectionWindow.ApplyFilter(string.Empty);
        }
    }

    /// <summary>
    /// The order of the entries sets the index that OnItemSelectionEventOver receives: 0 groups, 1
    /// sound triggers, 2 pin exclusion, 3 pin delete, 4 lighting and 5 colors. Index 6 exists only
    /// when the platform check below passes.
    /// </summary>
    public void ShowArtMeshDataAdderActionList()
    {
        var list = new List<ItemSelectionWindowEntry>();

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("artm_grp_set_up_groups"),
            selectable = true,
            cachedIcon = Icon_ArtMeshGroups,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("sfx_conf_param_sound_trigger"),
            selectable = true,
            cachedIcon = Icon_ParameterSoundTriggers,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("artm_fa_pin_excludes_list"),
            selectable = true,
            cachedIcon = Icon_PinExclusion,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("artm_fa_pin_delete_x_list"),
            selectable = true,
            cachedIcon = Icon_PinCausesDelete,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("artm_fa_pin_lighting_list"),
            selectable = true,
            cachedIcon = Icon_LightingOverlay,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        list.Add(new ItemSelectionWindowEntry
        {
            title = L.GetString("artm_fa_pin_screen_multiply_list"),
            selectable = true,
            cachedIcon = Icon_MultiplyScreenColor,
            addLeftIconSpace = true,
            wrapping = true,
            cachedIconRemoveBackground = true
        });

        if (PlatformHelper.SupportsSteam)
        {
            list.Add(new ItemSelectionWindowEntry
            {
                title = L.GetString("vnet_custom_param_interpolate_m"),
                selectable = true,
                cachedIcon = Icon_VNetInterpolation,
                addLeftIconSpace = true,
                wrapping = true,
                cachedIconRemoveBackground = true
            });
        }

        string windowText = L.GetString("select_what_to_do_general");

        // The result comes back through OnItemSelectionEventOver under ArtMeshDataAdderEventID.
        SelectionWindow.ShowForResult(ArtMeshDataAdderEventID, windowText, list, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Checks if the <paramref name="typeToCheck"/> matches the current <see cref="CurrentDataType"/>, and
    /// if the current <see cref="MultiSelectionWindow"/> is active, and returns a List of ArtMesh IDs
    /// if there are any in the Window and the state is currently in <see cref="CurrentDataType"/>.
    /// </summary>
    /// <param name="returnActiveArtMeshes"><c>true</c> to return only enabled/checked artmeshes, <c>false</c> to get the ones that are unchecked/disabled in the state</param>
    /// <returns><c>null</c> if the data requested is not the same as what currently used </returns>
    public List<string> GetActiveArtMeshesIfWindowActive(ArtMeshDataAddType typeToCheck, bool returnActiveArtMeshes)
    {
        // Returns null when no list is open, no model is set, or another mode is being edited, so
        // callers can tell "not editing this" apart from an empty result.
        if (!WindowActive || vtsModel == null || CurrentDataType != typeToCheck)
        {
            return null;
        }

        List<string> artMeshList = new List<string>();
        foreach (var kvp in artMeshesOnOff)
        {
            if (kvp.Value == returnActiveArtMeshes)
            {
                artMeshList.Add(kvp.Key);
            }
        }

        return artMeshList;
    }

    /// <summary>
    /// Opens an API-driven selection on the main model. It returns false without doing anything if
    /// a list is already open or no model is loaded, and the request's delegate is stored for
    /// sendAPI.
    /// </summary>
    public bool ArtMeshRequest(Executor_ArtMeshSelectionRequest.APIArtMeshSelectionRequestData requestData)
    {
        if (WindowActive || mainVTSModel == null)
        {
            return false;
        }

        // Except in initializeWindowBasedOnModel needs a non-null sequence, so a missing array is
        // treated as "none initially on".
        if (requestData.InitialOnArtMeshes == null)
        {
            requestData.InitialOnArtMeshes = new string[0];
        }

        apiResponseDelegate = requestData.ResponseDelegate;

        currentModelIsItem = false;
        initializeWindowBasedOnModel(ArtMeshDataAddType.APIRequestCustom, mainVTSModel, requestData);

        return true;
    }

    #region Results

    /// <summary>
    /// Events with other IDs are ignored, as are cancelled selections; the indices match the entry
    /// order in ShowArtMeshDataAdderActionList.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(ArtMeshDataAdderEventID))
        {
            if (success)
            {
                switch (selectedID)
                {
                    case 0: // Set up ArtMesh groups
                        showWindowForResult_SetUpArtMeshGroups(mainVTSModel);
                        break;
                    case 1: // Set up ParameterSoundTriggers
                        showWindowForResult_SetUpParameterSoundTriggers(mainVTSModel);
                        break;
                    case 2: // Exclude pinning to these ArtMeshes
                        showWindowForResult_PinArtMeshExclusion(mainVTSModel);                        
                        break;
                    case 3: // Any item delete when dropped here
                        showWindowForResult_ItemPinCausesDelete(mainVTSModel);
                        break;
                    case 4: // Exclude from lighting overlay
                        showWindowForResult_ExcludeFromLightingOverlay(mainVTSModel);
                        break;
                    case 5: // Customize multiply/screen
                        showWindowForResult_CustomizeMultiplyScreenColor(mainVTSModel);
                        break;
                    case 6: // VNet parameter interpolation
                        VNetCustomization.ShowWindowForResult_CustomizeVNetParamInterpolation();
                        break;
                }                
            }
        }
    }
    #endregion

    #region UI listeners

    /// <summary>
    /// The model has been loaded, <c>null</c> if there is no model.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // The menu button is shown only while a model is loaded.
        mainVTSModel = loadedModel;
        bool hasModel = mainVTSModel != null;
        ButtonGameObject.SetActive(hasModel);
    }

    /// <summary>
    /// The just removed item where the user has opened this window from, we should close the window.
    /// </summary>
    public void ItemLoadedUnloaded(SceneItem item, ItemController.ItemAction action)
    {
        // Items without info and VNet items are ignored.
        if (item == null || item.ItemInfo == null)
        {
            return;
        }

        if (item.IsAnyVNet())
        {
            return;
        }

        // This applies only while a list is open for an item model, and only when the removed
        // Live2D item is that model; the open list is then cancelled.
        if (WindowActive && currentModelIsItem && item.ItemInfo.AssetType == ItemAssetType.Live2D && action == ItemController.ItemAction.Removed)
        {
            VTubeStudioModel vtsModelRemoved = item.GetVTubeStudioModel();
            if (vtsModelRemoved != null && vtsModelRemoved == vtsModel)
            {
                MultiSelectionWindow.GetInstance().CancelClicked();
            }
        }
    }

    #region UI results from item selection window
    /// <summary>
    /// Handles events from the open list, and only for the current request's entries. Done and
    /// cancel save, remove the markers, answer any API request, and reset state. Toggles and value
    /// changes update the current dictionaries and refresh the JSON without writing to disk.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        if (vtsModel == null)
        {
            return;
        }

        if (artmeshInclusionRequest != null && artmeshInclusionRequest.TryGetData(id, out MultiSelectionItemData data))
        {
            switch (interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    // Saving and removing the markers must run before vtsModel is set to null
                    // below, because both read it.
                    saveCurrentArtMeshFunctionalityData(true, false, true);
                    removeArtMeshIdentificationObjects();

                    sendAPI(true);

                    artMeshDataItems.Clear();
                    artmeshInclusionRequest.Dispose();
                    WindowActive = false;
                    vtsModel = null;

                    // For an item model, its pin settings are reopened once the list has closed.
                    if (currentModelIsItem && currentlyConfiguringSceneItem != null)
                    {
                        SceneItem item = currentlyConfiguringSceneItem;
                        openPerItemSettingsFor(item);
                    }

                    currentModelIsItem = false;
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    // Cancel writes the initial snapshot back into the JSON and the tints, and
                    // saves it to disk, which undoes the live previews.
                    saveCurrentArtMeshFunctionalityData(true, true, true);
                    removeArtMeshIdentificationObjects();

                    sendAPI(false);

                    artMeshDataItems.Clear();
                    artmeshInclusionRequest.Dispose();
                    WindowActive = false;
                    vtsModel = null;

                    if (currentModelIsItem && currentlyConfiguringSceneItem != null)
                    {
                        SceneItem item = currentlyConfiguringSceneItem;
                        openPerItemSettingsFor(item);
                    }

                    currentModelIsItem = false;
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
                    // FirstLine holds the ArtMesh ID set when the list was built, so it works as
                    // the dictionary key.
                    artMeshesOnOff[data.FirstLine] = data.CurrentlyOn;
                    saveCurrentArtMeshFunctionalityData(false, false, false);

                    // In color mode, turning an entry on opens the multiply picker, and turning it
                    // off clears its tints.
                    showColorSelectorsIfCurrentDataTypeMatches(data);

                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
                    showColorSelectorsIfCurrentDataTypeMatches(data);
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
                    artMeshesValue[data.FirstLine] = data.CurrentValue;
                    saveCurrentArtMeshFunctionalityData(false, false, false);
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
                    CubismDrawable artMesh = (CubismDrawable)data.GenericData;
                    showArtMesh(artMesh);
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
                    break;
            }
        }
    }

    /// <summary>
    /// Reopens an item's pin settings after the list closes. It waits one frame, then waits up to
    /// 1300 ms for the multi-selection window to report ready; if the wait times out, it does
    /// nothing. The item is checked again after the waits because it may have been removed in the
    /// meantime.
    /// </summary>
    private async void openPerItemSettingsFor(SceneItem currentlyConfiguringSceneItem)
    {
        SceneItem item = currentlyConfiguringSceneItem;
        currentlyConfiguringSceneItem = null;

        if (item == null || item.ItemInfo == null || item.RemovalTriggered())
        {
            return;
        }

        await SingletonMonoBehaviour<AsyncHelper>.Instance().WaitOneFrameAsync();

        Task windowReadyTask = MultiSelectionWindow.GetInstance().WaitUntilReady();
        if (await Task.WhenAny(windowReadyTask, Task.Delay(1300)) == windowReadyTask)
        {
            await SingletonMonoBehaviour<AsyncHelper>.Instance().WaitOneFrameAsync();
            await windowReadyTask;

            if (item != null && item.ItemInfo != null && !item.RemovalTriggered())
            {
                SingletonMonoBehaviour<ItemPinSettings>.Instance().ShowConfigForItem(item);
            }
        }
    }

    /// <summary>
    /// Only API requests on desktop report back; every entry goes into either the on array or the
    /// off array. The delegate is cleared in every case, so a request is answered at most once.
    /// </summary>
    private void sendAPI(bool success)
    {
        if (PlatformHelper.IsDesktop && CurrentDataType == ArtMeshDataAddType.APIRequestCustom)
        {
            if (apiResponseDelegate != null)
            {
                List<string> on = new List<string>();
                List<string> off = new List<string>();

                foreach (var kvp in artMeshesOnOff)
                {
                    if (kvp.Value)
                    {
                        on.Add(kvp.Key);
                    }
                    else
                    {
                        off.Add(kvp.Key);
                    }
                }

                apiResponseDelegate(success, on.ToArray(), off.ToArray());
            }
        }

        apiResponseDelegate = null;
    }

    /// <summary>
    /// Starts the per-ArtMesh color flow: a checked entry opens the multiply picker, and confirming
    /// it opens the screen picker in the color-picker handler below. The ArtMesh is kept in
    /// currentColorCustomizationArtMesh for those callbacks.
    /// </summary>
    private void showColorSelectorsIfCurrentDataTypeMatches(MultiSelectionItemData data)
    {
        // Multiply + screen color window
        if (CurrentDataType == ArtMeshDataAddType.CustomizeMultiplyScreenColor)
        {
            if (fromGroupSelection)
            {
                return;
            }

            currentColorCustomizationArtMesh = (CubismDrawable)data.GenericData;

            Tuple<Color, Color> tuple = new Tuple<Color, Color>(Color.white, Color.black);
            // The starting colors come from the edited dictionary, or from the opening snapshot if
            // the ID has no edited entry.
            if (!artMeshesMultiplyScreen.TryGetValue(currentColorCustomizationArtMesh.Id, out tuple))
            {
                artMeshesMultiplyScreenInitial.TryGetValue(currentColorCustomizationArtMesh.Id, out tuple);
            }

            if (data.CurrentlyOn == true) // toggled on
            {
                colorRequestMultiply = new GenericColorSelectionRequest();
                colorRequestMultiply.InitialColor = tuple.Item1;
                colorRequestMultiply.OnSide = true;
                colorRequestMultiply.TopText = L.GetString("multiply_general");
                colorRequestMultiply.AllowCancel = false;
                colorRequestMultiply.PreviousColor = lastMultiplyColor;
                colorRequestMultiply.PasteButtonText = L.GetString("paste_last_multiply_color");
                colorRequestMultiply.IncludeAlpha = true;
                colorRequestMultiply.Dispatch();
            }
            else
            {
                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, null, PerArtMeshColorTintType.Multiply);
                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, null, PerArtMeshColorTintType.Screen);
            }
        }
    }

    /// <summary>
    /// Color picker events for the single-ArtMesh flow. New colors are applied live as they change;
    /// confirming multiply records it as the last multiply color and opens the screen picker, and
    /// confirming screen records the last screen color. Events are ignored unless a color-mode list
    /// is open.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, GenericColorSelectionWindowInteractionType type, Color color)
    {
        if (!WindowActive || CurrentDataType != ArtMeshDataAddType.CustomizeMultiplyScreenColor)
        {
            return;
        }

        if (colorRequestMultiply != null && GenericColorSelectionRequest.IsThis(colorRequestMultiply, id))
        {

            if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
            {
                lastMultiplyColor = color;

                Tuple<Color, Color> tuple = new Tuple<Color, Color>(Color.white, Color.black);
                if (!artMeshesMultiplyScreen.TryGetValue(currentColorCustomizationArtMesh.Id, out tuple))
                {
                    artMeshesMultiplyScreenInitial.TryGetValue(currentColorCustomizationArtMesh.Id, out tuple);
                }

                colorRequestScreen = new GenericColorSelectionRequest();
                colorRequestScreen.InitialColor = tuple.Item2;
                colorRequestScreen.OnSide = true;
                colorRequestScreen.TopText = L.GetString("screen_general");
                colorRequestScreen.AllowCancel = false;
                colorRequestScreen.PreviousColor = lastScreenColor;
                colorRequestScreen.PasteButtonText = L.GetString("paste_last_screen_color");
                colorRequestScreen.Dispatch();

                // The multiply color is applied after the screen picker is dispatched.
                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, color, PerArtMeshColorTintType.Multiply);
            }
            else if (type == GenericColorSelectionWindowInteractionType.Window_New_Color)
            {
                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, color, PerArtMeshColorTintType.Multiply);
            }
        }
        else if (colorRequestScreen != null && GenericColorSelectionRequest.IsThis(colorRequestScreen, id))
        {
            if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
            {
                lastScreenColor = color;

                string htmlMultiply = ColorUtility.ToHtmlStringRGB(lastMultiplyColor);
                string htmlScreen = ColorUtility.ToHtmlStringRGB(lastScreenColor);

                Debug.Log($"[ArtMeshDataAdder] Selected color for ArtMesh \"{currentColorCustomizationArtMesh.Id}\". " +
                    $"Multiply: #{htmlMultiply}, Screen: #{htmlScreen}");

                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, color, PerArtMeshColorTintType.Screen);
            }
            else if (type == GenericColorSelectionWindowInteractionType.Window_New_Color)
            {
                setMultiplyScreenColorForArtMesh(currentColorCustomizationArtMesh, color, PerArtMeshColorTintType.Screen);
            }
        }
    }

    /// <summary>
    /// Applies one tint to an ArtMesh and records it in the edited dictionary, keeping the other
    /// half of the pair. A null color clears the tint and is stored as the neutral value: white for
    /// multiply, black for screen. ArtMeshes without an ArtMeshColorTint component are left
    /// unchanged and not recorded.
    /// </summary>
    private void setMultiplyScreenColorForArtMesh(CubismDrawable artMesh, Color? color, PerArtMeshColorTintType colorType)
    {
        if (artMesh != null)
        {
            var component = artMesh.GetComponent<ArtMeshColorTint>();
            if (component != null)
            {
                component.SetMultiplyOrScreen(color, colorType, 0f);

                if (!artMeshesMultiplyScreen.ContainsKey(artMesh.Id))
                {
                    artMeshesMultiplyScreen.Add(artMesh.Id, new Tuple<Color, Color>(Color.white, Color.black));
                }

                var tuple = artMeshesMultiplyScreen[artMesh.Id];

                if (colorType == PerArtMeshColorTintType.Multiply)
                {
                    artMeshesMultiplyScreen[artMesh.Id] = new Tuple<Color, Color>(color.HasValue ? color.Value : Color.white, tuple.Item2);
                }
                else if (colorType == PerArtMeshColorTintType.Screen)
                {
                    artMeshesMultiplyScreen[artMesh.Id] = new Tuple<Color, Color>(tuple.Item1, color.HasValue ? color.Value : Color.black);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// If the model has no ArtMesh groups, an info window is shown instead of the group picker.
    /// </summary>
    private void clickedSetFromArtMeshGroup()
    {
        if (SingletonMonoBehaviour<ArtMeshGroupSetup>.Instance().GetArtMeshGroupCount(vtsModel) <= 0)
        {
            InfoWindow.Instance().ShowInfo(L.GetString("artm_grp_no_groups") + "\n\n" + L.GetString("artm_grp_main_help_info"), "https://docs.example/wiki/ArtMesh-Groups", false);
            return;
        }

        SingletonMonoBehaviour<ArtMeshGroupSetup>.Instance().SelectArtMeshGroup(vtsModel, groupSelectionDone);
    }

    /// <summary>
    /// If selection is cancelled, nothing happens; an invalid group is only logged; a group with no
    /// entries is reported to the user.
    /// </summary>
    private void groupSelectionDone(VTubeStudioModel model, bool success, ArtMeshGroup selectedGroup)
    {
        if (!success || model == null || selectedGroup == null)
        {
            if (success)
            {
                Debug.LogError($"[ArtMeshDataAdder] Selected layer group is invalid.");
            }
            return;
        }

        if (selectedGroup.Name == null || selectedGroup.ID == null || StringHelper.IsNullOrEmptyOrWhitespace(selectedGroup.ID))
        {
            Debug.LogError($"[ArtMeshDataAdder] Selected layer group has no name or ID.");
            return;
        }

        if (selectedGroup.Entries == null || selectedGroup.Entries.Count <= 0)
        {
            InfoWindow.Instance().ShowInfo(
                L.GetString("artm_grp_group_has_no_layers"),
                "https://docs.example/wiki/ArtMesh-Groups", false);
            return;
        }

        // The list is captured by the picker callbacks before it is filled below, so the callbacks
        // color whichever ArtMeshes the loop adds.
        List<CubismDrawable> artMeshesInGroup = new List<CubismDrawable>();
        GenericColorSelectionRequest multiplyColorSelection = new GenericColorSelectionRequest();
        multiplyColorSelection.ColorUpdateCallback = (type, color) =>
        {
            callback_GroupColorUpdate_Multiply(type, color, artMeshesInGroup, selectedGroup);
        };
        multiplyColorSelection.InitialColor = Color.white;
        multiplyColorSelection.OnSide = true;
        multiplyColorSelection.TopText = L.GetString("multiply_general");
        multiplyColorSelection.AllowCancel = false;
        multiplyColorSelection.PreviousColor = lastMultiplyColor;
        multiplyColorSelection.PasteButtonText = L.GetString("paste_last_multiply_color");
        multiplyColorSelection.IncludeAlpha = true;
        multiplyColorSelection.Dispatch();

        int totalSelected = 0;
        // IDs in the group that are not in the current list are skipped and not counted.
        foreach (string artMeshID in selectedGroup.Entries)
        {
            // The flag is raised around TurnOn so that any toggle event it raises does not open
            // the single-ArtMesh picker; finally lowers it again even if TurnOn throws.
            fromGroupSelection = true;
            try
            {
                if (artMeshDataItems.TryGetValue(artMeshID, out var tuple))
                {
                    totalSelected++;

                    CubismDrawable artMesh = tuple.Item1;
                    tuple.Item2.UIEntryItem.OnOffToggle.TurnOn();
                    // The on state is also set directly, so the save marks these ArtMeshes as on
                    // even if no toggle event arrives.
                    artMeshesOnOff[artMeshID] = true;

                    artMeshesInGroup.Add(artMesh);
                }
            }
            finally
            {
                fromGroupSelection = false;
            }
        }

        Debug.Log($"[ArtMeshDataAdder] Showing color selector for layer/ArtMesh group \"{selectedGroup.Name}\" (ID={selectedGroup.ID}) " +
            $"with {totalSelected} {(totalSelected == 1 ? "entry" : "entries")}.");
    }

    /// <summary>
    /// Applies each multiply color update to every ArtMesh in the group. Once multiply is
    /// confirmed, it stores the color and opens the screen picker, which carries the same group
    /// list.
    /// </summary>
    private void callback_GroupColorUpdate_Multiply(GenericColorSelectionWindowInteractionType type, Color color, 
        List<CubismDrawable> artMeshesInGroup, ArtMeshGroup group)
    {
        foreach (var drawable in artMeshesInGroup)
        {
            setMultiplyScreenColorForArtMesh(drawable, color, PerArtMeshColorTintType.Multiply);
        }

        if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
        {
            lastMultiplyColor = color;

            GenericColorSelectionRequest screenColorSelection = new GenericColorSelectionRequest();
            screenColorSelection.ColorUpdateCallback = (screenType, screenColor) =>
            {
                callback_GroupColorUpdate_Screen(screenType, screenColor, artMeshesInGroup, group);
            };
            screenColorSelection.InitialColor = Color.black;
            screenColorSelection.OnSide = true;
            screenColorSelection.TopText = L.GetString("screen_general");
            screenColorSelection.AllowCancel = false;
            screenColorSelection.PreviousColor = lastScreenColor;
            screenColorSelection.PasteButtonText = L.GetString("paste_last_screen_color");
            // The screen picker does not offer alpha, while the multiply picker does.
            screenColorSelection.IncludeAlpha = false;
            screenColorSelection.Dispatch();
        }
    }

    /// <summary>
    /// Applies each screen color update to the whole group, and on confirmation stores it as the
    /// last screen color.
    /// </summary>
    private void callback_GroupColorUpdate_Screen(GenericColorSelectionWindowInteractionType type, Color color,
        List<CubismDrawable> artMeshesInGroup, ArtMeshGroup group)
    {
        foreach (var drawable in artMeshesInGroup)
        {
            setMultiplyScreenColorForArtMesh(drawable, color, PerArtMeshColorTintType.Screen);
        }

        if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
        {
            lastScreenColor = color;

            string htmlMultiply = ColorUtility.ToHtmlStringRGB(lastMultiplyColor);
            string htmlScreen = ColorUtility.ToHtmlStringRGB(lastScreenColor);

            Debug.Log($"{LOG_TAG} Finished selecting color for ArtMesh group \"{group.Name}\" (ID={group.ID}). " +
                $"Entries: {group.Entries.Count}. " +
                $"Multiply: #{htmlMultiply}, Screen: #{htmlScreen}");
        }
    }

    /// <summary>
    /// The user is asked to confirm before every entry in the list is turned off.
    /// </summary>
    private void clickedDeleteInMainList()
    {
        Debug.Log($"[ArtMeshDataAdder] Asking if user wants to clear currently active items.");
        SingletonMonoBehaviour<YesNo>.Instance().Ask(decidedClearItems, L.GetString("g_reset_all_now"));
    }

    /// <summary>
    /// Entries without a toggle are skipped. Every remaining toggle is turned off, and only those
    /// that were on count as cleared; for example, 3 on out of 10 logs "Cleared 3 ... (total: 10)".
    /// </summary>
    private void decidedClearItems(YesNoResult result)
    {
        if (result == YesNoResult.Yes)
        {
            int clearedTotal = 0;
            int totalEntries = 0;
            foreach (var kvp in artMeshDataItems)
            {
                var item = kvp.Value.Item2;
                var toggle = item.UIEntryItem.OnOffToggle;
                if (toggle != null)
                {
                    bool wasOn = toggle.On;
                    totalEntries++;

                    if (wasOn)
                    {
                        clearedTotal++;
                    }

                    kvp.Value.Item2.UIEntryItem.OnOffToggle.TurnOff();
                }
            }

            Debug.Log($"{LOG_TAG} Cleared {clearedTotal} active list item{StringHelper.Plural(clearedTotal)} (total: {totalEntries}).");
        }
    }

    #endregion
    
}
