/*
 * Copies the readings in the shared ControllerData into numeric parameters and can also show them
 * live in a text widget. CalculateParameters writes each reading into SpecialParams, turning
 * booleans into 1 or 0 and casting finger positions to int. ShowParametersClicked opens or closes
 * the widget through WidgetController. The widgetOpened and widgetClosed callbacks set up or clear
 * the cached section view and the flags that Update checks. While the widget is shown,
 * updateVisibleData writes the labels once per opened widget and then refreshes the values every
 * frame, some of them on only two frames out of three.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// Plain serializable record with public fields and no behaviour; no member of
/// ControllerParamCalculator reads or writes it.
/// </summary>
[System.Serializable]
public class ControllerListEntry
{
    public Rewired.Joystick Controller;
    public string ControllerName = string.Empty;
    public string ControllerID = string.Empty;
    public bool IsOffOption;
    public bool IsSelected;
    public bool IsControllerConnected;

    public bool IsAllControllers;
    public bool WasLoadedOnAppStart;

    public bool HasDualShockFeatures;
    public bool DualShockInitialized;
}

/// <summary>
/// Singleton MonoBehaviour that registers itself in Awake and serves as both the parameter source
/// and the owner of the widget. State that must outlive a widget instance, such as the headers and
/// the last position, is kept in static fields.
/// </summary>
public class ControllerParamCalculator : SingletonMonoBehaviour<ControllerParamCalculator>
{
    /// <summary>
    /// Serialized so it is visible in the inspector. It counts only the CalculateParameters calls
    /// that pass the platform check, so it stays at zero on platforms without controller input.
    /// </summary>
    [SerializeField]
    private long totalUpdates = 0;
    public VTSWidget TextWidgetPrefab;

    /// <summary>
    /// One key is used to check whether the widget is loaded, to delete it and to name it at load
    /// time, so all three must match or the toggle in ShowParametersClicked stops finding the open
    /// widget.
    /// </summary>
    private const string WIDGET_ID = "VTSParametersForControllerTextWidget";
    /// <summary>
    /// Compile-time switch read only in updateVisibleData. When it is true, a colon is appended to
    /// the labels built there; when it is false, they are used as written.
    /// </summary>
    private const bool IS_DEBUG_VALUES_ENABLED = false;
    /// <summary>
    /// Pixel size passed as SizeOverridePixels each time the widget is loaded.
    /// </summary>
    private static Vector2 WIDGET_SIZE = new Vector2(900, 2333);
    private WidgetController widgetController;
    /// <summary>
    /// The section headers start out empty and are filled from L.GetString the first time a widget
    /// opens. Because they are static, later opens reuse them without looking them up again.
    /// </summary>
    private static string HEADER_INFO = string.Empty;
    private static string HEADER_STICKS = string.Empty;
    private static string HEADER_DPAD = string.Empty;
    private static string HEADER_FACE_BUTTONS = string.Empty;
    private static string HEADER_SHOULDER = string.Empty;
    private static string HEADER_TRIGGERS = string.Empty;
    private static string HEADER_OPTIONS = string.Empty;
    private static string HEADER_SPECIAL = string.Empty;
    private static string HEADER_FINGERS = string.Empty;
    private static string HEADER_DUALSENSE = string.Empty;

    /// <summary>
    /// Becomes true after the first load, so the drag indicator appears only on the first open
    /// during this component's lifetime.
    /// </summary>
    private bool widgetLoadedOnce;

    /// <summary>
    /// Position used for the next open. It starts at 900,500 and is replaced by the position
    /// reported when the widget closes, so a reopened widget appears where it was last closed.
    /// </summary>
    private static Vector2 previousPosition = new Vector2(900, 500);
    /// <summary>
    /// Both view references are valid only between widgetOpened and widgetClosed. They are nulled
    /// on close so that nothing keeps pointing at a destroyed widget.
    /// </summary>
    private static SimpleTextWidget textWidget = null;
    private static SimpleTextWidget_Controller controllerTextWidget = null;
    /// <summary>
    /// Guards the one-time header lookup in widgetOpened.
    /// </summary>
    private static bool hasPreparedStrings = false;

    /// <summary>
    /// Cleared on both open and close, so each newly created widget receives its headers and labels
    /// on its first update.
    /// </summary>
    private bool hasSetStaticData;
    /// <summary>
    /// Gates Update. It is set only after widgetOpened has cached the section view, and it is
    /// cleared on close.
    /// </summary>
    private bool widgetShown;
    private readonly StringBuilder sb = new StringBuilder(4096);

    //Also make sure to add any new parameter here, as well
    public SpecialParameters SpecialParams;
    /// <summary>
    /// Registers this instance as the singleton before any Start runs.
    /// </summary>
    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        // ShowParametersClicked depends on this cached controller, so it must not be called before
        // Start has run.
        widgetController = WidgetController.Instance();
    }

    /// <summary>
    /// Toggle handler. A second click closes the open widget instead of stacking a new one.
    /// Otherwise it builds the start options and asks WidgetController to load the widget, and
    /// setup continues in widgetOpened once the widget exists.
    /// </summary>
    public void ShowParametersClicked()
    {
        //Already loaded, close it
        if (widgetController.IsWidgetLoaded(WIDGET_ID))
        {
            // Deleting the widget is expected to trigger widgetClosed, which saves the position
            // and resets the flags. The method then returns so that a new widget is not loaded
            // immediately.
            widgetController.DeleteWidget(WIDGET_ID);
            return;
        }

        VTSWidgetStartOptions startOptions = new VTSWidgetStartOptions();

        startOptions.WidgetID = WIDGET_ID;
        startOptions.WidgetPrefab = TextWidgetPrefab;

        startOptions.SizeOverridePixels = WIDGET_SIZE;
        // These callbacks are how this class learns about the widget's lifetime. Without them,
        // widgetShown would never change and Update would never draw anything.
        startOptions.Callback_WidgetInitialized = widgetOpened;
        startOptions.Callback_WidgetClosed = widgetClosed;
        startOptions.Show_HelpButton = false;
        // Reopens at the last close position, or at the initial default the first time.
        startOptions.InitialPosition = previousPosition;
        // This is read before widgetLoadedOnce is set on the next line, so only the very first
        // load shows the indicator.
        startOptions.Show_DragIndicator = !widgetLoadedOnce;

        widgetController.LoadWidget(startOptions);
        widgetLoadedOnce = true;
    }

    /// <summary>
    /// Stops per-frame drawing and forces labels to be rewritten into the next widget. It also
    /// keeps the close position for the next open and drops the references to the closed view.
    /// </summary>
    void widgetClosed(VTSWidget widget, Vector2 closePosition)
    {
        widgetShown = false;
        hasSetStaticData = false;
        previousPosition = closePosition;

        textWidget = null;
        controllerTextWidget = null;
    }

    void widgetOpened(VTSWidget widget)
    {
        hasSetStaticData = false;
        // Each step tolerates null. If the widget is missing, or has no SimpleTextWidget
        // component, both cached references end up null.
        textWidget = widget == null? null : widget.GetComponent<SimpleTextWidget>();
        // InitializeTextWidgetType switches the generic text widget to its controller layout and
        // returns that layout's view, which holds the named sections written below.
        controllerTextWidget = textWidget == null ? null : (SimpleTextWidget_Controller)textWidget.InitializeTextWidgetType(SimpleTextWidgetTypes.Controller);

        // Localized headers are fetched only once per process. Headers set before the first open
        // are empty strings, and they are replaced here before any section uses them.
        if (!hasPreparedStrings)
        {
            HEADER_INFO = L.GetString("controller_param_h_info");
            HEADER_STICKS = L.GetString("controller_param_h_sticks");
            HEADER_DPAD = L.GetString("controller_param_h_dpad");
            HEADER_FACE_BUTTONS = L.GetString("controller_param_h_face");
            HEADER_SHOULDER = L.GetString("controller_param_h_shoulder");
            HEADER_TRIGGERS = L.GetString("controller_param_h_triggers");
            HEADER_OPTIONS = L.GetString("controller_param_h_options");
            HEADER_SPECIAL = L.GetString("controller_param_h_special");
            HEADER_FINGERS = L.GetString("controller_param_h_fingers");
            HEADER_DUALSENSE = L.GetString("controller_param_h_ds");
            hasPreparedStrings = true;
        }

        // Set last, so that Update only starts drawing after the view and headers are ready.
        widgetShown = true;
    }

    public void Update()
    {
        // No work is done while the widget is closed; parameters are still produced separately by
        // CalculateParameters.
        if (!widgetShown)
        {
            return;
        }
        updateVisibleData();
    }

    /// <summary>
    /// Writes ControllerData into the cached controller view. It assumes widgetOpened has already
    /// set controllerTextWidget, and it is called every frame from Update while the widget is
    /// shown.
    /// </summary>
    public void updateVisibleData()
    {
        // True on two frames out of every three. For example, frames 30 and 31 give remainders 0
        // and 1 and update, while frame 32 gives 2 and skips. Analog values such as sticks, D-pad,
        // triggers, touchpad positions and orientation are refreshed only on these frames; buttons
        // refresh every frame.
        bool setValue = Time.frameCount % 3 == 0 || Time.frameCount % 3 == 1;
        // Headers and labels do not change while a widget is open, so they are written only on the
        // first update after each open.
        if (!hasSetStaticData)
        {
            // With the debug switch off this is empty, so labels are shown exactly as written.
            string colon =  IS_DEBUG_VALUES_ENABLED ? ":" : string.Empty;
            hasSetStaticData = true;

            controllerTextWidget.Section_Info.SetHeader(HEADER_INFO);
            controllerTextWidget.Section_Info.SetKey1("Name" + colon);
            controllerTextWidget.Section_Info.SetKey2("Active:" + colon);
            controllerTextWidget.Section_Sticks.SetHeader(HEADER_STICKS);
            controllerTextWidget.Section_Sticks.SetKeyDouble1("Left Stick" + colon);
            controllerTextWidget.Section_Sticks.SetKeyDouble2("Right Stick" + colon);
            controllerTextWidget.Section_Sticks.SetKey3("Left Stick Press" + colon);
            controllerTextWidget.Section_Sticks.SetKey4("Right Stick Press:");
            controllerTextWidget.Section_DPad.SetHeader(HEADER_DPAD);
            controllerTextWidget.Section_DPad.SetKeyDouble1("D-Pad" + colon);
            controllerTextWidget.Section_FaceButtons.SetHeader(HEADER_FACE_BUTTONS);
            controllerTextWidget.Section_FaceButtons.SetKey1("Triangle" + colon);
            controllerTextWidget.Section_FaceButtons.SetKey2("Cross" + colon);
            controllerTextWidget.Section_FaceButtons.SetKey3("Square" + colon);
            controllerTextWidget.Section_FaceButtons.SetKey4("Circle" + colon);
            controllerTextWidget.Section_ShoulderButtons.SetHeader(HEADER_SHOULDER);
            controllerTextWidget.Section_ShoulderButtons.SetKey1("Left Shoulder" + colon);
            controllerTextWidget.Section_ShoulderButtons.SetKey2("Right Shoulder" + colon);
            controllerTextWidget.Section_Triggers.SetHeader(HEADER_TRIGGERS);
            controllerTextWidget.Section_Triggers.SetKey1("Left Trigger" + colon);
            controllerTextWidget.Section_Triggers.SetKey2("Right Trigger" + colon);
            controllerTextWidget.Section_OptionButtons.SetHeader(HEADER_OPTIONS);
            controllerTextWidget.Section_OptionButtons.SetKey1("Option Left" + colon);
            controllerTextWidget.Section_OptionButtons.SetKey2("Option Right" + colon);
            controllerTextWidget.Section_OptionButtons.SetKey3("Home" + colon);
            controllerTextWidget.Section_OptionButtons.SetKey4("Touchpad Click" + colon);
            controllerTextWidget.Section_ExtraValues.SetHeader(HEADER_SPECIAL);
            controllerTextWidget.Section_ExtraValues.SetKey1("Any L Buttons" + colon);
            controllerTextWidget.Section_ExtraValues.SetKey2("Any R Buttons" + colon);
            controllerTextWidget.Section_ExtraValues.SetKey3("Num. L Buttons" + colon);
            controllerTextWidget.Section_ExtraValues.SetKey4("Num. R Buttons" + colon);
            controllerTextWidget.Section_ExtraValues.SetKey5("Lean" + colon);
            controllerTextWidget.Section_FingerPositions.SetHeader(HEADER_FINGERS);
            controllerTextWidget.Section_FingerPositions.SetKey1("Left Thumb" + colon);
            controllerTextWidget.Section_FingerPositions.SetKey2("Right Thumb" + colon);
            controllerTextWidget.Section_FingerPositions.SetKey3("Left Finger" + colon);
            controllerTextWidget.Section_FingerPositions.SetKey4("Right Finger" + colon);
            controllerTextWidget.Section_DualSense.SetHeader(HEADER_DUALSENSE);
            controllerTextWidget.Section_DualSense.SetKey1("Touch Count" + colon);
            controllerTextWidget.Section_DualSense.SetKey2("Finger L Active" + colon);
            controllerTextWidget.Section_DualSense.SetKeyDouble1("Finger L Pos" + colon);
            controllerTextWidget.Section_DualSense.SetKey4("Finger R Active" + colon);
            controllerTextWidget.Section_DualSense.SetKeyDouble2("Finger R Pos" + colon);
            controllerTextWidget.Section_DualSense.SetKeyTriple1("Orientation" + colon);
        }

        // A null name is shown as empty, and surrounding whitespace is trimmed before display.
        controllerTextWidget.Section_Info.SetValue1(ControllerData.ControllerName == null? string.Empty : ControllerData.ControllerName.Trim());
        // Booleans are shown as 1 or 0, the same numbers CalculateParameters sends, so the widget
        // shows exactly what a parameter receives.
        controllerTextWidget.Section_Info.SetValue2(ControllerData.ControllerActive ? 1f : 0f);

        // X and Y are set together in one guarded block, so a displayed pair always comes from the
        // same frame.
        if (setValue)
        {
            controllerTextWidget.Section_Sticks.SetValueDouble1_1(ControllerData.LeftStick.x);
            controllerTextWidget.Section_Sticks.SetValueDouble1_2(ControllerData.LeftStick.y);
            controllerTextWidget.Section_Sticks.SetValueDouble2_1(ControllerData.RightStick.x);
            controllerTextWidget.Section_Sticks.SetValueDouble2_2(ControllerData.RightStick.y);
        }
        // Stick presses are plain booleans and are updated every frame outside the throttle.
        controllerTextWidget.Section_Sticks.SetValue3(ControllerData.LeftStickClick ? 1f : 0f);
        controllerTextWidget.Section_Sticks.SetValue4(ControllerData.RightStickClick ? 1f : 0f);
        if (setValue)
        {
            controllerTextWidget.Section_DPad.SetValueDouble1_1(ControllerData.DPad.x);
            controllerTextWidget.Section_DPad.SetValueDouble1_2(ControllerData.DPad.y);
        }
        controllerTextWidget.Section_FaceButtons.SetValue1(ControllerData.ButtonUp_Triangle ? 1f : 0f);
        controllerTextWidget.Section_FaceButtons.SetValue2(ControllerData.ButtonDown_Cross ? 1f : 0f);
        controllerTextWidget.Section_FaceButtons.SetValue3(ControllerData.ButtonLeft_Square ? 1f : 0f);
        controllerTextWidget.Section_FaceButtons.SetValue4(ControllerData.ButtonRight_Circle ? 1f : 0f);

        controllerTextWidget.Section_ShoulderButtons.SetValue1(ControllerData.LeftShoulder ? 1f : 0f);
        controllerTextWidget.Section_ShoulderButtons.SetValue2(ControllerData.RightShoulder ? 1f : 0f);
        // Trigger values are analog, so they follow the two-in-three frame throttle.
        if (setValue)
        {
            controllerTextWidget.Section_Triggers.SetValue1(ControllerData.LeftTrigger);
            controllerTextWidget.Section_Triggers.SetValue2(ControllerData.RightTrigger);
        }
        controllerTextWidget.Section_OptionButtons.SetValue1(ControllerData.ButtonOptionLeft ? 1f : 0f);
        controllerTextWidget.Section_OptionButtons.SetValue2(ControllerData.ButtonOptionRight ? 1f : 0f);
        controllerTextWidget.Section_OptionButtons.SetValue3(ControllerData.ButtonHome ? 1f : 0f);
        controllerTextWidget.Section_OptionButtons.SetValue4(ControllerData.ButtonTouchpad ? 1f : 0f);
        controllerTextWidget.Section_ExtraValues.SetValue1(ControllerData.ControllerButtonsAnyLeft ? 1f : 0f);
        controllerTextWidget.Section_ExtraValues.SetValue2(ControllerData.ControllerButtonsAnyRight ? 1f : 0f);
        // Button counts are passed as they are, without conversion.
        controllerTextWidget.Section_ExtraValues.SetValue3(ControllerData.ControllerButtonCountLeft);
        controllerTextWidget.Section_ExtraValues.SetValue4(ControllerData.ControllerButtonCountRight);
        controllerTextWidget.Section_ExtraValues.SetValue5(ControllerData.ControllerNudge);
        // Shows the integer value in brackets, then a tab, then the value's own string form. The
        // bracketed number matches the int that CalculateParameters sends for the same finger.
        controllerTextWidget.Section_FingerPositions.SetValue1(string.Format("[{0}]\t{1}", (int)ControllerData.LeftThumb, ControllerData.LeftThumb));
        controllerTextWidget.Section_FingerPositions.SetValue2(string.Format("[{0}]\t{1}", (int)ControllerData.RightThumb, ControllerData.RightThumb));
        controllerTextWidget.Section_FingerPositions.SetValue3(string.Format("[{0}]\t{1}", (int)ControllerData.LeftFinger, ControllerData.LeftFinger));
        controllerTextWidget.Section_FingerPositions.SetValue4(string.Format("[{0}]\t{1}", (int)ControllerData.RightFinger, ControllerData.RightFinger));
        // Touch count is numeric and is passed as it is; the two touch-active flags follow as 1 or
        // 0.
        controllerTextWidget.Section_DualSense.SetValue1(ControllerData.TouchCount);
        controllerTextWidget.Section_DualSense.SetValue2(ControllerData.TouchpadFinger1Active_Left ? 1f : 0f);
        controllerTextWidget.Section_DualSense.SetValue4(ControllerData.TouchpadFinger2Active_Right ? 1f : 0f);
        // Touchpad positions and the three orientation angles are written together on throttled
        // frames, so each vector shown is internally consistent.
        if (setValue)
        {
            controllerTextWidget.Section_DualSense.SetValueDouble1_1(ControllerData.TouchpadFinger1Pos_Left.x);
            controllerTextWidget.Section_DualSense.SetValueDouble1_2(ControllerData.TouchpadFinger1Pos_Left.y);
            controllerTextWidget.Section_DualSense.SetValueDouble2_1(ControllerData.TouchpadFinger2Pos_Right.x);
            controllerTextWidget.Section_DualSense.SetValueDouble2_2(ControllerData.TouchpadFinger2Pos_Right.y);
            controllerTextWidget.Section_DualSense.SetValueTriple1_1(ControllerData.OrientationEuler.x);
            controllerTextWidget.Section_DualSense.SetValueTriple1_2(ControllerData.OrientationEuler.y);
            controllerTextWidget.Section_DualSense.SetValueTriple1_3(ControllerData.OrientationEuler.z);
        }
    }

    /// <summary>
    /// Copies every ControllerData reading into SpecialParams under its matching FaceTrackingParam
    /// key. Unlike the widget, it writes every value on every call, with no frame throttle.
    /// </summary>
    public void CalculateParameters()
    {
        // On platforms without controller input nothing is written and the call counter stays
        // unchanged.
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }

        totalUpdates++;
        // Stick axes are copied as they are, with no scaling or clamping here.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickLeftX, ControllerData.LeftStick.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickLeftY, ControllerData.LeftStick.y);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickRightX, ControllerData.RightStick.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickRightY, ControllerData.RightStick.y);
        // Booleans become 1 or 0, the same encoding the widget shows.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickPressLeft, ControllerData.LeftStickClick ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickPressRight, ControllerData.RightStickClick ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerDPadX, ControllerData.DPad.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerDPadY, ControllerData.DPad.y);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriangle, ControllerData.ButtonUp_Triangle ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerCross, ControllerData.ButtonDown_Cross ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerSquare, ControllerData.ButtonLeft_Square ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerCircle, ControllerData.ButtonRight_Circle ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerShoulderLeft, ControllerData.LeftShoulder ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerShoulderRight, ControllerData.RightShoulder ? 1 : 0);
        // Trigger values are analog and copied without conversion.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriggerLeft, ControllerData.LeftTrigger);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriggerRight, ControllerData.RightTrigger);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerOptionLeft, ControllerData.ButtonOptionLeft ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerOptionRight, ControllerData.ButtonOptionRight ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerHome, ControllerData.ButtonHome ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadPress, ControllerData.ButtonTouchpad ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonsAnyLeft, ControllerData.ControllerButtonsAnyLeft ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonsAnyRight, ControllerData.ControllerButtonsAnyRight ? 1 : 0);
        // Button counts go in as they are, so a parameter bound here sees the raw count.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonCountLeft, ControllerData.ControllerButtonCountLeft);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonCountRight, ControllerData.ControllerButtonCountRight);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerLean, ControllerData.ControllerNudge);
        // Finger and thumb positions are cast to int, giving the same number shown in brackets in
        // the widget.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerThumbPosLeft, (int)ControllerData.LeftThumb);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerThumbPosRight, (int)ControllerData.RightThumb);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerFingerPosLeft, (int)ControllerData.LeftFinger);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerFingerPosRight, (int)ControllerData.RightFinger);
        // Touchpad touch count is forwarded as it is; the two active flags after it follow the
        // usual 1 or 0 encoding.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadTouchCount, ControllerData.TouchCount);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftActive, ControllerData.TouchpadFinger1Active_Left ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightActive, ControllerData.TouchpadFinger2Active_Right ? 1 : 0);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftX, ControllerData.TouchpadFinger1Pos_Left.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftY, ControllerData.TouchpadFinger1Pos_Left.y);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightX, ControllerData.TouchpadFinger2Pos_Right.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightY, ControllerData.TouchpadFinger2Pos_Right.y);
        // Orientation is sent as three separate Euler angle components, taken straight from
        // OrientationEuler.
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationX, ControllerData.OrientationEuler.x);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationY, ControllerData.OrientationEuler.y);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationZ, ControllerData.OrientationEuler.z);
    }

}
