#define USE_STEAMWORKS

using System.Collections.Generic;

using UnityEngine;

using Live2D.Cubism.Core;

#if USE_STEAMWORKS
using Steamworks;
#endif

using System;
using System.Linq;

public class ArtMeshLongListWidget : SingletonMonoBehaviour<ArtMeshLongListWidget>
{
    private const string ARTMESH_LIST_WIDGET_ID = "ArtMeshListWidget";
    private const float WIDGET_FADE_IN_OUT_TIME = 0.14f;
    public const int WIDGET_DEFAULT_SIZE_Y = 2300;

    public VTSWidget longListWidgetPrefab;

    private WidgetController widgetController;

    private VTubeStudioModel activeModel;
    private bool hasShownDragIndicator;
    private Vector2? lastArtMeshSelectionClosePosition;
    private LongListWidget mainScript;
    private Action<string, LongListSimpleTextCell_DataArtMesh, bool, VTubeStudioModel>
        callerProvidedArtMeshSelectedCallback;
    private Action savedCallback;
    private Action cancelledCallback;
    private Action helpClickedCallback;
    private Action<bool> userToggledCallback;
    private Func<LongListSimpleTextCell_Data, string> textToShowOnSliderCallack;
    private Func<LongListSimpleTextCell_Data, string> textToShowOnInfoBarCallback;
    private string customID;
    private bool toggleState;
    private bool showClickBlockerForMultiSelectionWindow;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        widgetController = WidgetController.Instance();
    }

    public bool IsLoaded()
    {
        return widgetController != null && widgetController.IsWidgetLoaded(ARTMESH_LIST_WIDGET_ID);
    }

    /// <summary>
    /// Close the list UI, don't save changes.
    /// 
    /// Released as public for special situations where we want to close the list
    /// and avoid its save/cancel callbacks AND the general UI done callback storm.
    /// </summary>
    public void CloseListNow()
    {
        mainScript = null;
        activeModel = null;
        customID = null;
        helpClickedCallback = null;
        MultiSelectionWindow.GetInstance().SetClickBlocker(false);

        if (widgetController.IsWidgetLoaded(ARTMESH_LIST_WIDGET_ID))
        {
            widgetController.DeleteWidget(ARTMESH_LIST_WIDGET_ID);
        }

        allListData.Clear();
        allListData_Filtered.Clear();
        callerProvidedArtMeshSelectedCallback = null;
        savedCallback = null;
        cancelledCallback = null;
        userToggledCallback = null;
        textToShowOnSliderCallack = null;
        textToShowOnInfoBarCallback = null;
    }


    public void ResetSavedPosition()
    {
        lastArtMeshSelectionClosePosition = null;
    }

    /// <param name="filterFunction">
    /// A `Action<string>` with the search term, and the callback is supposed to filter the list. No argument indicates the search bar is gone.
    /// </param>
    /// <param name="userSelectedLayerInList">
    /// A `Action<string, LongListSimpleTextCell_DataArtMesh, bool, VTubeStudioModel>` with a provided request ID, the selected data, if the layer was selected or deselected, and the model that provided the layer.
    /// </param>
    /// <param name="userSaved">
    /// A parameterless `Action` which is called when the user saved (presses the save button) the opened window.
    /// </param>
    /// <param name="userCancelled">
    /// A parameterless `Action` which is called when the user cancels (presses the cancel button) the opened window.
    /// </param>
    /// <param name="userToggled">
    /// A `Action<bool> which is called when the user toggles the toggle on the provided window.
    /// The first argument is the toggle state.
    /// This is only usable if the toggle is actually active and shown.
    /// </param>
    /// <param name="textToShowOnSlider">
    /// A `Func<LongListSimpleTextCell_Data, string>` which is called to show the bottom label on the slider when the user is selecting something.
    /// Hand in null to use the slider label provided in the data, or just hand in whitespace if you do not want to show a slider label.
    /// </param>
    /// <param name="textToShowOnInfoBar">
    /// A `Func<LongListSimpleTextCell_Data, string>` which is called to show the text under the slider when the user is selecting something.
    /// Hand in null to use the slider label provided in the data, or just hand in whitespace if you do not want to show info bar label.
    /// </param>
    /// <param name="specialSelected">
    /// The special layer type that is currently selected.
    /// For example: AlwaysFullyInFrontOfMainModel
    /// Set to null to indicate that no special layer types are selected.
    /// </param>
    /// <param name="initialPositionOverride">
    /// A `Vector2?` to move the UI to this position, and open it at this position.
    /// This has no reset.
    /// </param>
    /// <param name="updateSecondLineWithNonCachedOrder">
    /// A `bool`. If `true`, then the artmesh order (aka the layer order) for each line is updated with the drawables location based on `modelToShowLayersFor.ArtMeshOrders.GetArtMeshAtOrder(X, false)` every LateUpdate.
    /// So if a drawable has moved, it will also move first, since if it after all calls GetArtMeshAtOrder(X, false), then it will look inside the live drawable list (instead of a cached one).
    /// If `false`, then it performs no update.
    /// Attention: This update routing is expensive.
    /// </param>
    public void OpenListForModel(VTubeStudioModel modelToShowLayersFor, string requestID,
        bool allowDrag, bool allowCancel, bool allowClose, bool useGroups, bool allowMultiSelect,
        int initiallySelected,
        bool clickBlockMultiSelectionWindow,
        Action<string> filterFunction,
        string topText, string helpText, string helpUrl, Action helpCallback,
        Action<string, LongListSimpleTextCell_DataArtMesh, bool, VTubeStudioModel> userSelectedLayerInList,
        Action userSaved, Action userCancelled,
        Action<bool> userToggled, bool initialToggleState,
        Func<LongListSimpleTextCell_Data, string> textToShowOnSlider,
        Func<LongListSimpleTextCell_Data, string> textToShowOnInfoBar,
        List<SpecialWithinModelLayerType> specialLayersToAdd,
        SpecialWithinModelLayerType? specialSelected = null,
        Tuple<string, string> sliderMinMaxTextOverride = null,
        Vector2? initialPositionOverride = null,
        List<string> multiSelectActiveItems = null,
        bool updateSecondLineWithNonCachedOrder = false)
    {
        if (!Application.isPlaying)
        {
            // If the game is not running, don't show the 
            // window. This is true for example when the
            // app is paused in windows, and a file system
            // button is pressed.
            return;
        }

        customID = requestID;
        activeModel = modelToShowLayersFor;
        if (activeModel == null)
        {
            return;
        }

        bool showHelpButton = helpText != null && !StringHelper.IsNullOrEmptyOrWhitespace(helpText);
        helpText = showHelpButton ? helpText : String.Empty;
        helpUrl = helpUrl != null && !StringHelper.IsNullOrEmptyOrWhitespace(helpUrl) ? helpUrl : String.Empty;
        if (helpCallback != null)
        {
            showHelpButton = true;
            helpClickedCallback = helpCallback;
        }
        else
        {
            helpClickedCallback = null;
        }
        callerProvidedArtMeshSelectedCallback = userSelectedLayerInList;
        savedCallback = userSaved;
        cancelledCallback = userCancelled;
        userToggledCallback = userToggled;
        textToShowOnSliderCallack = textToShowOnSlider;
        textToShowOnInfoBarCallback = textToShowOnInfoBar;

        bool showSaveButton = savedCallback != null;
        bool allowGeneralToggle = userToggledCallback != null;
        toggleState = initialToggleState;

        if (initialPositionOverride.HasValue && initialPositionOverride.HasValue)
        {
            lastArtMeshSelectionClosePosition = initialPositionOverride.Value;
        }

        VTSWidgetStartOptions options = new VTSWidgetStartOptions()
        {
            FadeTime = WIDGET_FADE_IN_OUT_TIME,
            AllowDragging = allowDrag,
            InitialPosition = lastArtMeshSelectionClosePosition.HasValue ? lastArtMeshSelectionClosePosition.Value : new Vector2(100, 350),
            SizeOverridePixels = new Vector2(900, WIDGET_DEFAULT_SIZE_Y),
            WidgetID = ARTMESH_LIST_WIDGET_ID,
            WidgetPrefab = longListWidgetPrefab,
            Show_DragIndicator = !hasShownDragIndicator,
            Show_HelpButton = showHelpButton,
            Show_CloseButton = allowClose,
            Text_HelpWindow = helpText,
            URL_HelpWindow = helpUrl,
            Callback_HelpButton = helpClicked,
            Callback_CloseButton = closeClicked,
            Callback_WidgetInitialized = widgetInit,
            Callback_WidgetClosed = widgetDeleted
        };
        showClickBlockerForMultiSelectionWindow = clickBlockMultiSelectionWindow;
        VTSWidget theWidget = widgetController.LoadWidget(options);
        hasShownDragIndicator = true;
        if (theWidget == null)
        {
            return;
        }
        mainScript = (LongListWidget)theWidget.GetMainScript();

        allListData.Clear();
        allListData_Filtered.Clear();
        if (specialLayersToAdd != null && specialLayersToAdd.Contains(SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel))
        {
            LongListSimpleTextCell_DataArtMesh alwaysInFrontData = new LongListSimpleTextCell_DataArtMesh()
            {
                TextA = StringHelper.SizePercent(StringHelper.Arrow(Direction.Top, true, 100) + "  ", 102) + L.GetString("wip_sp_always_in_front_a"),
                TextB = L.GetString("wip_sp_always_in_front_b"),
                Number = -1,
                Selected = specialSelected.HasValue && specialSelected.Value == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel,
                ItemClickedEvent = artMeshSelectedCallback,
                Drawable = null,
                SpecialLayerType = SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel,
                TextToShowOnSlider = textToShowOnSliderCallack,
                TextToShowOnInfoBar = textToShowOnInfoBarCallback,
                UseColorIndicator = useGroups,
                ColorIndicatorColor = Color.white,
                TextColorIndicator = "?"
            };
            allListData.Add(SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel.ToString(), alwaysInFrontData);
            allListData_Filtered.Add(alwaysInFrontData);
        }

        LongListSimpleTextCell_DataArtMesh selectedArtMesh = null;
        List<CubismDrawable> orderedDrawables = modelToShowLayersFor.ArtMeshOrders.GetOrderedArtMeshList_CACHED();
        for (int i = orderedDrawables.Count - 1; i >= 0; i--)
        {
            CubismDrawable currentDrawable = orderedDrawables[i];
            bool isInitiallySelected = (i == initiallySelected);
            if (multiSelectActiveItems != null && multiSelectActiveItems.Contains(currentDrawable.Id))
            {
                isInitiallySelected = true;
            }

            LongListSimpleTextCell_DataArtMesh newCellData = new LongListSimpleTextCell_DataArtMesh()
            {
                TextA = StringHelper.SizePercent(String.Format("[{0}]", i).GetWithAlphaModified(0.81f), 76) + "  " + currentDrawable.Id,
                TextB = "",
                Number = i,
                Selected = isInitiallySelected,
                ItemClickedEvent = artMeshSelectedCallback,
                Drawable = currentDrawable,
                TextToShowOnSlider = textToShowOnSliderCallack,
                TextToShowOnInfoBar = textToShowOnInfoBarCallback,
                UseColorIndicator = useGroups,
                ColorIndicatorColor = Color.white,
                TextColorIndicator = "?",
                EveryFrameUpdateFunction = updateSecondLineWithNonCachedOrder ? updateSecondLineBasedOnNonCachedOrder : (Action<LongListSimpleTextCell_View>)null
            };

            if (selectedArtMesh == null)
            {
                if (isInitiallySelected)
                {
                    selectedArtMesh = newCellData;
                }
            }
            allListData.Add(currentDrawable.Id, newCellData);
            allListData_Filtered.Add(newCellData);
        }

        if (specialLayersToAdd != null && specialLayersToAdd.Contains(SpecialWithinModelLayerType.AlwaysFullyBehindMainModel))
        {
            LongListSimpleTextCell_DataArtMesh alwaysBehindData = new LongListSimpleTextCell_DataArtMesh()
            {
                TextA = StringHelper.SizePercent(StringHelper.Arrow(Direction.Bottom, true, 100) + "  ", 102) + L.GetString("wip_sp_always_behind_a"),
                TextB = L.GetString("wip_sp_always_behind_b"),
                Number = -2,
                Selected = specialSelected.HasValue && specialSelected.Value == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel,
                ItemClickedEvent = artMeshSelectedCallback,
                Drawable = null,
                SpecialLayerType = SpecialWithinModelLayerType.AlwaysFullyBehindMainModel,
                TextToShowOnSlider = textToShowOnSliderCallack,
                TextToShowOnInfoBar = textToShowOnInfoBarCallback,
                UseColorIndicator = useGroups,
                ColorIndicatorColor = Color.white,
                TextColorIndicator = "?"
            };

            allListData.Add(SpecialWithinModelLayerType.AlwaysFullyBehindMainModel.ToString(), alwaysBehindData);
            allListData_Filtered.Add(alwaysBehindData);
        }

        bool isLongPressAllowedCell = !allowMultiSelect;
        bool defaultClosedCellGroupItems = true;
        bool showSearchBar = true;
        string doneText = L.GetString("done_b_1");
        string generalToggleText = L.GetString("wip_item_general_vis_2");

        mainScript.SetInitialData(topText, doneText, null, allListData.Values.ToList(),
            filterFunction,
            showSaveButton ? saveClicked : (Action)null,
            allowCancel ? cancelClicked : (Action)null,
            saveCancelButtonActiveCallback,
            allowGeneralToggle ? generalToggleToggled : (Action<bool>)null,
            allowGeneralToggle ? toggleState : false,
            allowGeneralToggle ? generalToggleText : string.Empty,
            defaultClosedCellGroupItems,
            allowMultiSelect, isLongPressAllowedCell, showSearchBar,
            sliderMinMaxTextOverride != null && sliderMinMaxTextOverride.Item1 != null ? sliderMinMaxTextOverride.Item1 : "0",
            sliderMinMaxTextOverride != null && sliderMinMaxTextOverride.Item2 != null ? sliderMinMaxTextOverride.Item2 : (allListData.Count - 1).ToString());
    }

    private void updateSecondLineBasedOnNonCachedOrder(LongListSimpleTextCell_View cellView)
    {
        if (mainScript == null || cellView == null)
        {
            return;
        }

        LongListSimpleTextCell_Data cellData = cellView.GetData();
        int artMeshOrder = cellData == null ? -1 : cellData.Number;
        string artMeshAtOrder = activeModel.ArtMeshOrders.GetArtMeshAtOrder(artMeshOrder, false);
        string text = artMeshAtOrder == null || StringHelper.IsNullOrEmpty(artMeshAtOrder) ? string.Empty : StringHelper.SizePercent(artMeshAtOrder.GetWithAlphaModified(0.81f), 82);
        if (!cellView.TextB.text.Equals(text, StringComparison.InvariantCulture))
        {
            cellView.TextB.text = text;
        }
    }

    private void generalToggleToggled(bool newToggleState)
    {
        this.toggleState = newToggleState;
        userToggledCallback?.Invoke(newToggleState);
    }

    private void saveCancelButtonActiveCallback(List<LongListSimpleTextCell_Data> currentArtMeshList, LeanButtonData saveButtonData, LeanButtonData cancelButtonData)
    {
        saveButtonData.SetButtonActive(true);
        cancelButtonData.SetButtonActive(true);
    }

    private void saveClicked()
    {
        savedCallback?.Invoke();
        CloseListNow();
    }

    private void cancelClicked()
    {
        cancelledCallback?.Invoke();
        CloseListNow();
    }

    private void widgetInit(VTSWidget a)
    {
        MultiSelectionWindow.GetInstance().SetClickBlocker(showClickBlockerForMultiSelectionWindow);
    }

    private void widgetDeleted(VTSWidget a, Vector2 closePosition)
    {
        lastArtMeshSelectionClosePosition = closePosition;
    }

    private void helpClicked(VTSWidget a)
    {
        helpClickedCallback?.Invoke();
    }

    private void closeClicked(VTSWidget a)
    {
        cancelledCallback?.Invoke();
        CloseListNow();
    }

    public void artMeshSelectedCallback(LongListSimpleTextCell_Data clickedData, bool wasHighlight, List<LongListSimpleTextCell_Data> allData)
    {
        LongListSimpleTextCell_DataArtMesh clickedOn = (LongListSimpleTextCell_DataArtMesh) clickedData;
        int parseState = 1;
        foreach (LongListSimpleTextCell_Data cellData in allData)
        {
            bool isClickedData = cellData == clickedData;
            cellData.ColorIndicatorColor = parseState == 1 ? Colors.Color.LongListGroupA : Colors.Color.LongListGroupB;
            cellData.TextColorIndicator = parseState == 1 ? StringHelper.Arrow(Direction.Top, true, 122) : StringHelper.Arrow(Direction.Bottom, true, 122);
            if (isClickedData)
            {
                parseState = 2;
            }
        }
        callerProvidedArtMeshSelectedCallback?.Invoke(customID, clickedOn, wasHighlight, activeModel);
    }

    public void UpdateTopText(string newTopText)
    {
        mainScript.UpdateTopText(newTopText);
    }

    public SearchBarReuse GetSearchBar()
    {
        return mainScript?.GetSearchBar();
    }

    public void FilterArtMeshes(List<string> artMeshIDsToShow)
    {
        allListData_Filtered = allListData.Where(x => artMeshIDsToShow.Contains(x.Key)).Select(x => x.Value).ToList();
        mainScript?.UpdateActiveData(allListData_Filtered);
    }

    public int GetNumberOfShownArtMeshes()
    {
        return allListData_Filtered.Count();
    }

    public int GetNumberOfSelectedArtMeshes()
    {
        return allListData.Count(x => x.Value.Selected);
    }

    public void SetAllWithIDSelected(List<string> artMeshIDsToActivate, bool setSelectedOrDeselected)
    {
        if (artMeshIDsToActivate == null)
        {
            artMeshIDsToActivate = new List<string>();
        }

        artMeshIDsToActivate.Select(
            (string id) =>
            {
                LongListSimpleTextCell_Data foundData;
                if (!allListData.TryGetValue(id, out foundData))
                {
                    return null;
                }
                return foundData;
            }
            ).Where((x) => x != null).ToList().ForEach((y) => y.Selected = setSelectedOrDeselected);
        
        mainScript.UpdateViews();
    }

    public bool IsArtMeshSelected(CubismDrawable artMesh)
    {
        return artMesh != null && allListData.Values.Any(
            (LongListSimpleTextCell_Data x) =>
            {
                LongListSimpleTextCell_DataArtMesh artMData = x as LongListSimpleTextCell_DataArtMesh;
                return artMData != null && artMData.Drawable == artMesh && artMData.Selected;
            });
    }

    public class LongListSimpleTextCell_DataArtMesh : LongListSimpleTextCell_Data
    {
        public CubismDrawable Drawable;
        public SpecialWithinModelLayerType SpecialLayerType;
    }

    private Dictionary<string, LongListSimpleTextCell_Data> allListData = new Dictionary<string, LongListSimpleTextCell_Data>();
    private List<LongListSimpleTextCell_Data> allListData_Filtered = new List<LongListSimpleTextCell_Data>();
}
