/*
 * Keeps the mouse-wheel scaling and rotation settings in static properties and lets the user edit
 * them in a window. Start loads the saved values through ConfigManager, clamps both speeds to the
 * shared 0–5 range, and on smartphones forces the defaults and destroys the settings button.
 * ShowConfig hides the main config window and builds a multi-selection window with two sections,
 * each holding a speed slider and an on/off toggle. Every callback writes its static property and
 * stores it in ConfigManager at once. Closing the window releases the request and shows the main
 * config window again.
 */
using System;

public class MouseScrollConfig : SingletonMonoBehaviour<MouseScrollConfig>
{
    // Log tag
    public const string LOG_TAG = "[MouseConfig]";

    /// <summary>
    /// Static, so they can be read without an instance; they keep these initial values until Start
    /// loads the saved ones.
    /// </summary>
    public static float ScrollSpeedScaling { get; private set; } = 1f;
    public static float ScrollSpeedRotating { get; private set; } = 1f;
    public static bool CenterCursorScaling { get; private set; } = false;
    public static bool CenterCursorRotating { get; private set; } = false;

    /// <summary>
    /// One range for both speeds: it clamps loaded values, bounds and defaults each slider, and
    /// clamps each callback value, with min 0, max 5 and default 1.
    /// </summary>
    private static MinMaxDefault scrollSpeedMinMaxDefault = new MinMaxDefault(0f, 5f, 1f);

    public const bool DEFAULT_SCALE_TOWARDS_CURSOR = false;
    public const bool DEFAULT_ROTATE_AROUND_CURSOR = false;

    /// <summary>
    /// Non-null only while the window is open; ShowConfig refuses to open a second window while it
    /// is set, and windowClosed clears it.
    /// </summary>
    private MultiSelectionWindowRequest mouseConfigRequest;
    private ConfigWindowController configWindowController;

    public UnityEngine.GameObject MouseScrollConfigButton;

    private void Awake()
    {
        InitializeSingleton(this);
    }
    private void Start()
    {
        configWindowController = ConfigWindowController.Instance();

        // Loading comes before logging so the log shows the loaded values rather than the initial
        // defaults.
        loadPreviousConfig();
        logConfig();
        
        if (PlatformHelper.IsSmartphone)
        {
            // Not available on phones -> delete button
            if (MouseScrollConfigButton != null)
            {
                UnityEngine.Object.Destroy(MouseScrollConfigButton);
                // Cleared after Destroy so the field never points at a destroyed object.
                MouseScrollConfigButton = null;
            }
        }
    }
    private void loadPreviousConfig()
    {
        // A missing key falls back to 1, and an out-of-range saved value is clamped, so a stored
        // 7.5 becomes 5 and a stored -2 becomes 0.
        ScrollSpeedScaling = ConfigManager.GetFloat(ConfigManager.C_MOUSE_SCROLL_SPEED_SCALING, scrollSpeedMinMaxDefault.Default).ClampBetween(scrollSpeedMinMaxDefault.Min, scrollSpeedMinMaxDefault.Max);
        ScrollSpeedRotating = ConfigManager.GetFloat(ConfigManager.C_MOUSE_SCROLL_SPEED_ROTATING, scrollSpeedMinMaxDefault.Default).ClampBetween(scrollSpeedMinMaxDefault.Min, scrollSpeedMinMaxDefault.Max);
        CenterCursorScaling = ConfigManager.GetBool(ConfigManager.C_MOUSE_SCROLL_SCALE_TOWARDS_CURSOR, DEFAULT_SCALE_TOWARDS_CURSOR);
        CenterCursorRotating = ConfigManager.GetBool(ConfigManager.C_MOUSE_SCROLL_ROTATE_AROUND_CURSOR, DEFAULT_ROTATE_AROUND_CURSOR);

        // The phone override runs after the reads and only changes the properties, so the values
        // kept in ConfigManager stay as they were.
        if (PlatformHelper.IsSmartphone)
        {
            ScrollSpeedScaling = 1;
            ScrollSpeedRotating = 1;
            CenterCursorScaling = false;
            CenterCursorRotating = false;
        }
    }
    private void logConfig()
    {
        UnityEngine.Debug.Log(LOG_TAG + " Logging current mouse config. " +
            "Scale speed: " + ScrollSpeedScaling + ". " +
            "Rotate speed: " + ScrollSpeedRotating + ". " +
            "Scale towards mouse cursor: " + CenterCursorScaling + ". " +
            "Rotate around mouse cursor: " + CenterCursorRotating + ".");
    }
    public void ShowConfig()
    {
        if (PlatformHelper.IsSmartphone)
        {
            UnityEngine.Debug.LogError(LOG_TAG + " Mouse config is not available on phones.");
            return;
        }
        if (mouseConfigRequest != null)
        {
            UnityEngine.Debug.LogError(LOG_TAG + " Failed to open mouse config because config window is already open.");
            return;
        }

        UnityEngine.Debug.Log(LOG_TAG + " Showing mouse config.");

        // Only one window stays on screen; windowClosed calls Show without checking whether the
        // config window was visible before.
        if (ConfigWindowController.IsConfigWindowVisible())
        {
            configWindowController.Hide();
        }

        mouseConfigRequest = new MultiSelectionWindowRequest();
        mouseConfigRequest.AllowedItems = -1;
        mouseConfigRequest.ShowHelp = false;
        mouseConfigRequest.HideFilterField = true;
        mouseConfigRequest.ShowFreezeModelButton = false;
        // Each change is stored by its callback as it happens, so a cancel would have nothing to
        // undo.
        mouseConfigRequest.HideCancelButton = true;
        mouseConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        mouseConfigRequest.ExplanationString = L.GetString("mouse_input_config_button");
        mouseConfigRequest.HelpString = "No help";
        // Without this callback mouseConfigRequest would never be cleared, and every later
        // ShowConfig call would fail with the "already open" error.
        mouseConfigRequest.WindowClosedCallback = windowClosed;

        // Global scale
        MultiSelectionItemData toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SectionDivider_______________________________________________________________________________________("Mouse Scroll Scaling");
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial).SetSectionTitleType(MultiSelectionItemSectionDividerType.Default).SetFirstLine(L.GetString("mouse_input_model_scaling"));
        
        toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("model_scaling_e_m") + " " + L.GetString("mouse_input_scroll_speed"));
        // The initial value is the current property, so reopening the window shows the last saved
        // speed.
        toAdd.SetMinValue(scrollSpeedMinMaxDefault.Min).SetMaxValue(scrollSpeedMinMaxDefault.Max).SetDefaultValue(scrollSpeedMinMaxDefault.Default).SetInitialValue(ScrollSpeedScaling);
        toAdd.SetValueChangedCallback(scrollSpeedModified_Scaling).SetOnlyIntegers(false);
        toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).SetFirstLine(L.GetString("mouse_input_scale_towards_cursor_a")).SetHelpLine(L.GetString("mouse_input_scale_towards_cursor_e"));
        toAdd.SetOnOffCallback(centerCursorChanged_Scaling).SetInitiallyOn(CenterCursorScaling);

        // Global rotation
        toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SectionDivider_______________________________________________________________________________________("Mouse Scroll Rotation");
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial).SetSectionTitleType(MultiSelectionItemSectionDividerType.Default).SetFirstLine(L.GetString("mouse_input_model_rotating"));

        toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("model_rotating_e_m") + " " + L.GetString("mouse_input_scroll_speed"));
        toAdd.SetMinValue(scrollSpeedMinMaxDefault.Min).SetMaxValue(scrollSpeedMinMaxDefault.Max).SetDefaultValue(scrollSpeedMinMaxDefault.Default).SetInitialValue(ScrollSpeedRotating);
        toAdd.SetValueChangedCallback(scrollSpeedModified_Rotating).SetOnlyIntegers(false);
        toAdd = mouseConfigRequest.AddNewItemWithIDFromBuilder();
        toAdd.SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).SetFirstLine(L.GetString("mouse_input_rotate_around_cursor_a")).SetHelpLine(L.GetString("mouse_input_rotate_around_cursor_e"));
        toAdd.SetOnOffCallback(centerCursorChanged_Rotating).SetInitiallyOn(CenterCursorRotating);

        MultiSelectionWindow.GetInstance().ShowForResult(mouseConfigRequest);
    }
    private void windowClosed(MultiSelectionWindowCloseType closeType)
    {
        // Dispose first, then null, so the guard in ShowConfig lets the window open again.
        mouseConfigRequest.Dispose();
        mouseConfigRequest = null;

        UnityEngine.Debug.Log(LOG_TAG + " Closing mouse config. Saving changes.");

        // The values were already stored by the callbacks, so this step only logs the final state.
        logConfig();

        configWindowController.Show();
    }
    private void scrollSpeedModified_Scaling(MultiSelectionItem item, GenericSlider slider, bool currentlyDragging, bool onOff, float currentValue)
    {
        // The slider value is clamped again, so 5.3 becomes 5. The value is also stored on every
        // change, whether or not the slider is still being dragged, because currentlyDragging is
        // ignored.
        ScrollSpeedScaling = currentValue.ClampBetween(scrollSpeedMinMaxDefault.Min, scrollSpeedMinMaxDefault.Max);
        ConfigManager.SetFloat(ConfigManager.C_MOUSE_SCROLL_SPEED_SCALING, ScrollSpeedScaling);
    }
    private void scrollSpeedModified_Rotating(MultiSelectionItem item, GenericSlider slider, bool currentlyDragging, bool onOff, float currentValue)
    {
        ScrollSpeedRotating = currentValue.ClampBetween(scrollSpeedMinMaxDefault.Min, scrollSpeedMinMaxDefault.Max);
        ConfigManager.SetFloat(ConfigManager.C_MOUSE_SCROLL_SPEED_ROTATING, ScrollSpeedRotating);
    }
    private void centerCursorChanged_Scaling(MultiSelectionItem item, bool onOff)
    {
        // The toggle state is taken as given and stored at once, with no clamp, since a bool has
        // no range.
        CenterCursorScaling = onOff;
        ConfigManager.SetBool(ConfigManager.C_MOUSE_SCROLL_SCALE_TOWARDS_CURSOR, CenterCursorScaling);
    }
    private void centerCursorChanged_Rotating(MultiSelectionItem item, bool onOff)
    {
        // This works like the scaling toggle but writes the rotate-around-cursor key, which Start
        // reads back on the next launch.
        CenterCursorRotating = onOff;
        ConfigManager.SetBool(ConfigManager.C_MOUSE_SCROLL_ROTATE_AROUND_CURSOR, CenterCursorRotating);
    }
}
