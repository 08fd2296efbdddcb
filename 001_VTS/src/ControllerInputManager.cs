/*
 * Reads one Rewired player's controller every frame and turns its buttons, sticks, triggers,
 * DualShock/DualSense orientation and touchpad fingers into the shared static ControllerData, then
 * asks ControllerParamCalculator to derive tracking parameters from it. ControllerChanged must run
 * before any input is read: it rebinds the player's joysticks to the selection held by
 * ControllerSelectionManager, reloads mappings and clears fullyReset, which Update checks. Each
 * frame readControllerInputs fills private mirror fields and copies them into ControllerData. It
 * then infers thumb and finger placement, handles the hold-to-reset orientation combo, and runs
 * the nudge tilt, the config-tab activity indicator and the hotkey edge events. Swipe gestures
 * found in updateDualSenseTouches feed only the hotkey step. Selecting Off zeroes everything and
 * parks the component until the next ControllerChanged.
 */
using Rewired;
using Rewired.ControllerExtensions;
using Rewired.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This component manages input for a game controller.
/// It selects - apart from the actual arrays containing input data - the values
/// for the final "controller tracking parameters", which are applied to head and hands movement.
/// </summary>
public class ControllerInputManager : SingletonMonoBehaviour<ControllerInputManager>
{
    /// <summary>
    /// Prefix on every Debug.Log message written here.
    /// </summary>
    private const string LOG_TAG = "[VTSControllerInput]";

    /// <summary>
    /// Name passed to ReInput.players.GetPlayer; all input is read through this one player's
    /// controllers.
    /// </summary>
    public const string MAIN_PLAYER_NAME = "MainPlayer";

    /// <summary>
    /// ID handed to InfoPushdown.Push when the Reset Orientation button is clicked.
    /// </summary>
    public const string RESET_DS_PUSHDOWN_ID = "InfoPushdown_Reset_DualSense";

    /// <summary>
    /// Read by vibrateShort; when false, neither reset path vibrates.
    /// </summary>
    private static readonly bool VIBRATE_WHEN_CALIBTATING_DUALSENSE = true;

    /// <summary>
    /// Bound in degrees on the X euler angle saved into dualShockUpDownCalibration when the
    /// orientation is reset.
    /// </summary>
    private const float DUALSENSE_CALIB_X_CLAMP = 30;
    private const float ORIENTATION_RESET_HOLD_DURATION = 1.34f; // Seconds, how long shoulders, triggers and Triangle have to be held to reset the orientation

    /// <summary>
    /// Its localRotation receives the DualSense orientation each frame, or identity without one;
    /// the euler angles sent to ControllerData are read back from it after clamping.
    /// </summary>
    public GameObject RotationTransform;

    /// <summary>
    /// Receives the down/up events produced by updateKeyPressesForHotkeyCheck.
    /// </summary>
    public HotkeyManager HotkeyController;
    public ControllerActivityIndicator ActivityIndicator;

    /// <summary>
    /// Activity pulses are computed only while this tab is selected and the config window is
    /// visible.
    /// </summary>
    public ConfigTab_General GeneralConfigTab;

    /// <summary>
    /// Starts true, so Update does nothing until initializeControllerInput runs and clears it; set
    /// again when Off is selected, which stops Update until the next ControllerChanged.
    /// </summary>
    private bool fullyReset = true;
    /// <summary>
    /// Cleared for 1.1 seconds after a combo reset, so holding the buttons cannot trigger a second
    /// reset right away.
    /// </summary>
    private bool allowResetWithButtonCombo = true;

    private Player player;
    private ControllerSelectionManager controllerManager;
    private ControllerParamCalculator paramCalculator;

    /// <summary>
    /// True once initializeControllerInput got a non-null controller name and ID; Update requires
    /// it.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Written by both orientation reset paths.
    /// </summary>
    private float dualShockUpDownCalibration = 0;
    /// <summary>
    /// Seconds the reset combo has been held without a break; any frame without the full combo sets
    /// it back to 0.
    /// </summary>
    private float orientationResetHoldTimer = 0;

    // Touchpad Swipe Detection

    private Dictionary<int, Vector2> touchStartPositions = new Dictionary<int, Vector2>();
    /// <summary>
    /// These maps and touchStartPositions are keyed by the device touch ID and hold the start
    /// position, swipe state and locked direction. An entry is created on the first active frame of
    /// an ID and removed when its slot reports not touching.
    /// </summary>
    private Dictionary<int, SwipeState> swipeStates = new Dictionary<int, SwipeState>();
    private Dictionary<int, string> swipeDirections = new Dictionary<int, string>();

    /// <summary>
    /// Minimum movement since touch start, in touchpad units of 0..1, before a horizontal swipe
    /// counts; a vertical swipe needs 0.21.
    /// </summary>
    private const float swipeThreshold_X = 0.18f;
    private const float swipeThreshold_Y = 0.21f;
    /// <summary>
    /// Largest allowed ratio of the minor axis to the major axis; above it the touch is marked
    /// Invalid.
    /// </summary>
    private const float diagonalTolerance = 0.55f;

    /// <summary>
    /// Cleared near the start of updateDualSenseTouches and set while a touch is Locked in that
    /// direction; only the hotkey step reads them.
    /// </summary>
    private bool swipeUp = false;
    private bool swipeDown = false;
    private bool swipeLeft = false;
    private bool swipeRight = false;

    /// <summary>
    /// Pending means still under the threshold, Locked means a direction was chosen and holds until
    /// lift, and Invalid means the touch moved too diagonally and will not become a swipe.
    /// </summary>
    private enum SwipeState
    {
        Pending,
        Locked,
        Invalid
    }

    [SerializeField]
    private string selectedControllerName = string.Empty;
    /// <summary>
    /// Compared case-insensitively with the manager's ID to decide whether to log a change.
    /// </summary>
    [SerializeField]
    private string selectedControllerID = "VTS-NO-SELECTED-CONTROLLER"; // This is used to detect controller changes
    /// <summary>
    /// Copied from HasAtLeastOneControllerToGetInputFrom on each controller change and written to
    /// ControllerData every frame.
    /// </summary>
    [Header("General")]
    [SerializeField]
    private bool controllerActive = false;

    /// <summary>
    /// The serialized fields below mirror the values read in readControllerInputs so they show in
    /// the inspector; buttons are stored as 0 or 1.
    /// </summary>
    [Header("Sticks")]
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float leftStickX = 0;
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float leftStickY = 0;
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float rightStickX = 0;
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float rightStickY = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float leftStickPressed = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float rightStickPressed = 0;

    [Header("Triggers (Analog)")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float leftTrigger = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float rightTrigger = 0;

    /// <summary>
    /// Each D-pad axis is -1, 0 or 1; opposite directions held together cancel to 0.
    /// </summary>
    [Header("D-Pad")]
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float dpadX = 0;
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float dpadY = 0;

    [Header("Face Buttons")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float buttonSouth = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float buttonNorth = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float buttonWest = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float buttonEast = 0;

    [Header("Shoulders")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float leftShoulder = 0;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float rightShoulder = 0;

    [Header("Special Buttons")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float centerRight = 0; // Right visible lower central button
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float centerLeft = 0; // Left visible lower central button
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float playStationButton = 0; // PlayStation button (not accessible by anything other than the PlayStation device)
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float touchpadButton = 0; // Press down touchpad

    [Header("DualShock/DualSense")]
    [SerializeField]
    private bool hasDualSense = false; // Does the current selected controller have a DualShock/DualSense 4 controller orientation sensor available?
    [SerializeField]
    private Quaternion controllerRotation; // Not sure about this, is it really the rotation of the controller? Seems to work using the current setup

    /// <summary>
    /// Flags of 0 or 1, derived from the face buttons and the D-pad.
    /// </summary>
    [Header("Aggregated")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float anyFaceButtonPressed;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float anyDpadButtonPressed;

    [SerializeField]
    private bool controllerButtonsAnyLeft = false; // Are any of the controller buttons on the left side pressed down?
    [SerializeField]
    private bool controllerButtonsAnyRight = false; // Are any of the controller buttons on the lright side pressed down?
    /// <summary>
    /// Held inputs per side, clamped to 0..4; the left side can count D-pad X, D-pad Y, stick click
    /// and the left center button.
    /// </summary>
    [SerializeField]
    private int controllerButtonCountLeft = 0;
    [SerializeField]
    private int controllerButtonCountRight = 0;

    [SerializeField]
    private ControllerData.FingerPosition leftFingerPos;
    [SerializeField]
    private ControllerData.FingerPosition rightFingerPos;

    [Header("Finger Position")]
    [SerializeField]
    private ControllerData.ThumbPosition leftThumbPos = ControllerData.ThumbPosition.OnStick;
    [SerializeField]
    private ControllerData.ThumbPosition rightThumbPos = ControllerData.ThumbPosition.OnStick;

    /// <summary>
    /// After updateDualSenseTouches runs, the device count is replaced by the number of fingers
    /// assigned to a side, so it ends at 0, 1 or 2.
    /// </summary>
    [Header("Touchpad")]
    [SerializeField]
    private int touchCount = 0; // How many touches are currently happening? Can be 0-3.
    [SerializeField]
    private bool hasTouchFingerLeft = false; // Is there a finger active on the (parts of the) touchpad that counts as "left" for VTS Nudge?
    [SerializeField]
    private bool hasTouchFingerRight = false; // Is there a finger active on the (parts of the) touchpad that counts as "right" for VTS Nudge?
    /// <summary>
    /// Raw touchpad coordinates of each assigned finger, updated only while that finger is active;
    /// they are mapped to -1..1 when copied to ControllerData.
    /// </summary>
    [SerializeField]
    private float touchFingerRightX = 0;
    [SerializeField]
    private float touchFingerRightY = 0;
    [SerializeField]
    private float touchFingerLeftX = 0;
    [SerializeField]
    private float touchFingerLeftY = 0;
    // left-to-right, 0.0 to 1.0
    // top-to-bottom, 0.0 to 1.0
    private int leftFingerId = -1;
    /// <summary>
    /// Device touch IDs bound to the left and right side; -1 means no touch is bound. A binding
    /// lasts while that ID stays active and is dropped on the first frame it is not seen.
    /// </summary>
    private int rightFingerId = -1;

    /// <summary>
    /// Tilt added for any left-group input and subtracted for any right-group input in
    /// updateControllerTiltNudge.
    /// </summary>
    [Range(0, 5)]
    public float Nudge_ButtonPressStrength = 0.52f;
    /// <summary>
    /// Multiplier on the average stick X that is subtracted from the tilt; 0 disables stick
    /// influence.
    /// </summary>
    [Range(0, 5)]
    public float Nudge_StickTiltStrength = 0;
    /// <summary>
    /// tiltZTarget is the raw tilt of this frame, tiltZCurr follows it smoothly, and tiltZ is the
    /// published value.
    /// </summary>
    [Header("Nudge Tilt")]
    private float tiltZ = 0;
    private float tiltZCurr = 0;
    private float tiltZTarget = 0;

    [Header("Activity Indicator")]
    private float controllerActivityButtons = 0;
    private float controllerActivityAxis = 0;
    /// <summary>
    /// Ensures ResetActivity is called once per hidden stretch instead of every frame.
    /// </summary>
    private bool hasResetActivityIndicator = false;
    private const float ACTIVITY_FADE_DURATION = 0.223f;
    private const float ACTIVITY_STICK_DEADZONE = 0.13f; // Just for grey-marking in the UI partially, not used for VTube Studio Nudge
    /// <summary>
    /// Pressed count and axis values from the last visible frame, used to detect new presses and
    /// movement.
    /// </summary>
    private int prevActivityButtonCount = 0;
    private float prevActivityLSX, prevActivityLSY, prevActivityRSX, prevActivityRSY, prevActivityDpadX, prevActivityDpadY;

    /// <summary>
    /// Registers the singleton in Awake so it exists before other Start methods look it up.
    /// </summary>
    private void Awake()
    {
        InitializeSingleton(this);
    }

    /// <summary>
    /// Caches the two managers; initializeControllerInput dereferences controllerManager, so
    /// ControllerChanged needs Start to have run.
    /// </summary>
    private void Start()
    {
        controllerManager = ControllerSelectionManager.Instance();
        paramCalculator = ControllerParamCalculator.Instance();
    }

    /// <summary>
    /// Called when the selection changes; the first call is also what enables reading, because it
    /// clears fullyReset.
    /// </summary>
    public void ControllerChanged()
    {
        initializeControllerInput();
    }

    /// <summary>
    /// Rebinds the Rewired player to the current selection. All joysticks are removed first so a
    /// switch never leaves the previous device attached, then either the single selected joystick
    /// or every connected one for All Controllers is added; Off or an unknown ID leaves the player
    /// with none.
    /// </summary>
    private void initializeControllerInput()
    {
        // Marked uninitialized first, so Update skips frames until the end of this method decides
        // again.
        initialized = false;
        controllerActive = false;

        player = ReInput.players.GetPlayer(MAIN_PLAYER_NAME);

        // Snapshot of all connected joysticks, used only in the All Controllers case.
        var joysticks = ReInput.controllers.Joysticks.ToList();
        selectedControllerName = controllerManager.GetSelectedControllerName();
        string controllerID = controllerManager.GetSelectedControllerID();
        Joystick selectedController = controllerManager.GetSelectedController();
        bool isAllControllersSelected = controllerManager.IsSelectedControllerAllControllers();
        bool isControllerConnected = controllerManager.IsSelectedControllerConnected();

        // Logs only when the new ID is non-null and differs ignoring case; for a null ID the ??
        // yields true and the negation skips the log.
        if (!(controllerID?.Equals(selectedControllerID, StringComparison.OrdinalIgnoreCase) ?? true))
        {
            string extra = $"Connected: {StringHelper.YesNo(isControllerConnected)}.";
            Debug.Log($"{LOG_TAG} Active controller has changed. New active controller: \"{selectedControllerName}\" (ID: {controllerID}). {extra}");
        }

        selectedControllerID = controllerID;

        // Remove all previously active controllers.
        foreach (var joystick in player.controllers.Joysticks.ToList())
        {
            // ToList copied the list first, so removing a controller does not change the
            // collection being enumerated.
            player.controllers.RemoveController(joystick);
        }

        // Add the controller that should now be active.
        // If null it's either an invalid ID, the "All Controllers" option (ID = "all") or "Off" (ID = "off").
        if (selectedController != null)
        {
            player.controllers.AddController(selectedController, true);
        }
        else if (isAllControllersSelected)
        {
            foreach (var joystick in joysticks)
            {
                player.controllers.AddController(joystick, true);
            }
        }

        // Mappings and finger positions are reloaded for the new device before input is read
        // again.
        ControllerSetup.Instance().LoadControllerMappingsFromFile();
        ControllerData.ResetFingerPositionOnController();

        controllerActive = controllerManager.HasAtLeastOneControllerToGetInputFrom();
        // Depends only on the manager returning a non-null name and ID; a connected device is not
        // required.
        initialized = selectedControllerName != null && selectedControllerID != null;

        // Only on the first call after startup or after Off: swipe tracking is cleared so touches
        // from before the pause cannot complete a swipe. Later calls keep it.
        if (fullyReset)
        {
            if (!controllerManager.IsSelectedControllerOffOption())
            {
                Debug.Log($"{LOG_TAG} Resuming controller input.");
            }

            touchStartPositions.Clear();
            swipeStates.Clear();
            swipeDirections.Clear();
            fullyReset = false;
        }
    }

    /// <summary>
    /// Per-frame driver. It does nothing until initialized and unparked, handles the Off selection,
    /// and otherwise reads inputs before calculating parameters, so the calculator sees this
    /// frame's ControllerData.
    /// </summary>
    private void Update()
    {
        if (!initialized || fullyReset)
        {
            return;
        }

        // With Off selected, data that was ever written (positive timestamp) is cleared and the
        // parameters are recomputed. Hotkeys are compared against the cleared data so any held key
        // can send its up event. The component then parks itself through fullyReset until the next
        // ControllerChanged.
        if (controllerManager.IsSelectedControllerOffOption())
        {
            if (ControllerData.TimestampMillis > 0)
            {
                Debug.Log($"{LOG_TAG} Controller input turned off. Resetting controller input.");
                resetInternalData();
                calculateTrackingParameters();
                updateKeyPressesForHotkeyCheck();
            }

            touchStartPositions.Clear();
            swipeStates.Clear();
            swipeDirections.Clear();
            fullyReset = true;
            return;
        }

        /* READ INPUTS */
        readControllerInputs();

        /* CALCULATE TRACKING PARAMETERS */
        calculateTrackingParameters();
    }

    /// <summary>
    /// Polls every mapped action through the Rewired player into the mirror fields, derives
    /// aggregates and copies everything into ControllerData. It then infers thumb and finger
    /// placement and handles the reset combo. The nudge, activity and hotkey steps come last
    /// because they read the data written above.
    /// </summary>
    private void readControllerInputs()
    {
        // - Sticks -
        leftStickX = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.LeftStick_Left]);
        // Each stick axis is read from one action named after a single direction, for example
        // LeftStick_Left for X.
        leftStickY = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.LeftStick_Up]);
        rightStickX = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.RightStick_Left]);
        rightStickY = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.RightStick_Up]);
        // Clicks are stored as 1 or 0 to fit the 0..1 float fields.
        leftStickPressed = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.LeftStick_Press]) ? 1 : 0;
        rightStickPressed = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.RightStick_Press]) ? 1 : 0;

        // - Analog Triggers
        leftTrigger = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.Trigger_Left]);
        rightTrigger = player.GetAxis(ControllerAction.ButtonNames[ControllerButtons.Trigger_Right]);

        // - Shoulders (BUTTONS)
        leftShoulder = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.ShoulderButton_Left]) ? 1 : 0;
        rightShoulder = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.ShoulderButton_Right]) ? 1 : 0;

        // - DPad -
        bool isDpadButtonLeft = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.DPad_Left]);
        bool isDpadButtonRight = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.DPad_Right]);
        bool isDpadButtonUp = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.DPad_Up]);
        bool isDpadButtonDown = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.DPad_Down]);
        // Example: left and right both held gives 0, left alone gives -1; Y works the same with
        // down as -1.
        if ((isDpadButtonLeft && isDpadButtonRight) || (!isDpadButtonLeft && !isDpadButtonRight))
            dpadX = 0;
        else if (isDpadButtonLeft)
            dpadX = -1;
        else if (isDpadButtonRight)
            dpadX = 1;
        if ((isDpadButtonDown && isDpadButtonUp) || (!isDpadButtonDown && !isDpadButtonUp))
            dpadY = 0;
        else if (isDpadButtonDown)
            dpadY = -1;
        else if (isDpadButtonUp)
            dpadY = 1;

        // - Face Buttons -
        buttonSouth = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.Cross]) ? 1 : 0;
        buttonNorth = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.Triangle]) ? 1 : 0;
        buttonWest = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.Square]) ? 1 : 0;
        buttonEast = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.Circle]) ? 1 : 0;

        // - Special Buttons -
        centerLeft = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.CenterButton_Left]) ? 1 : 0;
        centerRight = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.CenterButton_Right]) ? 1 : 0;
        playStationButton = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.CenterButton_Middle]) ? 1 : 0;
        touchpadButton = player.GetButton(ControllerAction.ButtonNames[ControllerButtons.TouchpadClick]) ? 1 : 0;

        bool isHoldingDpadX = Mathf.Abs(dpadX) > 0.0f;
        bool isHoldingDpadY = Mathf.Abs(dpadY) > 0.0f;
        anyFaceButtonPressed = (buttonSouth > 0.0f || buttonNorth > 0.0f || buttonWest > 0.0f || buttonEast > 0.0f) ? 1 : 0;
        anyDpadButtonPressed = (isHoldingDpadX || isHoldingDpadY) ? 1 : 0;

        // Example: D-pad up-left plus a stick click counts 3.
        controllerButtonCountLeft = 0;
        if (isHoldingDpadX) { controllerButtonCountLeft++; }
        if (isHoldingDpadY) { controllerButtonCountLeft++; }
        if (leftStickPressed > 0.0f) { controllerButtonCountLeft++; }
        if (centerLeft > 0.0f) { controllerButtonCountLeft++; }
        controllerButtonCountLeft = MathExtensions.ClampBetween(controllerButtonCountLeft, 0, 4);

        // The right side has six sources but is clamped to 4; all four face buttons plus both
        // right-side clicks still gives 4.
        controllerButtonCountRight = 0;
        if (buttonSouth > 0.0f) { controllerButtonCountRight++; }
        if (buttonNorth > 0.0f) { controllerButtonCountRight++; }
        if (buttonWest > 0.0f) { controllerButtonCountRight++; }
        if (buttonEast > 0.0f) { controllerButtonCountRight++; }
        if (rightStickPressed > 0.0f) { controllerButtonCountRight++; }
        if (centerRight > 0.0f) { controllerButtonCountRight++; }
        controllerButtonCountRight = MathExtensions.ClampBetween(controllerButtonCountRight, 0, 4);

        controllerButtonsAnyLeft = controllerButtonCountLeft > 0;
        controllerButtonsAnyRight = controllerButtonCountRight > 0;

        /* SPECIAL - Rotation */
        hasDualSense = controllerManager.HasActiveDualShock();
        controllerRotation = Quaternion.identity;
        IDualShock4Extension currentDualShock = null;
        if (hasDualSense)
        {
            currentDualShock = controllerManager.GetDualShockControllerToRead();
            controllerRotation = currentDualShock.GetOrientation();
        }

        /* SPECIAL: Touchpad */
        updateDualSenseTouches(currentDualShock);

        // Building the "final" controller data array

        /* - General - */
        ControllerData.Reset(); // Yes, this has to be the first thing called here
        ControllerData.UpdateTimestamp();
        ControllerData.ControllerName = selectedControllerName;
        ControllerData.ControllerActive = controllerActive;

        /* - Sticks - */
        ControllerData.LeftStick.x = leftStickX;
        ControllerData.LeftStick.y = leftStickY;
        ControllerData.RightStick.x = rightStickX;
        ControllerData.RightStick.y = rightStickY;
        ControllerData.LeftStickClick = leftStickPressed > 0.0f;
        ControllerData.RightStickClick = rightStickPressed > 0.0f;

        /* - Special Buttons - */
        ControllerData.ButtonOptionLeft = centerLeft > 0.0f;
        ControllerData.ButtonOptionRight = centerRight > 0.0f;
        ControllerData.ButtonHome = playStationButton > 0.0f;
        ControllerData.ButtonTouchpad = touchpadButton > 0.0f;

        /* - Face Buttons - */
        ControllerData.ButtonUp_Triangle = buttonNorth > 0.0f;
        ControllerData.ButtonLeft_Square = buttonWest > 0.0f;
        ControllerData.ButtonRight_Circle = buttonEast > 0.0f;
        ControllerData.ButtonDown_Cross = buttonSouth > 0.0f;

        /* - DPad - */
        ControllerData.DPad = new Vector2(dpadX, dpadY);

        /* - Shoulders - */
        ControllerData.LeftShoulder = leftShoulder > 0.0f;
        ControllerData.RightShoulder = rightShoulder > 0.0f;

        /* - Analog Triggers - */
        ControllerData.LeftTrigger = leftTrigger;
        ControllerData.RightTrigger = rightTrigger;

        /* - DualShock/DualSense - */
        ControllerData.HasDualSenseData = hasDualSense;
        ControllerData.Orientation = controllerRotation;
        ControllerData.ControllerButtonsAnyLeft = controllerButtonsAnyLeft;
        ControllerData.ControllerButtonsAnyRight = controllerButtonsAnyRight;
        ControllerData.ControllerButtonCountLeft = controllerButtonCountLeft;
        ControllerData.ControllerButtonCountRight = controllerButtonCountRight;

        // The transform keeps the unclamped orientation; clampQuaternion only works on the copy
        // read back from it.
        RotationTransform.transform.localRotation = hasDualSense ? controllerRotation : Quaternion.identity;

        // Limits the rotation to 60 degrees about its own axis, then brings each euler angle into
        // -180..180; a raw X of 350 becomes -10.
        Quaternion q = clampQuaternion(RotationTransform.transform.localRotation);
        Vector3 eulerAngles = new Vector3(normalizeAngle(q.eulerAngles.x), normalizeAngle(q.eulerAngles.y), normalizeAngle(q.eulerAngles.z));
        ControllerData.OrientationEuler = new Vector3(eulerAngles.y, eulerAngles.x, -eulerAngles.z); // Adjust for VTS (mirrored X)

        /* - Touchpad - */
        ControllerData.TouchCount = touchCount;
        // Finger flags require a DualSense this frame, and the position fields are written only
        // while that finger is active.
        ControllerData.TouchpadFinger1Active_Left = hasDualSense && hasTouchFingerLeft;
        if (hasDualSense && hasTouchFingerLeft)
        {
            // Maps 0..1 to -1..1 with clamping; 0.25 becomes -0.5, 1 becomes 1.
            ControllerData.TouchpadFinger1Pos_Left = new Vector2(MathExtensions.MapAndClamp(touchFingerLeftX, 0, 1, -1, 1), MathExtensions.MapAndClamp(touchFingerLeftY, 0, 1, -1, 1));
        }
        ControllerData.TouchpadFinger2Active_Right = hasDualSense && hasTouchFingerRight;
        if (hasDualSense && hasTouchFingerRight)
        {
            ControllerData.TouchpadFinger2Pos_Right = new Vector2(MathExtensions.MapAndClamp(touchFingerRightX, 0, 1, -1, 1), MathExtensions.MapAndClamp(touchFingerRightY, 0, 1, -1, 1));
        }

        /* LEFT SIDE - Finger/Thumb Location Calculation */
        bool hasLeftStickData = (Mathf.Abs(leftStickX) >= 0.001f) || (Mathf.Abs(leftStickY) >= 0.001f) || leftStickPressed >= 0.001f;
        // The 0.001 tolerance treats tiny stick noise as no input. Thumb priority is stick, then
        // left center button, then D-pad, then a touchpad finger; if none match, LeftThumb is not
        // assigned here.
        bool hasLeftButtonData = anyDpadButtonPressed > 0.001f || centerLeft >= 0.001f;
        bool hasLeftTouchpadData = ControllerData.TouchpadFinger1Active_Left;
        bool hasLeftShoulderData = leftShoulder > 0.0f;
        bool hasLeftTriggerData = leftTrigger > 0.0f;
        bool hasLeftOptionButtonData = centerLeft > 0.0f;

        if (hasLeftStickData)
            ControllerData.LeftThumb = ControllerData.ThumbPosition.OnStick;
        else if (hasLeftOptionButtonData)
            ControllerData.LeftThumb = ControllerData.ThumbPosition.OnOption;
        else if (hasLeftButtonData)
            ControllerData.LeftThumb = ControllerData.ThumbPosition.OnButtons;
        else if (hasLeftTouchpadData)
            ControllerData.LeftThumb = ControllerData.ThumbPosition.OnTouchpad;

        // Trigger and shoulder together give OnBoth, otherwise whichever one is pressed wins; with
        // neither, LeftFinger is not assigned here. Any trigger value above 0 counts.
        if (hasLeftTriggerData && hasLeftShoulderData)
            ControllerData.LeftFinger = ControllerData.FingerPosition.OnBoth;
        else if (hasLeftTriggerData)
            ControllerData.LeftFinger = ControllerData.FingerPosition.OnTrigger;
        else if (hasLeftShoulderData)
            ControllerData.LeftFinger = ControllerData.FingerPosition.OnShoulder;


        /* RIGHT SIDE - Finger/Thumb Location Calculation */
        bool hasRightStickData = (Mathf.Abs(rightStickX) >= 0.001f) || (Mathf.Abs(rightStickY) >= 0.001f) || rightStickPressed >= 0.001f;
        bool hasRightButtonData = anyFaceButtonPressed > 0.001f || centerRight >= 0.001f;
        // Parsed as (!left && clicked) || rightFinger: a touchpad click counts for the right thumb
        // only when no left finger is on the pad, while an assigned right finger always counts.
        bool hasRightTouchpadData = !hasLeftTouchpadData && touchpadButton > 0.0f || ControllerData.TouchpadFinger2Active_Right;
        bool hasRightShoulderData = rightShoulder > 0.0f;
        bool hasRightTriggerData = rightTrigger > 0.0f;
        bool hasRightOptionButtonData = centerRight > 0.0f;

        if (hasRightStickData)
            ControllerData.RightThumb = ControllerData.ThumbPosition.OnStick;
        else if (hasRightOptionButtonData)
            ControllerData.RightThumb = ControllerData.ThumbPosition.OnOption;
        else if (hasRightButtonData)
            ControllerData.RightThumb = ControllerData.ThumbPosition.OnButtons;
        else if (hasRightTouchpadData)
            ControllerData.RightThumb = ControllerData.ThumbPosition.OnTouchpad;

        if (hasRightTriggerData && hasRightShoulderData)
            ControllerData.RightFinger = ControllerData.FingerPosition.OnBoth;
        else if (hasRightTriggerData)
            ControllerData.RightFinger = ControllerData.FingerPosition.OnTrigger;
        else if (hasRightShoulderData)
            ControllerData.RightFinger = ControllerData.FingerPosition.OnShoulder;

        // Mirrored back into the inspector fields.
        leftThumbPos = ControllerData.LeftThumb;
        rightThumbPos = ControllerData.RightThumb;
        leftFingerPos = ControllerData.LeftFinger;
        rightFingerPos = ControllerData.RightFinger;

        /* SPECIAL - DualSense Reset Orientation */
        if (ControllerData.HasDualSenseData && currentDualShock != null && allowResetWithButtonCombo)
        {
            var allButtonConditions =
                  ControllerData.LeftShoulder && ControllerData.RightShoulder
                  && ControllerData.LeftTrigger > 0.92f && ControllerData.RightTrigger > 0.92f
                  && ControllerData.ButtonUp_Triangle;
            if (allButtonConditions)
            {
                orientationResetHoldTimer += Time.deltaTime;
                if (orientationResetHoldTimer >= ORIENTATION_RESET_HOLD_DURATION)
                {
                    Debug.Log($"{LOG_TAG} Resetting controller orientation...");
                    allowResetWithButtonCombo = false;
                    // Invoke re-enables the combo after 1.1 seconds; until then this branch is
                    // skipped and the progress reads 0.
                    Invoke(nameof(allowResetWithButtonComboAgain), 1.1f);
                    // The calibration angle is taken before ResetOrientation, from the orientation
                    // the device reports just before the reset, and clamped to plus or minus
                    // DUALSENSE_CALIB_X_CLAMP.
                    dualShockUpDownCalibration = MathExtensions.ClampBetween(currentDualShock.GetOrientation().eulerAngles.x, -DUALSENSE_CALIB_X_CLAMP, DUALSENSE_CALIB_X_CLAMP);
                    currentDualShock.ResetOrientation();
                    orientationResetHoldTimer = 0;
                    vibrateShort();
                }
            }
            else
            {
                orientationResetHoldTimer = 0;
            }
            // Progress for the UI: 0.67 seconds held gives 0.5. It falls to 0 on the reset frame
            // because the timer was just cleared.
            ControllerData.OrientationResetPercent = MathExtensions.Clamp01(orientationResetHoldTimer / ORIENTATION_RESET_HOLD_DURATION);
        }
        else
        {
            orientationResetHoldTimer = 0;
            ControllerData.OrientationResetPercent = 0;
        }

        // These three steps read the ControllerData filled above; the hotkey step also reads the
        // swipe flags set by updateDualSenseTouches.
        updateControllerTiltNudge();

        updateControllerActivity();

        updateKeyPressesForHotkeyCheck();
    }

    /// <summary>
    /// Computes a sideways nudge tilt: left-group inputs push positive, right-group inputs
    /// negative, so pressing both sides cancels. With strength 0.52, Square alone targets 0.52 and
    /// Square plus Cross targets 0. The sticks then subtract their average X times
    /// Nudge_StickTiltStrength.
    /// </summary>
    private void updateControllerTiltNudge()
    {
        // Rebuilt from zero each frame. D-pad up or down and the right stick click are in the
        // positive group, and the left stick click is in the negative group.
        tiltZ = 0;
        // Positive
        if (ControllerData.ButtonOptionLeft || ControllerData.DPad.x < 0 || ControllerData.DPad.y != 0 || ControllerData.ButtonLeft_Square || ControllerData.LeftShoulder || ControllerData.LeftTrigger > 0.15f || ControllerData.RightStickClick)
        {
            tiltZ += Nudge_ButtonPressStrength;
        }
        // Negative
        if (ControllerData.ButtonOptionRight || ControllerData.ButtonUp_Triangle || ControllerData.ButtonRight_Circle || ControllerData.ButtonDown_Cross || ControllerData.DPad.x > 0 || ControllerData.RightShoulder || ControllerData.RightTrigger > 0.15f || ControllerData.LeftStickClick)
        {
            tiltZ -= Nudge_ButtonPressStrength;
        }
        // Stick adds feel when moving analog sticks and attached "additional spine bone" in VTS is moving
        tiltZ -= MathExtensions.Average(MathExtensions.ClampPlusMinusOne(ControllerData.LeftStick.x), MathExtensions.ClampPlusMinusOne(ControllerData.RightStick.x)) * Nudge_StickTiltStrength;
        // Example for the stick term with strength 1: left X 1 and right X 0 average to 0.5,
        // lowering the target by 0.5.
        tiltZTarget = tiltZ;
        // Exponential smoothing: at 60 fps the factor is about 0.206, so moving from 0 toward 0.52
        // reaches about 0.107 after one frame. Mathf.Lerp clamps the factor to 1 at very low frame
        // rates.
        tiltZCurr = Mathf.Lerp(tiltZCurr, tiltZTarget, Time.deltaTime * 12.33f);
        // Snaps tiny residuals to exactly 0 so the output settles.
        tiltZ = Mathf.Abs(tiltZCurr) < 0.0001f ? 0 : tiltZCurr;
        ControllerData.ControllerNudge = tiltZ;
    }

    /// <summary>
    /// Drives the config-tab activity indicator with one pulse for buttons and one for axes. While
    /// the General tab is not visible it resets the indicator once and returns. The previous-frame
    /// values are left untouched then, so the first visible frame compares against the last visible
    /// one.
    /// </summary>
    private void updateControllerActivity()
    {
        if (!ConfigWindowController.IsConfigWindowVisible() || !GeneralConfigTab.IsSelected() || controllerManager.IsSelectedControllerOffOption())
        {
            if (!hasResetActivityIndicator)
            {
                ActivityIndicator.ResetActivity();
                hasResetActivityIndicator = true;
            }
            return;
        }
        else
        {
            hasResetActivityIndicator = false;
        }

        // ReadControllerInputs() still is being called even when config tab is being viewed, so I shortcircuited activity-relevant controller input readings
        if (controllerActivityButtons > 0)
        {
            // Linear fade: each second removes 1/0.223, so a full pulse lasts about 0.223 seconds.
            controllerActivityButtons = Mathf.Max(0.0f, controllerActivityButtons - Time.deltaTime / ACTIVITY_FADE_DURATION);
        }
        if (controllerActivityAxis > 0)
        {
            controllerActivityAxis = Mathf.Max(0.0f, controllerActivityAxis - Time.deltaTime / ACTIVITY_FADE_DURATION);
        }

        // Counts every pressed input, including the home and touchpad buttons and triggers beyond
        // the 0.13 deadzone.
        int currActivityButtonCount = 0;
        if (buttonSouth > 0)
        {
            currActivityButtonCount++;
        }
        if (buttonNorth > 0)
        {
            currActivityButtonCount++;
        }
        if (buttonWest > 0)
        {
            currActivityButtonCount++;
        }
        if (buttonEast > 0)
        {
            currActivityButtonCount++;
        }
        if (leftStickPressed > 0)
        {
            currActivityButtonCount++;
        }
        if (rightStickPressed > 0)
        {
            currActivityButtonCount++;
        }
        if (centerLeft > 0)
        {
            currActivityButtonCount++;
        }
        if (centerRight > 0)
        {
            currActivityButtonCount++;
        }
        if (playStationButton > 0)
        {
            currActivityButtonCount++;
        }
        if (touchpadButton > 0)
        {
            currActivityButtonCount++;
        }
        if (leftShoulder > 0)
        {
            currActivityButtonCount++;
        }
        if (rightShoulder > 0)
        {
            currActivityButtonCount++;
        }
        if (leftTrigger > ACTIVITY_STICK_DEADZONE)
        {
            currActivityButtonCount++;
        }
        if (rightTrigger > ACTIVITY_STICK_DEADZONE)
        {
            currActivityButtonCount++;
        }
        // Only an increase starts a pulse. Going from one held input to two fires, going from two
        // to one does not, and holding steady does not.
        if (currActivityButtonCount > prevActivityButtonCount)
        {
            controllerActivityButtons = 1.0f;
        }
        prevActivityButtonCount = currActivityButtonCount;
        // The axis pulse fires when any stick moved more than 0.13 since the last visible frame or
        // any D-pad axis changed at all; left X going from 0.05 to 0.20 fires.
        bool hasAnyPsychicChange = Mathf.Abs(leftStickX - prevActivityLSX) > ACTIVITY_STICK_DEADZONE
            || Mathf.Abs(leftStickY - prevActivityLSY) > ACTIVITY_STICK_DEADZONE
            || Mathf.Abs(rightStickX - prevActivityRSX) > ACTIVITY_STICK_DEADZONE
            || Mathf.Abs(rightStickY - prevActivityRSY) > ACTIVITY_STICK_DEADZONE
            || Mathf.Abs(dpadX - prevActivityDpadX) > 0
            || Mathf.Abs(dpadY - prevActivityDpadY) > 0;
        prevActivityLSX = leftStickX;
        prevActivityLSY = leftStickY;
        prevActivityRSX = rightStickX;
        prevActivityRSY = rightStickY;
        prevActivityDpadX = dpadX;
        prevActivityDpadY = dpadY;
        if (hasAnyPsychicChange)
        {
            controllerActivityAxis = 1.0f;
        }

        ControllerData.ControllerActivity_Buttons = controllerActivityButtons;
        ControllerData.ControllerActivity_Axes = controllerActivityAxis;
        ActivityIndicator.SetActivity(ControllerData.ControllerActivity_Buttons, ControllerData.ControllerActivity_Axes);
    }

    /// <summary>
    /// Invoked 1.1 seconds after a combo reset.
    /// </summary>
    private void allowResetWithButtonComboAgain()
    {
        allowResetWithButtonCombo = true;
    }

    /// <summary>
    /// Returns ControllerData, the indicator and every mirror field to idle; used when Off is
    /// selected. Thumbs default to OnStick and fingers to OnShoulder here.
    /// </summary>
    private void resetInternalData()
    {
        ControllerData.Reset();
        ControllerData.ResetFingerPositionOnController();
        ActivityIndicator.ResetActivity();

        orientationResetHoldTimer = 0;
        controllerActive = false;
        leftStickX = 0;
        leftStickY = 0;
        rightStickX = 0;
        rightStickY = 0;
        leftStickPressed = 0;
        rightStickPressed = 0;
        leftTrigger = 0;
        rightTrigger = 0;
        dpadX = 0;
        dpadY = 0;
        buttonSouth = 0;
        buttonNorth = 0;
        buttonWest = 0;
        buttonEast = 0;
        leftShoulder = 0;
        rightShoulder = 0;
        centerRight = 0;
        centerLeft = 0;
        playStationButton = 0;
        touchpadButton = 0;
        hasDualSense = false;
        controllerRotation = Quaternion.identity;
        anyFaceButtonPressed = 0;
        anyDpadButtonPressed = 0;
        controllerActivityButtons = 0;
        controllerActivityAxis = 0;
        prevActivityButtonCount = 0;
        prevActivityLSX = 0;
        prevActivityLSY = 0;
        prevActivityRSX = 0;
        prevActivityRSY = 0;
        prevActivityDpadX = 0;
        prevActivityDpadY = 0;
        leftThumbPos = ControllerData.ThumbPosition.OnStick;
        rightThumbPos = ControllerData.ThumbPosition.OnStick;
        leftFingerPos = ControllerData.FingerPosition.OnShoulder;
        rightFingerPos = ControllerData.FingerPosition.OnShoulder;
        touchCount = 0;
        hasTouchFingerLeft = false;
        hasTouchFingerRight = false;
        touchFingerRightX = 0;
        touchFingerRightY = 0;
        touchFingerLeftX = 0;
        touchFingerLeftY = 0;
        leftFingerId = -1;
        rightFingerId = -1;
    }

    /// <summary>
    /// Walks up to maxTouches touch slots, binds touch IDs to a left and a right finger, records
    /// their positions and recognises swipes. A swipe direction is chosen once per touch, from
    /// movement relative to where the touch began, and stays reported until the finger lifts.
    /// </summary>
    private void updateDualSenseTouches(IDualShock4Extension currentDualShock)
    {
        if (!hasDualSense || currentDualShock == null)
        {
            return;
        }

        currentDualShock = controllerManager.GetDualShockControllerToRead();
        controllerRotation = currentDualShock.GetOrientation();
        int maxTouches = currentDualShock.maxTouches;

        // The device count is only a starting value; it is recomputed from the assigned fingers at
        // the end.
        touchCount = currentDualShock.touchCount;
        hasTouchFingerLeft = false;
        hasTouchFingerRight = false;

        swipeUp = swipeDown = swipeLeft = swipeRight = false;

        for (int i = 0; i < maxTouches; i++)
        {
            // Position and ID are read for inactive slots too, and the ID is used for cleanup
            // below.
            bool isTouchActive = currentDualShock.IsTouching(i);
            int touchId = currentDualShock.GetTouchId(i);
            currentDualShock.GetTouchPosition(i, out Vector2 touchPos);

            if (isTouchActive)
            {
                // New touch start
                if (!touchStartPositions.ContainsKey(touchId))
                {
                    // First active frame of this ID: its start is stored and it begins Pending.
                    touchStartPositions[touchId] = touchPos;
                    swipeStates[touchId] = SwipeState.Pending;
                    swipeDirections[touchId] = null;
                }

                // An ID that is already bound keeps its side wherever it moves.
                if (touchId == this.leftFingerId)
                {
                    hasTouchFingerLeft = true;
                    touchFingerLeftX = touchPos.x;
                    touchFingerLeftY = touchPos.y;
                }
                else if (touchId == this.rightFingerId)
                {
                    hasTouchFingerRight = true;
                    touchFingerRightX = touchPos.x;
                    touchFingerRightY = touchPos.y;
                }
                else
                {
                    // An unbound touch takes the left side if that side is free and either the
                    // right finger is already active this frame or the touch lies in the left half
                    // (x below 0.5).
                    if (!hasTouchFingerLeft && this.leftFingerId == -1)
                    {
                        if (hasTouchFingerRight || touchPos.x < 0.5f)
                        {
                            this.leftFingerId = touchId;
                        }

                        if (this.leftFingerId != -1)
                        {
                            hasTouchFingerLeft = true;
                            touchFingerLeftX = touchPos.x;
                            touchFingerLeftY = touchPos.y;
                        }
                    }

                    // The right side is taken when it is free and either a left finger is active
                    // this frame or the touch lies at x 0.5 or more.
                    if (!hasTouchFingerRight && this.rightFingerId == -1)
                    {
                        if (hasTouchFingerLeft || touchPos.x >= 0.5f)
                        {
                            this.rightFingerId = touchId;
                        }

                        if (this.rightFingerId != -1)
                        {
                            hasTouchFingerRight = true;
                            touchFingerRightX = touchPos.x;
                            touchFingerRightY = touchPos.y;
                        }
                    }
                }

                // Pending touches are tested against the thresholds, measured from their start
                // position.
                if (swipeStates[touchId] == SwipeState.Pending)
                {
                    Vector2 start = touchStartPositions[touchId];
                    Vector2 move = touchPos - start;

                    float absX = Mathf.Abs(move.x);
                    float absY = Mathf.Abs(move.y);

                    // Ties go to vertical, because isVertical uses >=.
                    bool isHorizontal = absX > absY;
                    bool isVertical = absY >= absX;

                    // Example: a move of (0.30, 0.10) passes 0.18 with ratio 0.33 and locks Right.
                    // A move of (0.30, 0.20) has ratio 0.67 and becomes Invalid, so that touch can
                    // never swipe.
                    if (isHorizontal && absX > swipeThreshold_X)
                    {
                        float diagonalRatio = absY / absX;
                        if (diagonalRatio <= diagonalTolerance)
                        {
                            if (move.x > 0)
                            {
                                swipeRight = true;
                                swipeDirections[touchId] = "Right";
                            }
                            else
                            {
                                swipeLeft = true;
                                swipeDirections[touchId] = "Left";
                            }
                            swipeStates[touchId] = SwipeState.Locked;
                        }
                        else
                        {
                            swipeStates[touchId] = SwipeState.Invalid;
                        }
                    }
                    else if (isVertical && absY > swipeThreshold_Y)
                    {
                        // Example: a move of (0.05, -0.25) passes 0.21 with ratio 0.2 and locks
                        // Down, because y decreased.
                        float diagonalRatio = absX / absY;
                        if (diagonalRatio <= diagonalTolerance)
                        {
                            if (move.y > 0)
                            {
                                swipeUp = true;
                                swipeDirections[touchId] = "Up";
                            }
                            else
                            {
                                swipeDown = true;
                                swipeDirections[touchId] = "Down";
                            }
                            swipeStates[touchId] = SwipeState.Locked;
                        }
                        else
                        {
                            swipeStates[touchId] = SwipeState.Invalid;
                        }
                    }
                }
                else if (swipeStates[touchId] == SwipeState.Locked)
                {
                    // Locked touches raise their flag again every frame, so the hotkey step sees
                    // one press when the swipe locks and one release when the finger lifts.
                    string dir = swipeDirections[touchId];
                    if (dir == "Left") swipeLeft = true;
                    else if (dir == "Right") swipeRight = true;
                    else if (dir == "Up") swipeUp = true;
                    else if (dir == "Down") swipeDown = true;
                }
            }
            else
            {
                // Finger lifted, clean up
                if (touchStartPositions.ContainsKey(touchId))
                {
                    // Removal on lift lets a later touch with the same ID start a fresh swipe.
                    touchStartPositions.Remove(touchId);
                }

                if (swipeStates.ContainsKey(touchId))
                {
                    swipeStates.Remove(touchId);
                }

                if (swipeDirections.ContainsKey(touchId))
                {
                    swipeDirections.Remove(touchId);
                }
            }
        }

        // Recounted as assigned fingers, 0 to 2.
        touchCount = 0;
        if (hasTouchFingerLeft)
        {
            touchCount++;
        }
        if (hasTouchFingerRight)
        {
            touchCount++;
        }

        // A binding whose ID was not seen active this frame is released, freeing that side for the
        // next new touch.
        if (!hasTouchFingerLeft && leftFingerId != -1)
        {
            leftFingerId = -1;
        }
        if (!hasTouchFingerRight && rightFingerId != -1)
        {
            rightFingerId = -1;
        }
    }

    /// <summary>
    /// UI handler for Reset Orientation. Unlike the button combo it ignores the cool-down. It does
    /// nothing on platforms without controller input or when no DualShock can be read.
    /// </summary>
    public void ResetDualSenseOrientationButtonClicked()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }

        var currentDualShock = controllerManager.GetDualShockControllerToRead();
        if (currentDualShock != null)
        {
            Debug.Log($"{LOG_TAG} Clicked \"Reset Orientation\" button. Resetting controller orientation...");
            InfoPushdown.Instance().Push(InfoPushdownType.Cat, L.GetString("controller_setup_ds_reset"), 200, 6.2f, false, RESET_DS_PUSHDOWN_ID, true);
            // The calibration angle is stored before the reset, as on the combo path.
            dualShockUpDownCalibration = MathExtensions.ClampBetween(currentDualShock.GetOrientation().eulerAngles.x, -DUALSENSE_CALIB_X_CLAMP, DUALSENSE_CALIB_X_CLAMP);
            currentDualShock.ResetOrientation();
            vibrateShort();
        }
    }

    /// <summary>
    /// Short rumble confirming a reset; skipped when the device reports no vibration motors.
    /// </summary>
    private void vibrateShort()
    {
        if (!VIBRATE_WHEN_CALIBTATING_DUALSENSE)
        {
            return;
        }

        var currentDualShock = controllerManager.GetDualShockControllerToRead();
        if (currentDualShock != null && currentDualShock.vibrationMotorCount > 0)
        {
            // The motor strengths reuse the swipe threshold constants: the first two SetVibration
            // arguments get 0.21 and the last two get 0.18.
            float strongMotor = swipeThreshold_X;
            float weakMotor = swipeThreshold_Y;
            currentDualShock.SetVibration(weakMotor, weakMotor, strongMotor, strongMotor);
        }
    }

    /// <summary>
    /// Skipped entirely on platforms without controller input.
    /// </summary>
    private void calculateTrackingParameters()
    {
        if (PlatformHelper.SupportsControllerInput)
        {
            paramCalculator.CalculateParameters();
        }
    }

    /// <summary>
    /// Examples: 370 becomes 10 and 200 becomes -160. Since % keeps the sign, negative input works
    /// too: -200 becomes 160.
    /// </summary>
    private float normalizeAngle(float angle)
    {
        angle %= 360f;
        if (angle > 180f) angle -= 360f;
        if (angle < -180f) angle += 360f;
        return angle;
    }

    /// <summary>
    /// Caps the total rotation at maxAngleDegrees while keeping the axis. For example, 90 degrees
    /// about Y becomes 60 about Y, and 300 degrees about an axis first becomes 60 about the
    /// reversed axis.
    /// </summary>
    private Quaternion clampQuaternion(Quaternion q, float maxAngleDegrees = 60.0f)
    {
        q = q.normalized;

        q.ToAngleAxis(out float angle, out Vector3 axis);

        // A near-zero axis gives no usable rotation, so identity is returned.
        if (axis.sqrMagnitude < 0.000001f)
        {
            return Quaternion.identity;
        }

        // The angle is flipped to the short way round, which keeps it within 0..180, so only the
        // upper clamp bound ever applies.
        if (angle > 180f)
        {
            angle = 360f - angle;
            axis = -axis;
        }

        return Quaternion.AngleAxis(Mathf.Clamp(angle, -maxAngleDegrees, maxAngleDegrees), axis.normalized);
    }

    /// <summary>
    /// Turns ControllerData states into hotkey edge events. Each input is compared with its _Prev
    /// copy in ControllerData, and HandleControllerKeyUpDown is called only on a change, with true
    /// for down and false for up; _Prev is updated after the call.
    /// </summary>
    private void updateKeyPressesForHotkeyCheck()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }
        ControllerData.Hotkey_ButtonTriangle = ControllerData.ButtonUp_Triangle;
        if (ControllerData.Hotkey_ButtonTriangle_Prev != ControllerData.Hotkey_ButtonTriangle)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerTriangle, ControllerData.Hotkey_ButtonTriangle);
            ControllerData.Hotkey_ButtonTriangle_Prev = ControllerData.Hotkey_ButtonTriangle;
        }
        ControllerData.Hotkey_ButtonCross = ControllerData.ButtonDown_Cross;
        if (ControllerData.Hotkey_ButtonCross_Prev != ControllerData.Hotkey_ButtonCross)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerCross, ControllerData.Hotkey_ButtonCross);
            ControllerData.Hotkey_ButtonCross_Prev = ControllerData.Hotkey_ButtonCross;
        }
        ControllerData.Hotkey_ButtonSquare = ControllerData.ButtonLeft_Square;
        if (ControllerData.Hotkey_ButtonSquare_Prev != ControllerData.Hotkey_ButtonSquare)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerSquare, ControllerData.Hotkey_ButtonSquare);
            ControllerData.Hotkey_ButtonSquare_Prev = ControllerData.Hotkey_ButtonSquare;
        }
        ControllerData.Hotkey_ButtonCircle = ControllerData.ButtonRight_Circle;
        if (ControllerData.Hotkey_ButtonCircle_Prev != ControllerData.Hotkey_ButtonCircle)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerCircle, ControllerData.Hotkey_ButtonCircle);
            ControllerData.Hotkey_ButtonCircle_Prev = ControllerData.Hotkey_ButtonCircle;
        }
        ControllerData.Hotkey_LeftShoulder = ControllerData.LeftShoulder;
        if (ControllerData.Hotkey_LeftShoulder_Prev != ControllerData.Hotkey_LeftShoulder)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftShoulder, ControllerData.Hotkey_LeftShoulder);
            ControllerData.Hotkey_LeftShoulder_Prev = ControllerData.Hotkey_LeftShoulder;
        }
        ControllerData.Hotkey_RightShoulder = ControllerData.RightShoulder;
        if (ControllerData.Hotkey_RightShoulder_Prev != ControllerData.Hotkey_RightShoulder)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightShoulder, ControllerData.Hotkey_RightShoulder);
            ControllerData.Hotkey_RightShoulder_Prev = ControllerData.Hotkey_RightShoulder;
        }
        // Triggers count as pressed at 0.53 or more.
        ControllerData.Hotkey_LeftTrigger = ControllerData.LeftTrigger >= 0.53f;
        if (ControllerData.Hotkey_LeftTrigger_Prev != ControllerData.Hotkey_LeftTrigger)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftTrigger, ControllerData.Hotkey_LeftTrigger);
            ControllerData.Hotkey_LeftTrigger_Prev = ControllerData.Hotkey_LeftTrigger;
        }
        ControllerData.Hotkey_RightTrigger = ControllerData.RightTrigger >= 0.53f;
        if (ControllerData.Hotkey_RightTrigger_Prev != ControllerData.Hotkey_RightTrigger)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightTrigger, ControllerData.Hotkey_RightTrigger);
            ControllerData.Hotkey_RightTrigger_Prev = ControllerData.Hotkey_RightTrigger;
        }
        ControllerData.Hotkey_LeftStickClick = ControllerData.LeftStickClick;
        if (ControllerData.Hotkey_LeftStickClick_Prev != ControllerData.Hotkey_LeftStickClick)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftStickClick, ControllerData.Hotkey_LeftStickClick);
            ControllerData.Hotkey_LeftStickClick_Prev = ControllerData.Hotkey_LeftStickClick;
        }
        ControllerData.Hotkey_RightStickClick = ControllerData.RightStickClick;
        if (ControllerData.Hotkey_RightStickClick_Prev != ControllerData.Hotkey_RightStickClick)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightStickClick, ControllerData.Hotkey_RightStickClick);
            ControllerData.Hotkey_RightStickClick_Prev = ControllerData.Hotkey_RightStickClick;
        }
        ControllerData.Hotkey_ButtonOptionLeft = ControllerData.ButtonOptionLeft;
        if (ControllerData.Hotkey_ButtonOptionLeft_Prev != ControllerData.Hotkey_ButtonOptionLeft)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerOptionLeft, ControllerData.Hotkey_ButtonOptionLeft);
            ControllerData.Hotkey_ButtonOptionLeft_Prev = ControllerData.Hotkey_ButtonOptionLeft;
        }
        ControllerData.Hotkey_ButtonOptionRight = ControllerData.ButtonOptionRight;
        if (ControllerData.Hotkey_ButtonOptionRight_Prev != ControllerData.Hotkey_ButtonOptionRight)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerOptionRight, ControllerData.Hotkey_ButtonOptionRight);
            ControllerData.Hotkey_ButtonOptionRight_Prev = ControllerData.Hotkey_ButtonOptionRight;
        }
        ControllerData.Hotkey_ButtonHome = ControllerData.ButtonHome;
        if (ControllerData.Hotkey_ButtonHome_Prev != ControllerData.Hotkey_ButtonHome)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerHome, ControllerData.Hotkey_ButtonHome);
            ControllerData.Hotkey_ButtonHome_Prev = ControllerData.Hotkey_ButtonHome;
        }
        ControllerData.Hotkey_ButtonTouchpad = ControllerData.ButtonTouchpad;
        if (ControllerData.Hotkey_ButtonTouchpad_Prev != ControllerData.Hotkey_ButtonTouchpad)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerTouchpad, ControllerData.Hotkey_ButtonTouchpad);
            ControllerData.Hotkey_ButtonTouchpad_Prev = ControllerData.Hotkey_ButtonTouchpad;
        }
        // D-pad values are -1, 0 or 1 here, so 0.81 simply means pressed.
        const float dpadThreshold = 0.81f;
        ControllerData.Hotkey_DpadUp = ControllerData.DPad.y > dpadThreshold;
        if (ControllerData.Hotkey_DpadUp_Prev != ControllerData.Hotkey_DpadUp)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerDpadUp, ControllerData.Hotkey_DpadUp);
            ControllerData.Hotkey_DpadUp_Prev = ControllerData.Hotkey_DpadUp;
        }
        ControllerData.Hotkey_DpadDown = ControllerData.DPad.y < -dpadThreshold;
        if (ControllerData.Hotkey_DpadDown_Prev != ControllerData.Hotkey_DpadDown)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerDpadDown, ControllerData.Hotkey_DpadDown);
            ControllerData.Hotkey_DpadDown_Prev = ControllerData.Hotkey_DpadDown;
        }
        ControllerData.Hotkey_DpadLeft = ControllerData.DPad.x < -dpadThreshold;
        if (ControllerData.Hotkey_DpadLeft_Prev != ControllerData.Hotkey_DpadLeft)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerDpadLeft, ControllerData.Hotkey_DpadLeft);
            ControllerData.Hotkey_DpadLeft_Prev = ControllerData.Hotkey_DpadLeft;
        }
        ControllerData.Hotkey_DpadRight = ControllerData.DPad.x > dpadThreshold;
        if (ControllerData.Hotkey_DpadRight_Prev != ControllerData.Hotkey_DpadRight)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerDpadRight, ControllerData.Hotkey_DpadRight);
            ControllerData.Hotkey_DpadRight_Prev = ControllerData.Hotkey_DpadRight;
        }
        // A stick must be pushed past 0.87 along one axis; a diagonal at (0.7, 0.7) triggers
        // neither direction.
        const float analogThreshold = 0.87f;
        ControllerData.Hotkey_LeftStickUp = ControllerData.LeftStick.y > analogThreshold;
        if (ControllerData.Hotkey_LeftStickUp_Prev != ControllerData.Hotkey_LeftStickUp)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftStickUp, ControllerData.Hotkey_LeftStickUp);
            ControllerData.Hotkey_LeftStickUp_Prev = ControllerData.Hotkey_LeftStickUp;
        }
        ControllerData.Hotkey_LeftStickDown = ControllerData.LeftStick.y < -analogThreshold;
        if (ControllerData.Hotkey_LeftStickDown_Prev != ControllerData.Hotkey_LeftStickDown)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftStickDown, ControllerData.Hotkey_LeftStickDown);
            ControllerData.Hotkey_LeftStickDown_Prev = ControllerData.Hotkey_LeftStickDown;
        }
        ControllerData.Hotkey_LeftStickLeft = ControllerData.LeftStick.x < -analogThreshold;
        if (ControllerData.Hotkey_LeftStickLeft_Prev != ControllerData.Hotkey_LeftStickLeft)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftStickLeft, ControllerData.Hotkey_LeftStickLeft);
            ControllerData.Hotkey_LeftStickLeft_Prev = ControllerData.Hotkey_LeftStickLeft;
        }
        ControllerData.Hotkey_LeftStickRight = ControllerData.LeftStick.x > analogThreshold;
        if (ControllerData.Hotkey_LeftStickRight_Prev != ControllerData.Hotkey_LeftStickRight)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerLeftStickRight, ControllerData.Hotkey_LeftStickRight);
            ControllerData.Hotkey_LeftStickRight_Prev = ControllerData.Hotkey_LeftStickRight;
        }
        ControllerData.Hotkey_RightStickUp = ControllerData.RightStick.y > analogThreshold;
        if (ControllerData.Hotkey_RightStickUp_Prev != ControllerData.Hotkey_RightStickUp)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightStickUp, ControllerData.Hotkey_RightStickUp);
            ControllerData.Hotkey_RightStickUp_Prev = ControllerData.Hotkey_RightStickUp;
        }
        ControllerData.Hotkey_RightStickDown = ControllerData.RightStick.y < -analogThreshold;
        if (ControllerData.Hotkey_RightStickDown_Prev != ControllerData.Hotkey_RightStickDown)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightStickDown, ControllerData.Hotkey_RightStickDown);
            ControllerData.Hotkey_RightStickDown_Prev = ControllerData.Hotkey_RightStickDown;
        }
        ControllerData.Hotkey_RightStickLeft = ControllerData.RightStick.x < -analogThreshold;
        if (ControllerData.Hotkey_RightStickLeft_Prev != ControllerData.Hotkey_RightStickLeft)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightStickLeft, ControllerData.Hotkey_RightStickLeft);
            ControllerData.Hotkey_RightStickLeft_Prev = ControllerData.Hotkey_RightStickLeft;
        }
        ControllerData.Hotkey_RightStickRight = ControllerData.RightStick.x > analogThreshold;
        if (ControllerData.Hotkey_RightStickRight_Prev != ControllerData.Hotkey_RightStickRight)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerRightStickRight, ControllerData.Hotkey_RightStickRight);
            ControllerData.Hotkey_RightStickRight_Prev = ControllerData.Hotkey_RightStickRight;
        }
        // A locked swipe reads as held until its finger lifts, giving one down and one up event
        // per swipe.
        ControllerData.Hotkey_SwipeLeft = swipeLeft;
        if (ControllerData.Hotkey_SwipeLeft_Prev != ControllerData.Hotkey_SwipeLeft)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerSwipeLeft, ControllerData.Hotkey_SwipeLeft);
            ControllerData.Hotkey_SwipeLeft_Prev = ControllerData.Hotkey_SwipeLeft;
        }
        ControllerData.Hotkey_SwipeRight = swipeRight;
        if (ControllerData.Hotkey_SwipeRight_Prev != ControllerData.Hotkey_SwipeRight)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerSwipeRight, ControllerData.Hotkey_SwipeRight);
            ControllerData.Hotkey_SwipeRight_Prev = ControllerData.Hotkey_SwipeRight;
        }
        ControllerData.Hotkey_SwipeUp = swipeUp;
        if (ControllerData.Hotkey_SwipeUp_Prev != ControllerData.Hotkey_SwipeUp)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerSwipeUp, ControllerData.Hotkey_SwipeUp);
            ControllerData.Hotkey_SwipeUp_Prev = ControllerData.Hotkey_SwipeUp;
        }
        ControllerData.Hotkey_SwipeDown = swipeDown;
        if (ControllerData.Hotkey_SwipeDown_Prev != ControllerData.Hotkey_SwipeDown)
        {
            HotkeyController.HandleControllerKeyUpDown(RestrictedRawKey.ControllerSwipeDown, ControllerData.Hotkey_SwipeDown);
            ControllerData.Hotkey_SwipeDown_Prev = ControllerData.Hotkey_SwipeDown;
        }
    }
}
