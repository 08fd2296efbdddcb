// The hotkeys/UI part of the start: the dialogs and shared windows first (the managers look them up), as UI objects
// with a RectTransform and CanvasGroup, the children their Start reads (the selection window's row template, the
// multi-selection window's drag list, second fill bar and freeze button animator, the image yes/no prompt's entry with
// its buttons and fade animator) and their OK/cancel buttons joined to their handlers (at the first frame the
// multi-selection window's graph area, row template and result event, and the colour window's answer); the
// circle buttons with the settings button; the settings window with its tabs (ids 0-3 as its switch orders them; each
// tab's scroll view holds its slider and the camera tab's radio groups one toggle per setting, all before the tab's
// Awake); controller input on the controller library's stand-in (its input manager starts disabled, as the selection
// manager enables it after 2.2 s), mouse input, the expression editor, the model transform, the model volume window,
// the hotkey manager joined to the model loader, and the widget controller with a template under its container; each
// tab's folder filter, the folder creator and the ArtMesh group editor; a widget prefab for each widget opener. The
// pieces that earlier parts' objects hold (general tab, long list widget prefab, on/off badge, a fill bar) come first:
// they take the place of the blanks the scene fill gave those objects.
#if HOTKEYS_READY // until the hotkeys/UI part compiles in the build
using System;
using System.Linq;
using System.Reflection;
using Lean.Gui;
using Rewired;
using Rewired.Data;
using UnityEngine.Events;
using UnityEngine.UI;
#endif
using UnityEngine;

public static partial class Program
{
    static partial void StartHotkeysUi()
    {
#if HOTKEYS_READY // until the hotkeys/UI part compiles in the build
        // The widget prefabs are assets: active themselves under an inactive holder, so only their copies run.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The long list widget comes first: it takes the place of the blank widget prefabs of earlier parts' objects, and
        // the scene fill gives it to the later ones (the item pin settings, the multi-selection rows); the other openers
        // get their own.
        HotkeysUiLongListWidgetPrefab(prefabs.transform);
        UnityEngine.Object.FindFirstObjectByType<ParameterSoundTriggerSetup>().ParamVeloWidgetPrefab = HotkeysUiParamVelocityWidgetPrefab(prefabs.transform);
        HotkeysUiOnce<TopOnOffIndicator>();
        HotkeysUiOnce<GenericFillBar>();
        HotkeysUiTab<ConfigTab_General>(0);
        // The pushdown's note template (kept asleep: each note shown is a woken copy) and default icon, as the scene holds them.
        InfoPushdown pushdown = HotkeysUiOnce<InfoPushdown>();
        pushdown.PushdownTemplate.SetActive(false);
        pushdown.PushdownTemplate.AddComponent<InfoPushdownEntry>();
        pushdown.Icons.Add(new InfoPushdownTypeIcon { PushdownIconTexture = new Texture2D(8, 8) });
        HotkeysUiOnce<LoadingWindow>();
        HotkeysUiOnce<InfoBar>(); // the bar that shows short notes (its animator and text as the scene fill gives them)
        CircleButtonController circleButtons = HotkeysUiOnce<CircleButtonController>();
        CreateWindow<ProgressWindow>();
        CreateWindow<ModelSendWindow>();
        ItemSelectionWindow selectionWindow = CreateWindow<ItemSelectionWindow>();
        selectionWindow.selectionButton.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        selectionWindow.cancelButton.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        selectionWindow.selectionButton.OnClick.AddListener(selectionWindow.window.TurnOff);
        selectionWindow.selectionButton.OnClick.AddListener(selectionWindow.SelectPressed);
        selectionWindow.cancelButton.OnClick.AddListener(selectionWindow.window.TurnOff);
        selectionWindow.cancelButton.OnClick.AddListener(selectionWindow.CancelPressed);
        HotkeysUiSelectionRow(selectionWindow.ItemListItemTemplate.transform);
        Transform listViewport = new GameObject("Viewport").transform;
        listViewport.SetParent(new GameObject("Scroll View").transform);
        selectionWindow.ItemListItemContainer.transform.SetParent(listViewport);
        new GameObject("All").AddComponent<LeanToggle>().transform.SetParent(selectionWindow.ItemTypeRadioButtonGroup.transform);
        YesNo yesNo = HotkeysUiOnce<YesNo>();
        selectionWindow.itemSelected.AddListener(yesNo.OnItemSelectionEventOver);
        GameObject yesNoEntry = HotkeysUiOnce<ImageYesNo>().EntryTemplate;
        ImageYesNoUIEntry entry = yesNoEntry.AddComponent<ImageYesNoUIEntry>();
        HotkeysUiPrefabParts(entry);
        HotkeysUiChild<LeanButton>(yesNoEntry.transform, "OK Button");
        HotkeysUiChild<LeanButton>(yesNoEntry.transform, "Cancel Button");
        yesNoEntry.AddComponent<HotkeysUiPrefabJoin>().Join = copy =>
        {
            ImageYesNoUIEntry shown = copy.GetComponent<ImageYesNoUIEntry>();
            copy.transform.Find("OK Button").GetComponent<LeanButton>().OnClick.AddListener(shown.ClickedOK);
            copy.transform.Find("Cancel Button").GetComponent<LeanButton>().OnClick.AddListener(shown.ClickedCancel);
        };
        RuntimeAnimatorController entryFade = new RuntimeAnimatorController();
        entryFade.AddState("Hidden", 0f);
        entryFade.AddState("Shown", 0.25f);
        entryFade.AddState("Hide", 0.25f, ScriptableObject.CreateInstance<ImageYesNoUIHideDone>());
        entryFade.AddTransition("Hidden", "Shown", "active", true);
        entryFade.AddTransition("Shown", "Hide", "active", false);
        entryFade.AddTransition("Hide", "Hidden");
        entry.EntryAnimator = yesNoEntry.AddComponent<Animator>();
        entry.EntryAnimator.runtimeAnimatorController = entryFade;
        TextInputRequest textInput = CreateWindow<TextInputRequest>();
        HotkeysUiButton(textInput.transform, "OK Button", () => textInput.ButtonClicked(true));
        textInput.CancelButton.AddComponent<LeanButton>().OnClick.AddListener(() => textInput.ButtonClicked(false));
        QuickInput quickInput = CreateWindow<QuickInput>();
        HotkeysUiButton(quickInput.transform, "OK Button", quickInput.ClickedButtonOK);
        HotkeysUiButton(quickInput.transform, "Cancel Button", quickInput.ClickedButtonCancel);
        DragList dragList = HotkeysUiOnce<DragList>();
        dragList.EntryTemplate.transform.SetParent(dragList.ListContentHolderTransform);
        dragList.ListContentHolderTransform.SetParent(dragList.ListRect.transform);
        MultiSelectionWindow multiSelection = CreateWindow<MultiSelectionWindow>();
        multiSelection.FillBarB = HotkeysUiOnce<GenericFillBar>();
        multiSelection.FreezeButton.AddComponent<Animator>();
        multiSelection.ItemListItemContainer.AddComponent<RectTransform>();
        HotkeysUiButton(multiSelection.transform, "OK Button", multiSelection.OKClicked);
        multiSelection.CancelButton.OnClick.AddListener(multiSelection.CancelClicked);
        multiSelection.NameEntryField.onValueChanged.AddListener(multiSelection.NameTextInputModified);
        AtFirstFrame(nameof(HotkeysUiSceneJoin), HotkeysUiSceneJoin);
        GenericColorSelectionWindow colorWindow = CreateWindow<GenericColorSelectionWindow>();
        HotkeysUiButton(colorWindow.transform, "OK Button", colorWindow.ClickedButtonOK);
        colorWindow.CancelButton.AddComponent<LeanButton>().OnClick.AddListener(colorWindow.ClickedButtonCancel);
        HotkeysUiOnce<UIBlurState>();

        ConfigTab_Camera cameraTab = HotkeysUiTab<ConfigTab_Camera>(1);
        HotkeysUiRadio(cameraTab.FaceMaskShowSettingsGroup, typeof(ConfigTab_Camera.FaceMaskShowSetting), cameraTab.FaceMaskSettingChanged);
        HotkeysUiRadio(cameraTab.CameraImageShowSettingsGroup, typeof(ConfigTab_Camera.CameraImageShowSetting), cameraTab.CameraImageShowSettingChanged);
        HotkeysUiRadio(cameraTab.ModelTrackingLostBehaviourSettingsGroup, typeof(TrackingLostBehaviour), cameraTab.ModelTrackingLostBehaviour);
        HotkeysUiModelTab();
        HotkeysUiModelConfigWindows();
        HotkeysUiHotkeysTab();
        HotkeysUiFolderFilters();
        HotkeysUiOnce<ArtMeshGroupSetup>(); // the ArtMesh group editor the ArtMesh action list opens
        HotkeysUiOnce<DoubleTapOverlayController>();
        ConfigWindowController settings = HotkeysUiOnce<ConfigWindowController>();
        settings.ConfigWindowSwitch.OnChangedState.AddListener(settings.TabSelected);
        HotkeysUiCircleButton(circleButtons, "Settings Button", settings.Show);
        CreateWindow<ControlsExplanation>().gameObject.AddComponent<LeanWindow>();

        InputManager inputManager = new GameObject("Rewired Input Manager").AddComponent<InputManager>();
        inputManager.enabled = false;
        HotkeysUiOnce<ControllerSelectionManager>().ReInputInputManager = inputManager;
        HotkeysUiOnce<ControllerSetup>().ReInputUserDataStore = new GameObject("Rewired User Data").AddComponent<UserDataStore_File>();
        HotkeysUiOnce<ControllerParamCalculator>().TextWidgetPrefab = HotkeysUiTextWidgetPrefab(prefabs.transform);
        HotkeysUiOnce<ControllerInputManager>();
        HotkeysUiOnce<MouseInput>();
        ExpressionEditorWindow expressionEditor = CreateWindow<ExpressionEditorWindow>();
        expressionEditor.NewExpressionTexture = expressionEditor.ExpressionOnOffTexture = expressionEditor.NewHotkeysForUnusedExpressionsTexture = new Texture2D(8, 8);
        HotkeysUiExpressionEditor(expressionEditor);
        expressionEditor.ParamEditorWidgetPrefab = HotkeysUiParamEditorWidgetPrefab(prefabs.transform);
        Create<TransformController>("ModelScaleTranslateRotate"); // the object the main model is loaded under
        CreateWindow<ModelVolumeConfig>();
        VisemeDebug visemes = HotkeysUiOnce<VisemeDebug>();
        visemes.visemeDebugImages = new RawImage[6];
        for (int i = 0; i < visemes.visemeDebugImages.Length; i++)
        {
            visemes.visemeDebugImages[i] = HotkeysUiChild<RawImage>(visemes.transform, "Viseme " + i);
        }

        HotkeyManager hotkeys = HotkeysUiOnce<HotkeyManager>();
        VTubeStudioModelLoader loader = UnityEngine.Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        if (loader != null)
        {
            loader.modelLoaded.AddListener(hotkeys.ModelLoaded);
        }
        HotkeysUiOnce<SoundHotkeyConfig>();
        GameObject widgets = new GameObject(nameof(WidgetController));
        widgets.SetActive(false);
        HotkeysUiChild<VTSWidget>(widgets.AddComponent<WidgetController>().WidgetContainer, "Widget Template");
        widgets.SetActive(true);
        Log("started WidgetController");
        Log("hotkeys: " + hotkeys.hotkeys.Count + " loaded; keys come through the raw key input stand-in");
#endif
    }

#if HOTKEYS_READY
    // The multi-selection window's result event as the scene joins it: to each window that asks it for a choice (once all
    // parts exist, at the first frame). Its animation preview's graph area and its row template come then too, each with
    // its own slider.
    static void HotkeysUiSceneJoin()
    {
        MultiSelectionWindow window = MultiSelectionWindow.GetInstance();
        GameObject graph = new GameObject(nameof(AnimationGraphArea));
        graph.SetActive(false);
        window.AnimationWindow.GraphArea = graph.AddComponent<AnimationGraphArea>();
        window.AnimationWindow.GraphArea.speedSlider = HotkeysUiSlider(graph.transform);
        graph.SetActive(true);
        HotkeysUiMultiSelectionRow(window);
        MultiSelectionWindow.UIEntryValueChangedEventType resultEvent = window.UIEntryValueChangedEvent;
        MonoBehaviour[] receivers = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (MonoBehaviour receiver in receivers)
        {
            MethodInfo received = receiver.GetType().GetMethod(nameof(IMultiSelectionWindowResultReceiver.MultiSelectWindowEvent), new[] { typeof(GenericRequestEventID), typeof(MultiSelectionRequestUIEntryInteraction) });
            if (received != null)
            {
                resultEvent.AddListener((UnityAction<GenericRequestEventID, MultiSelectionRequestUIEntryInteraction>)received.CreateDelegate(typeof(UnityAction<GenericRequestEventID, MultiSelectionRequestUIEntryInteraction>), receiver));
            }
        }
        // The colour window's answer, to each object that asks it for a colour.
        GenericColorSelectionWindow.ColorChangedEventType colorChanged = GenericColorSelectionWindow.GetInstance().ColorChangedEvent;
        foreach (IColorSelectionWindowResultReceiver receiver in receivers.OfType<IColorSelectionWindowResultReceiver>())
        {
            colorChanged.AddListener(receiver.MultiSelectWindowEvent);
        }
    }

    // A prefab's own listeners, which the engine joins to each copy's own parts: each copy joins itself when it wakes.
    sealed class HotkeysUiPrefabJoin : MonoBehaviour
    {
        public Action<GameObject> Join;

        void Awake()
        {
            Join(gameObject);
        }
    }

    static T HotkeysUiOnce<T>() where T : Component
    {
        return Create<T>();
    }

    static T HotkeysUiChild<T>(Transform parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.AddComponent<RectTransform>();
        child.transform.SetParent(parent);
        return child.AddComponent<T>();
    }

    // The parts of a prefab that the scene fill gave its component (new objects) become the prefab's children, so that
    // each copy has its own; the named ones stay outside (prefabs, scene objects).
    static void HotkeysUiPrefabParts(Component prefab, params string[] outside)
    {
        foreach (FieldInfo field in prefab.GetType().GetFields())
        {
            object part = field.GetValue(prefab);
            if (!outside.Contains(field.Name))
            {
                (part as GameObject ?? (part as Component)?.gameObject)?.transform.SetParent(prefab.transform);
            }
        }
    }

    // The multi-selection window's row prefab: an inactive template in the list, the parts it reads as its children (the
    // text input in an area of its own), and its toggle, which each copy joins to itself. Also its section title template.
    static void HotkeysUiMultiSelectionRow(MultiSelectionWindow window)
    {
        GameObject row = window.ListEntryTemplate;
        row.SetActive(false);
        row.transform.SetParent(window.ItemListItemContainer.transform);
        MultiSelectionItem rowItem = row.AddComponent<MultiSelectionItem>();
        HotkeysUiPrefabParts(rowItem, nameof(rowItem.LongListWidgetPrefab), nameof(rowItem.PreviewTextureBubblePrefab), nameof(rowItem.UICamera), nameof(rowItem.ScrollViewport), nameof(rowItem.Icon), nameof(rowItem.Slider));
        rowItem.Text_Input.transform.SetParent(HotkeysUiChild<RectTransform>(row.transform, "Text Input Area").transform);
        rowItem.Slider = HotkeysUiSlider(row.transform);
        // Its slider's values go to the window (outside the row: each copy keeps the listener); its colour selector and
        // its range selector's slider.
        rowItem.Slider.UseSliderDraggingEvent = true;
        rowItem.Slider.SliderValueChangedEvent.AddListener(window.ItemValueWasChangedCallback);
        HotkeysUiPrefabParts(rowItem.ColorSelectorGameObject.AddComponent<MultiSelectionColorEntry>());
        HotkeysUiChild<MinMaxSlider>(rowItem.GenericRangeSelector.transform, "Min Max Slider");
        rowItem.OnOffToggle.SetWithoutNotify(true); // on in the prefab: a row that starts off turns it off
        row.AddComponent<HotkeysUiPrefabJoin>().Join = copy =>
        {
            MultiSelectionItem shown = copy.GetComponent<MultiSelectionItem>();
            JoinToggle(shown.OnOffToggle, shown.ToggleOnOff);
        };
        // The section title template in the list, its parts as its children (its Awake drops its background and hides it).
        window.SectionTitleTemplate = HotkeysUiChild<MultiSelectionItemSectionDivider>(window.ItemListItemContainer.transform, "Section Title Template");
        HotkeysUiPrefabParts(window.SectionTitleTemplate);
    }

    // A window's own slider, counting from zero.
    static VTS.GenericSlider HotkeysUiSlider(Transform parent, int range = 1000)
    {
        VTS.GenericSlider slider = HotkeysUiChild<VTS.GenericSlider>(parent, "Slider");
        slider.SliderRange = range;
        slider.SliderRangeType = SliderType.StartingFromZero;
        return slider;
    }

    // A main menu circle button: a click closes the other menus and opens its window.
    static void HotkeysUiCircleButton(CircleButtonController circleButtons, string name, UnityAction open)
    {
        LeanButton button = HotkeysUiChild<LeanButton>(circleButtons.transform, name);
        circleButtons.AllCircleButtons.Add(button.gameObject);
        button.OnClick.AddListener(circleButtons.AnyCircleButtonClicked);
        button.OnClick.AddListener(open);
    }

    static void HotkeysUiButton(Transform window, string name, UnityAction clicked)
    {
        HotkeysUiChild<LeanButton>(window, name).OnClick.AddListener(clicked);
    }

    // The selection window's row: a button on its background, the title, subtitle, availability badge, tag and
    // active-tag texts on their backgrounds, the icon holder with its icon, the icon background and the right icon,
    // in the child order the window reads them by.
    static void HotkeysUiSelectionRow(Transform row)
    {
        HotkeysUiChild<Image>(row, "Background").gameObject.AddComponent<Button>();
        HotkeysUiChild<TMPro.TextMeshProUGUI>(row, "Title");
        HotkeysUiChild<TMPro.TextMeshProUGUI>(row, "Subtitle");
        foreach (string badge in new[] { "Availability", "Tag", "Active Tag" })
        {
            HotkeysUiChild<TMPro.TextMeshProUGUI>(HotkeysUiChild<Image>(row, badge).transform, badge + " Text");
        }
        HotkeysUiChild<RawImage>(HotkeysUiChild<RawImage>(row, "Icon Holder").transform, "Icon");
        HotkeysUiChild<RawImage>(row, "Icon Background");
        HotkeysUiChild<RawImage>(row, "Icon Right");
    }

    static T HotkeysUiTab<T>(int windowId) where T : ConfigWindowTab
    {
        GameObject tab = new GameObject(typeof(T).Name);
        tab.SetActive(false);
        tab.AddComponent<RectTransform>();
        tab.AddComponent<CanvasGroup>();
        tab.AddComponent<GraphicRaycaster>();
        T component = tab.AddComponent<T>();
        component.WindowID = windowId;
        HotkeysUiChild<Slider>(component.scrollPosition, "Scrollbar");
        tab.SetActive(true);
        Log("started " + typeof(T).Name);
        return component;
    }

    // One toggle per setting, in the setting's order; turning one on sets the setting to its index.
    static void HotkeysUiRadio(GameObject group, Type settings, UnityAction<int> settingChanged)
    {
        foreach (int id in Enum.GetValues(settings))
        {
            HotkeysUiChild<LeanToggle>(group.transform, Enum.GetName(settings, id)).OnOn.AddListener(() => settingChanged(id));
        }
    }
#endif

#if HOTKEYS_READY
    // The model tab as the scene holds it: the filtered-list note's text, the row template (its folder checkmark and
    // parameter mapping its own; the scene's objects it refers to stay outside), the model data item at the list's end.
    // Each change the tab reports is saved to the file of the model it configures.
    static void HotkeysUiModelTab()
    {
        ConfigTab_VTSModel tab = HotkeysUiTab<ConfigTab_VTSModel>(2);
        HotkeysUiChild<TMPro.TextMeshProUGUI>(tab.VTSConfigListFilteredIndicator.transform, "Text");
        ModelConfigItem item = HotkeysUiRowTemplate<ModelConfigItem>(tab.VTSConfigItemTemplate, tab.VTSConfigListContainer);
        item.folderCheck = HotkeysUiChild<UIFolderCheckmark>(item.transform, "Folder Check");
        item.paramMappingController = HotkeysUiChild<ParamMappingController>(item.transform, "Parameter Mapping");
        HotkeysUiPrefabParts(item, nameof(item.configTab), nameof(item.UICamera), nameof(item.converterController), nameof(item.ItemSelectionWindow), nameof(item.SpecialParams));
        tab.VTSConfigListModelMetaData.AddComponent<ModelMetaDataItem>();
        tab.currentModelConfigUpdatedEventIncludingModel.AddListener(model => VTubeStudioModelLoader.Instance().SaveModel(model.ModelJSON));
        UnityEngine.Object.FindFirstObjectByType<CustomParamsChangedBroadcast>().CustomParamsChanged.AddListener(tab.CustomParamsChanged);
        Create<AutoSetup>().filterInputField = tab.filterInputField; // its selection window and model tab are the scene's
    }

    // The hotkeys tab as the scene holds it, after the windows its rows open: the key recorder (its three key slots,
    // each with its text) and the gesture window. Then the filtered-list note's text and the row template (its folder
    // checkmark, its time fields' texts and its on/off button's image and text; the scene's objects it refers to stay
    // outside). Each change the tab reports is saved to the loaded model's file.
    static void HotkeysUiHotkeysTab()
    {
        RecordHotkeyWindow recorder = CreateWindow<RecordHotkeyWindow>();
        ClearableHotkeyUI[] keys = new ClearableHotkeyUI[3];
        for (int i = 0; i < keys.Length; i++)
        {
            keys[i] = HotkeysUiChild<ClearableHotkeyUI>(recorder.HotkeyUIHolder.transform, "HotkeyUI" + (i + 1));
            keys[i].KeyText = HotkeysUiChild<TMPro.TextMeshProUGUI>(keys[i].transform, "KeyText");
        }
        (recorder.HotkeyUI1, recorder.HotkeyUI2, recorder.HotkeyUI3) = (keys[0], keys[1], keys[2]);
        CreateWindow<GestureSelectionWindow>();
        ConfigTab_Hotkeys tab = HotkeysUiTab<ConfigTab_Hotkeys>(3);
        HotkeysUiChild<TMPro.TextMeshProUGUI>(tab.VTSHotkeyListFilteredIndicator.transform, "Text");
        HotkeyConfigItem item = HotkeysUiRowTemplate<HotkeyConfigItem>(tab.HotkeyConfigItemTemplate, tab.HotkeyConfigListContainer);
        item.folderCheck = HotkeysUiChild<UIFolderCheckmark>(item.transform, "Folder Check");
        item.fadeSecondsInput.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        item.deactivateAfterSecondsInput.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        item.hotkeyOnOffButton.AddComponent<RawImage>();
        HotkeysUiChild<TMPro.TextMeshProUGUI>(item.hotkeyOnOffButton.transform, "Text");
        HotkeysUiPrefabParts(item, nameof(item.hotkeyManager), nameof(item.recordHotkeyWindow), nameof(item.gestureWindow), nameof(item.vtsModelLoader), nameof(item.itemSceneWindow),
            nameof(item.itemController), nameof(item.UICamera), nameof(item.hotkeyTab), nameof(item.transformController), nameof(item.colorOverlay), nameof(item.backgroundLoader),
            nameof(item.itemSelectionWindow), nameof(item.infoWindow), nameof(item.PostProcessingUI), nameof(item.TwitchHotkeyTriggers), nameof(item.SoundHotkeyConfigWindow));
        // The eight on-screen hotkey buttons (each an animator with its image; a click names its number) and the row
        // template's selector for each number.
        for (int id = 1; id <= 8; id++)
        {
            int buttonId = id;
            Animator button = HotkeysUiChild<Animator>(tab.OnScreenButtonHotkeyCanvasGroup.transform, "On-Screen Button " + id);
            button.gameObject.AddComponent<RawImage>();
            button.gameObject.AddComponent<LeanButton>().OnClick.AddListener(() => tab.OnScreenButtonWithIdClicked(buttonId));
            tab.OnScreenButtonAnimators.Add(button);
            OnScreenHotkeySelectionButton selector = HotkeysUiChild<OnScreenHotkeySelectionButton>(item.transform, "On-Screen Button Selector " + id);
            selector.ButtonID = id;
            HotkeysUiPrefabParts(selector);
            item.hotkeyButtonSelectors.Add(selector);
        }
        tab.currentModelConfigUpdatedEvent.AddListener(() => VTubeStudioModelLoader.Instance().SaveModel(VTubeStudioModelLoader.GetMainModel().ModelJSON));
    }

    // A tab's row template: an inactive row in its list, with its rectangle, animator and row component.
    static T HotkeysUiRowTemplate<T>(GameObject row, GameObject list) where T : Component
    {
        row.SetActive(false);
        row.transform.SetParent(list.transform);
        row.AddComponent<RectTransform>();
        row.AddComponent<Animator>();
        return row.AddComponent<T>();
    }

    // The expression editor's icon cache and its list's four cell prefabs (assets: active themselves under an inactive
    // holder), each with its own view and the parts its SetData reads.
    static void HotkeysUiExpressionEditor(ExpressionEditorWindow editor)
    {
        HotkeysUiOnce<ExpressionEditorIconCache>();
        Transform cells = new GameObject("Expression Editor Cells").transform;
        cells.gameObject.SetActive(false);
        ExpressionParamView parameter = HotkeysUiChild<ExpressionParamView>(cells, "ExpressionItemPrefab");
        parameter.Slider = HotkeysUiSlider(parameter.transform);
        parameter.InfoButtonTooltip = HotkeysUiChild<VTS.SimpleTooltip>(parameter.transform, "Info Tooltip");
        parameter.LocalizationStatusIndicator = HotkeysUiChild<StatusIndicator>(parameter.transform, "Localization Status");
        HeaderView header = HotkeysUiChild<HeaderView>(cells, "HeaderItemPrefab");
        header.LocalizationStatusIndicator = HotkeysUiChild<StatusIndicator>(header.transform, "Localization Status");
        EnhancedUI.EnhancedScroller.EnhancedScrollerCellView[] views = { parameter, header, HotkeysUiChild<RattoAnimationView>(cells, "RatItemPrefab"), HotkeysUiChild<SpacerView>(cells, "SpacerItemPrefab") };
        foreach (EnhancedUI.EnhancedScroller.EnhancedScrollerCellView view in views)
        {
            HotkeysUiPrefabParts(view);
        }
        (editor.ExpressionItemPrefab, editor.HeaderItemPrefab, editor.RatItemPrefab, editor.SpacerItemPrefab) = (views[0], views[1], views[2], views[3]);
    }
#endif

#if HOTKEYS_READY
    // A widget prefab (an asset: active itself under the prefabs holder) whose own object is its main-script object and
    // carries the widget's script, as its openers read the script from the loaded widget; the widget's parts are its
    // children, so each opened copy has its own (the drag hint stays the widgets' shared one).
    static T HotkeysUiWidgetPrefab<T>(Transform prefabs, string name) where T : IVTSWidgetMainScript
    {
        VTSWidget widget = HotkeysUiChild<VTSWidget>(prefabs, name);
        UnityEngine.Object.DestroyImmediate(widget.WidgetMainScriptObject);
        widget.WidgetMainScriptObject = widget.gameObject;
        HotkeysUiPrefabParts(widget, nameof(VTSWidget.WidgetDragIndicator), nameof(VTSWidget.WidgetMainScriptObject));
        return widget.gameObject.AddComponent<T>();
    }

    // The long list widget (the ArtMesh list, the multi-selection rows' button lists, the item pin list): its save and
    // cancel buttons with their button data (text, blocker, image), its toggle, slider and search bar its own, and its
    // cell prefab (an asset beside it) with the texts, images and sliders a cell shows.
    static void HotkeysUiLongListWidgetPrefab(Transform prefabs)
    {
        LongListWidget list = HotkeysUiWidgetPrefab<LongListWidget>(prefabs, "Long List Widget");
        (LeanButtonData, GameObject) Button(string name)
        {
            LeanButton button = HotkeysUiChild<LeanButton>(list.transform, name);
            LeanButtonData data = button.gameObject.AddComponent<LeanButtonData>();
            data.Button = button;
            HotkeysUiPrefabParts(data, nameof(data.Button));
            return (data, button.gameObject);
        }
        (list.SaveButtonData, list.SaveButton) = Button("Save Button");
        (list.CancelButtonData, list.CancelButton) = Button("Cancel Button");
        list.GeneralToggle = HotkeysUiChild<LeanToggle>(list.transform, "Toggle");
        list.ListSlider = HotkeysUiSlider(list.transform);
        list.FilterBar = HotkeysUiChild<VTS.SearchBarReuse>(list.transform, "Search Bar");
        HotkeysUiPrefabParts(list.FilterBar);
        LongListSimpleTextCell_View cell = HotkeysUiChild<LongListSimpleTextCell_View>(prefabs, "Long List Cell");
        HotkeysUiPrefabParts(cell);
        list.SimpleCellViewPrefab = cell;
        HotkeysUiPrefabParts(list, nameof(list.SimpleCellViewPrefab));
    }

    // The parameter editor widget of the expression editor: its parts, and its localization line template (with its
    // texts, input and field images) under the lines' holder, and its add/remove line buttons with their image and button.
    static VTSWidget HotkeysUiParamEditorWidgetPrefab(Transform prefabs)
    {
        ParamEditorWidget editor = HotkeysUiWidgetPrefab<ParamEditorWidget>(prefabs, "Parameter Editor Widget");
        HotkeysUiPrefabParts(editor);
        editor.LocalizationLineTemplate.transform.SetParent(editor.LocalizationLineHolder.transform);
        HotkeysUiPrefabParts(editor.LocalizationLineTemplate.AddComponent<LocalizationLineUI>());
        foreach (GameObject button in new[] { editor.AddLocLineButton, editor.RemoveLocLineButton })
        {
            button.AddComponent<RawImage>();
            button.AddComponent<Button>();
        }
        return editor.GetComponent<VTSWidget>();
    }

    // The text widget (the controller's values): its controller text type, shown through its canvas group, with each
    // section its own, holding the section's texts.
    static VTSWidget HotkeysUiTextWidgetPrefab(Transform prefabs)
    {
        SimpleTextWidget text = HotkeysUiWidgetPrefab<SimpleTextWidget>(prefabs, "Text Widget");
        HotkeysUiPrefabParts(text);
        SimpleTextWidget_Controller controller = HotkeysUiChild<SimpleTextWidget_Controller>(text.transform, "Controller Text");
        foreach (FieldInfo section in typeof(SimpleTextWidget_Controller).GetFields().Where(field => field.FieldType == typeof(SimpleTextWidgetSection)))
        {
            SimpleTextWidgetSection made = HotkeysUiChild<SimpleTextWidgetSection>(controller.transform, section.Name);
            HotkeysUiPrefabParts(made);
            section.SetValue(controller, made);
        }
        HotkeysUiPrefabParts(controller);
        text.TextWidgetUIs.Add(controller);
        return text.GetComponent<VTSWidget>();
    }

    // The parameter velocity widget of the parameter sound trigger editor, with its texts, bars and canvas groups.
    static VTSWidget HotkeysUiParamVelocityWidgetPrefab(Transform prefabs)
    {
        ParameterVelocityWidget velocity = HotkeysUiWidgetPrefab<ParameterVelocityWidget>(prefabs, "Parameter Velocity Widget");
        HotkeysUiPrefabParts(velocity);
        return velocity.GetComponent<VTSWidget>();
    }

    // Each tab's folder filter (the model tab's of config items, the hotkeys tab's of hotkeys), with both tabs, whose
    // folder checkmarks it updates, and its quick folder list's holder with the button template in it (kept asleep by the
    // filter's Awake: each listed folder is a woken copy); and the folder creator a filter's "add or modify" opens.
    static void HotkeysUiFolderFilters()
    {
        ConfigTab_VTSModel modelTab = UnityEngine.Object.FindFirstObjectByType<ConfigTab_VTSModel>();
        ConfigTab_Hotkeys hotkeyTab = UnityEngine.Object.FindFirstObjectByType<ConfigTab_Hotkeys>();
        UIFolderFilter Filter(ConfigWindowTab tab, UIFolderFilterType type)
        {
            GameObject holder = new GameObject("Folder Filter");
            holder.SetActive(false);
            holder.AddComponent<RectTransform>();
            holder.transform.SetParent(tab.transform);
            UIFolderFilter filter = holder.AddComponent<UIFolderFilter>();
            (filter.FilterType, filter.ModelTab, filter.HotkeyTab) = (type, modelTab, hotkeyTab);
            filter.QuickFolderSelectionButtonHolder.SetParent(filter.transform);
            filter.FolderButtonTemplate = HotkeysUiChild<UIFolderEntryButton>(filter.QuickFolderSelectionButtonHolder, "Folder Button");
            HotkeysUiPrefabParts(filter.FolderButtonTemplate);
            holder.SetActive(true);
            return filter;
        }
        modelTab.FolderFilter = Filter(modelTab, UIFolderFilterType.ModelConfigItems);
        hotkeyTab.FolderFilter = Filter(hotkeyTab, UIFolderFilterType.Hotkeys);
        HotkeysUiOnce<UIFolderCreator>();
        DragList.Instance().ListRect.gameObject.AddComponent<Image>(); // the folder creator's drag list: its scroll area's image
    }

    // The model tab's physics and movement panels (each with its canvas group; the physics FPS group holds one toggle an
    // option, which shows the model's option; each movement slider's handle lies on its bar, narrower than it), the window that
    // copies another model's settings and the ArtMesh action list (it opens the sound-trigger list). The panels' changes
    // reach the tab, which saves the model; the loaded model reaches them all from the loader (models part).
    static void HotkeysUiModelConfigWindows()
    {
        VTubeStudioPhysicsConfig physics = CreateWindow<VTubeStudioPhysicsConfig>();
        foreach (string option in Enum.GetNames(typeof(VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption)))
        {
            HotkeysUiChild<LeanToggle>(physics.PhysicsFPSOptionSelectionGroup.transform, option);
        }
        ModelMovementConfig movement = CreateWindow<ModelMovementConfig>();
        foreach ((RectTransform bar, RectTransform handle) in new[] { (movement.barX, movement.sliderX), (movement.barY, movement.sliderY), (movement.barZ, movement.sliderZ) })
        {
            bar.sizeDelta = new Vector2(400f, 20f);
            handle.sizeDelta = new Vector2(20f, 20f);
            handle.SetParent(bar);
        }
        Create<ModelSetupCopy>();
        Create<ArtMeshDataAdder>();
    }
#endif
}
