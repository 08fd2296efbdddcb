// The hotkeys/UI part of the start: the dialogs and shared windows first (the managers look them up), the
// settings window with its four tabs (ids 0-3 as its switch orders them), controller input on the controller
// library's stand-in (its input manager starts disabled, as the selection manager enables it after 2.2 s),
// mouse input, the model transform, the hotkey manager joined to the model loader, and the widgets.
#if HOTKEYS_READY // until the hotkeys/UI part compiles in the build
using Rewired;
using Rewired.Data;
#endif
using UnityEngine;

public static partial class Program
{
    static partial void StartHotkeysUi()
    {
#if HOTKEYS_READY // until the hotkeys/UI part compiles in the build
        HotkeysUiOnce<InfoPushdown>();
        HotkeysUiOnce<LoadingWindow>();
        HotkeysUiOnce<ProgressWindow>();
        ItemSelectionWindow selectionWindow = HotkeysUiOnce<ItemSelectionWindow>();
        selectionWindow.selectionButton.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        selectionWindow.selectionButton.OnClick.AddListener(selectionWindow.SelectPressed);
        selectionWindow.cancelButton.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        Transform listViewport = new GameObject("Viewport").transform;
        listViewport.SetParent(new GameObject("Scroll View").transform);
        selectionWindow.ItemListItemContainer.transform.SetParent(listViewport);
        new GameObject("All").AddComponent<Lean.Gui.LeanToggle>().transform.SetParent(selectionWindow.ItemTypeRadioButtonGroup.transform);
        YesNo yesNo = HotkeysUiOnce<YesNo>();
        selectionWindow.itemSelected.AddListener(yesNo.OnItemSelectionEventOver);
        HotkeysUiOnce<ImageYesNo>();
        HotkeysUiOnce<TextInputRequest>();
        HotkeysUiOnce<QuickInput>();
        CreateWindow<MultiSelectionWindow>();
        HotkeysUiOnce<GenericColorSelectionWindow>();

        HotkeysUiTab<ConfigTab_General>(0);
        HotkeysUiTab<ConfigTab_Camera>(1);
        HotkeysUiTab<ConfigTab_VTSModel>(2);
        HotkeysUiTab<ConfigTab_Hotkeys>(3);
        HotkeysUiOnce<DoubleTapOverlayController>();
        HotkeysUiOnce<ConfigWindowController>();

        InputManager inputManager = new GameObject("Rewired Input Manager").AddComponent<InputManager>();
        inputManager.enabled = false;
        HotkeysUiOnce<ControllerSelectionManager>().ReInputInputManager = inputManager;
        HotkeysUiOnce<ControllerSetup>().ReInputUserDataStore = new GameObject("Rewired User Data").AddComponent<UserDataStore_File>();
        HotkeysUiOnce<ControllerParamCalculator>();
        HotkeysUiOnce<ControllerInputManager>();
        HotkeysUiOnce<MouseInput>();
        HotkeysUiOnce<TransformController>();

        HotkeyManager hotkeys = HotkeysUiOnce<HotkeyManager>();
        VTubeStudioModelLoader loader = Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        if (loader != null)
        {
            loader.modelLoaded.AddListener(hotkeys.ModelLoaded);
        }
        HotkeysUiOnce<SoundHotkeyConfig>();
        HotkeysUiOnce<WidgetController>();
        Log("hotkeys: " + hotkeys.hotkeys.Count + " loaded; keys come through the raw key input stand-in");
#endif
    }

#if HOTKEYS_READY
    static T HotkeysUiOnce<T>() where T : Component
    {
        return Create<T>();
    }

    static void HotkeysUiTab<T>(int windowId) where T : ConfigWindowTab
    {
        GameObject tab = new GameObject(typeof(T).Name);
        tab.AddComponent<CanvasGroup>();
        tab.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        tab.AddComponent<T>().WindowID = windowId;
        Log("started " + typeof(T).Name);
    }
#endif
}
