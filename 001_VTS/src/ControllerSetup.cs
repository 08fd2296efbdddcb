/*
 * Runs a guided, step-by-step button mapping for one selected joystick with Rewired, and loads,
 * saves and resets the stored per-controller mappings. A setup begins in SetupButtonClicked with a
 * yes/no prompt. After a Yes, decidedRunSetup builds the shared step list, swaps the controller's
 * existing Default map for an empty one, and sets setupRunning. From then on Update drives the
 * sequence each frame. Release steps wait for the controller to go quiet, and other steps start
 * the InputMapper, whose InputMappedEvent (or a skip routed through OnStopped) advances setupStep.
 * After the last step the filled map is installed and saved through the user data store;
 * CancelSetup, a disconnect of that controller, or OnDestroy puts the previous map back instead.
 */
using System;
using UnityEngine;
using Rewired;
using System.Collections.Generic;
using InfoWindowNamespace;
using System.IO;
using Rewired.Data;
using System.Linq;

public class ControllerSetup : SingletonMonoBehaviour<ControllerSetup>
{
    private const string LOG_TAG = "[VTSControllerInput]";
    /// <summary>
    /// File name the user data store reads and writes; LoadControllerMappingsFromFile points the
    /// store's directory at the config folder and sets this name.
    /// </summary>
    public const string CONTROLLER_SETUP_FILE_NAME = "vts_controller_settings.json";
    private const string CONTROLLER_CATEGORY = "Default"; // see https://guavaman.com/projects/rewired/docs/HowTo-Map/Setup.html#ControllerMaps
    private const string CONTROLLER_LAYOUT = "Default"; // see https://guavaman.com/projects/rewired/docs/HowTo-Map/Setup.html#ControllerMaps

    /// <summary>
    /// Copied into every step's countdown each time prepareSetupSteps runs, so each release step
    /// lasts at least this long.
    /// </summary>
    private const float NEXT_TIME_GENERAL_WAIT = 0.2f; // seconds; time to wait between input setup steps.
    /// <summary>
    /// Axes count as idle only when the controller's last axis activity is older than this, checked
    /// once a release step's countdown has run out.
    /// </summary>
    private const float NEXT_TIME_NO_PRESS = 0.11f; // seconds; time to wait after input setup step for buttons to be released (if not all right away already)

    // --- Controller Setup ---
    private ControllerMap mapBeforeSetup = null;
    /// <summary>
    /// Empty map created when setup starts. Each mapped step writes into it, and it is installed on
    /// finish or removed on cancel.
    /// </summary>
    private ControllerMap mapDuringSetup = null;
    /// <summary>
    /// Built once and shared by all instances. Update decrements the countdowns of its
    /// ReleaseAllButtons entries, so prepareSetupSteps refills them before every run.
    /// </summary>
    private static List<ControllerSetupStepDetails> setupStepsList = null;  //normally static since it never changes
    /// <summary>
    /// Device instance GUIDs whose stored mapping has already been loaded. Because it is static,
    /// each physical controller is loaded at most once per process, and its entry is added before
    /// the load is tried.
    /// </summary>
    private static HashSet<Guid> loadedControllerGUIDs = new HashSet<Guid>();
    /// <summary>
    /// Its directory, file name and enabled flag are set in LoadControllerMappingsFromFile before
    /// any load.
    /// </summary>
    public UserDataStore_File ReInputUserDataStore;
    /// <summary>
    /// True only around the calls in SkipCurrentSetupStep, so OnStopped can tell a skip from any
    /// other stop.
    /// </summary>
    private bool skipped = false;

    // these variables open in the inspector instead of being hidden - useful for debugging
    [SerializeField]
    private bool setupRunning = false;
    /// <summary>
    /// Index into setupStepsList, not a StepCount value; 0 means idle, and Update does nothing
    /// while it is 0.
    /// </summary>
    [SerializeField]
    private int setupStep = 0;
    /// <summary>
    /// Entry at setupStep, refreshed by Update and OnInputMapped; it becomes null after
    /// CancelSetup.
    /// </summary>
    [SerializeField]
    private ControllerSetupStepDetails setupStepDetails;
    // --------------------------

    private ControllerSelectionManager controllerSelectionManager;
    private ControllerAnimator controllerAnimator;
    /// <summary>
    /// True while an animator is attached; setup and reset are refused while it is false.
    /// </summary>
    private bool widgetOpen = false;
    /// <summary>
    /// Only controls the one-time log about whether the settings file exists.
    /// </summary>
    private bool initialLoadDone = false;
    private InputMapper inputMapper;
    /// <summary>
    /// Keeps the handlers from being subscribed more than once to the mapper.
    /// </summary>
    private bool inputMapperCallbacksSetUp = false;
    /// <summary>
    /// Captured when setup starts and compared by reference in ControllerIsDisconnecting.
    /// </summary>
    private Joystick controllerBeingSetUp = null;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    // Use this for initialization
    void Start()
    {
        // Most entry points dereference this field, so they rely on Start having run first.
        controllerSelectionManager = ControllerSelectionManager.Instance();
    }

    public void LoadControllerMappingsFromFile()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        if (setupRunning)
        {
            CancelSetup();
        }

        ReInputUserDataStore.directory = IOHelper.GetConfigFolderPath();
        ReInputUserDataStore.fileName = CONTROLLER_SETUP_FILE_NAME;

        string filePath = Path.Combine(ReInputUserDataStore.directory, ReInputUserDataStore.fileName); //can't use IOHelper file path methods because existence check doesn't work on non-backslash OSs
        bool fileExists = IOHelper.CheckIfFileExists(filePath);

        // Snapshots via ToList, so controllers can be removed and added below without changing the
        // lists being iterated.
        List<Joystick> controllers = ReInput.controllers.Joysticks.ToList();
        Player player = controllerSelectionManager.GetPlayer();
        List<Joystick> playerControllers = player.controllers.Joysticks.ToList();

        // Controllers are added to the player when we want to load a setting for them.
        // This loop removes all controllers that were already added.
        foreach (Joystick c in playerControllers)
        {
            player.controllers.RemoveController(c);
        }


        // Both Load and Save below go through this store, so it is switched on before the first
        // load.
        if (!ReInputUserDataStore.isEnabled)
        {
            ReInputUserDataStore.isEnabled = true;
        }

        if (!initialLoadDone)
        {
            initialLoadDone = true;
            if (fileExists)
            {
                Debug.Log($"{LOG_TAG} Trying to read controller config file \"{CONTROLLER_SETUP_FILE_NAME}\". File found.");
            }
            else
            {
                Debug.Log($"{LOG_TAG} Trying to read controller config file \"{CONTROLLER_SETUP_FILE_NAME}\" but file does not exist. File will be created when running controller setup for the first controller.");
            }
        }

        // With no joysticks connected, the store is still loaded once while the player holds no
        // controllers.
        if (controllers.Count <= 0)
        {
            try
            {
                Debug.Log($"{LOG_TAG} Loading controller config file...");
                ReInput.userDataStore.Load();
            }
            catch
            {
                Debug.LogError($"{LOG_TAG} Failed to read controller config file \"{CONTROLLER_SETUP_FILE_NAME}\".");
            }
        }
        else
        {
            // Example: pad A was loaded earlier and pad B is newly connected. Only B is attached,
            // loaded and detached, and A's mapping is left as it is.
            foreach (Joystick joy in controllers)
            {
                //add controllers that were not added before
                Guid joyGuid = joy.identifier.deviceInstanceGuid;
                // The GUID is recorded before loading, so a failed load is not retried on later
                // calls.
                if (!loadedControllerGUIDs.Contains(joyGuid))
                {
                    //new controller found
                    loadedControllerGUIDs.Add(joyGuid);

                    // While this is the only joystick on the player, Load runs for it alone.
                    player.controllers.AddController(joy, true);

                    try
                    {
                        string joyName = joy.name == null ? "NULL" : joy.name;
                        Debug.Log($"{LOG_TAG} Loading controller config for controller \"{joyName}\" with ID {joyGuid}.");
                        ReInput.userDataStore.Load();
                    }
                    catch
                    {
                        Debug.Log($"{LOG_TAG} Failed to read controller config file \"{CONTROLLER_SETUP_FILE_NAME}\".");
                    }
                    
                    // Detached again. Only joysticks that were on the player at entry are
                    // re-attached below, so a newly found controller ends up unassigned to the
                    // player.
                    player.controllers.RemoveController(joy);
                }
            }
            // Restores the assignment captured at the start of the method.
            foreach (Joystick c in playerControllers)
            {
                player.controllers.AddController(c, true);
            }
        }

        
    }

    public void SetControllerAnimator(ControllerAnimator newControllerAnimator)
    {
        controllerAnimator = newControllerAnimator;
        // A null animator marks the setup widget as closed, which blocks both setup and reset.
        widgetOpen = controllerAnimator != null;
    }

    /// <summary>
    /// Entry point for the setup button. It refuses when the selection is disconnected or is the
    /// all-controllers entry; otherwise it asks for confirmation and continues in decidedRunSetup.
    /// </summary>
    public void SetupButtonClicked()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        string controllerName = controllerSelectionManager.GetSelectedControllerName();
        string controllerNameQuoted = StringHelper.GetInQuotes(StringHelper.EmphasisNonBold(controllerName));
        bool connected = controllerSelectionManager.IsSelectedControllerConnected();
        if (!connected)
        {
            Debug.LogError($"{LOG_TAG} User requested controller setup but the selected controller \"{controllerName}\" is not currently connected.");
            return;
        }
        bool allControllers = controllerSelectionManager.IsSelectedControllerAllControllers();
        if (allControllers)
        {
            Debug.LogError($"{LOG_TAG} User requested controller setup but no specific controller is selected.");
            return;
        }
        YesNo.Instance().Ask(decidedRunSetup, $"{L.GetString("controller_sel_specific")} {controllerNameQuoted}\n\n{L.GetString("controller_setup_start")}");
    }

    private void decidedRunSetup(YesNoResult result)
    {
        if (result == YesNoResult.Yes)
        {
            // Rechecked because the answer arrives later, and the widget or selection may have
            // changed while the dialog was open.
            if (widgetOpen && controllerAnimator != null && controllerSelectionManager.CanRunControllerSetupRightNow())
            {
                Debug.Log($"{LOG_TAG} User decided to run controller setup. Starting...");
                // Must run before startControllerSetup, which reads setupStepsList and needs the
                // mapper and its handlers in place.
                prepareSetupSteps();
                controllerBeingSetUp = controllerSelectionManager.GetSelectedController();
                startControllerSetup();
            }
            else
            {
                Debug.Log(
                    $"{LOG_TAG} User decided to run controller setup but controller is no longer connected/selected. Ignoring.");
                InfoWindow.Instance().ShowInfo(
                    $"{L.GetString("controller_setup_failed")} {L.GetString("controller_setup_connected")}");
            }
        }
        else
        {
            Debug.Log($"{LOG_TAG} User decided not to run controller setup.");
        }
    }

    private void prepareSetupSteps()
    {
        // The mapper and its three handlers are created together once per instance. The list below
        // is built only on the first call of any instance.
        if (inputMapper == null || !inputMapperCallbacksSetUp)
        {
            inputMapper = new InputMapper();
            inputMapper.InputMappedEvent += OnInputMapped;
            inputMapper.StoppedEvent += OnStopped;
            inputMapper.ConflictFoundEvent += OnConflictFound;
            inputMapperCallbacksSetUp = true;
        }

        if (setupStepsList == null)
        {
            // Progress uses list position, not StepCount. Index 0 is idle and 1 is the opening
            // release step. Each prompt is then followed by a release step, ending with the
            // touchpad click at index 52, for 53 entries. Stick directions bind both halves of one
            // action through AxisInfo (LeftStickX Negative for left, Positive for right), and
            // triggers use the Full range.
            setupStepsList = new List<ControllerSetupStepDetails>()
            {

            #region setupStepsList_1
                new ControllerSetupStepDetails() {StepCount = 0, Step = ControllerSetupStep.NoSetup },

                new ControllerSetupStepDetails() {StepCount = 1, Step = ControllerSetupStep.ReleaseAllButtons },

                new ControllerSetupStepDetails() {StepCount = 2, Step = ControllerSetupStep.Cross, ActionName = "ButtonX", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 3, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 4, Step = ControllerSetupStep.Circle, ActionName = "ButtonCircle", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 5, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 6, Step = ControllerSetupStep.Square, ActionName = "ButtonSquare", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 7, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 8, Step = ControllerSetupStep.Triangle, ActionName = "ButtonTriangle", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 9, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 10, Step = ControllerSetupStep.DPad_Left, ActionName = "DPadLeft", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 11, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 12, Step = ControllerSetupStep.DPad_Right, ActionName = "DPadRight", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 13, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 14, Step = ControllerSetupStep.DPad_Up, ActionName = "DPadUp", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 15, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 16, Step = ControllerSetupStep.DPad_Down, ActionName = "DPadDown", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 17, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 18, Step = ControllerSetupStep.LeftStick_Left, ActionName = "LeftStickX", AxisInfo  = AxisRange.Negative },
                new ControllerSetupStepDetails() {StepCount = 19, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 18, Step = ControllerSetupStep.LeftStick_Right, ActionName = "LeftStickX", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 19, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 20, Step = ControllerSetupStep.LeftStick_Up, ActionName = "LeftStickY", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 21, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 20, Step = ControllerSetupStep.LeftStick_Down, ActionName = "LeftStickY", AxisInfo  = AxisRange.Negative },
                new ControllerSetupStepDetails() {StepCount = 21, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 22, Step = ControllerSetupStep.LeftStick_Press, ActionName = "StickPressLeft", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 23, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 24, Step = ControllerSetupStep.RightStick_Left, ActionName = "RightStickX", AxisInfo  = AxisRange.Negative },
                new ControllerSetupStepDetails() {StepCount = 25, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 24, Step = ControllerSetupStep.RightStick_Right, ActionName = "RightStickX", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 25, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 26, Step = ControllerSetupStep.RightStick_Up, ActionName = "RightStickY", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 27, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 26, Step = ControllerSetupStep.RightStick_Down, ActionName = "RightStickY", AxisInfo  = AxisRange.Negative },
                new ControllerSetupStepDetails() {StepCount = 27, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 28, Step = ControllerSetupStep.RightStick_Press, ActionName = "StickPressRight", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 29, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 30, Step = ControllerSetupStep.ShoulderButton_Left, ActionName = "BumperLeft", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 31, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 32, Step = ControllerSetupStep.Trigger_Left, ActionName = "TriggerLeft", AxisInfo  = AxisRange.Full },
                new ControllerSetupStepDetails() {StepCount = 33, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 34, Step = ControllerSetupStep.ShoulderButton_Right, ActionName = "BumperRight", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 35, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 36, Step = ControllerSetupStep.Trigger_Right, ActionName = "TriggerRight", AxisInfo  = AxisRange.Full },
                new ControllerSetupStepDetails() {StepCount = 37, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 38, Step = ControllerSetupStep.CenterButton_Left , ActionName = "OptionLeft", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 39, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 40, Step = ControllerSetupStep.CenterButton_Right, ActionName = "OptionRight", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 41, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 42, Step = ControllerSetupStep.CenterButton_Middle, ActionName = "OptionCenter", AxisInfo  = AxisRange.Positive },
                new ControllerSetupStepDetails() {StepCount = 43, Step = ControllerSetupStep.ReleaseAllButtons},

                new ControllerSetupStepDetails() {StepCount = 44, Step = ControllerSetupStep.TouchpadClick, ActionName = "TouchpadClick", AxisInfo  = AxisRange.Positive }
            #endregion
            };
        }

        
        // set general wait times for each step (can be separately changed per step)
        foreach (var step in setupStepsList)
        {
            // Refills every countdown, including ones a previous run used up in Update.
            step.WaitTimeInSecondsForThisStep = NEXT_TIME_GENERAL_WAIT;
        }
    }

    /// <summary>
    /// Swaps in an empty map for the selected controller and shows the first release prompt; Update
    /// takes over once setupRunning is set.
    /// </summary>
    private void startControllerSetup()
    {
        setupStep = 1; // start at releasing buttons
        setupStepDetails = setupStepsList[setupStep];
        controllerAnimator.SetAnimatorState(setupStepDetails.Step);

        var player = controllerSelectionManager.GetPlayer();

        // Backup original mapping
        mapBeforeSetup = player.controllers.maps.GetMap(controllerBeingSetUp, CONTROLLER_CATEGORY, CONTROLLER_LAYOUT);
        // The old map is disabled and removed but stays referenced, so CancelSetup can add it
        // back.
        if (mapBeforeSetup != null)
        {
            mapBeforeSetup.enabled = false;
            player.controllers.maps.RemoveMap(ControllerType.Joystick, controllerBeingSetUp.id, mapBeforeSetup.id);
        }

        // Create a new temporary map
        player.controllers.maps.AddEmptyMap(ControllerType.Joystick, controllerBeingSetUp.id, CONTROLLER_CATEGORY, CONTROLLER_LAYOUT);
        // Fetched back after AddEmptyMap so the mapper writes into this exact instance.
        mapDuringSetup = player.controllers.maps.GetMap(controllerBeingSetUp, CONTROLLER_CATEGORY, CONTROLLER_LAYOUT);

        // Set last; Update ignores every frame until this is true.
        setupRunning = true;
    }

    /// <summary>
    /// Per-frame driver. For a prompt step it starts the mapper, then returns early while the
    /// mapper is busy, and OnInputMapped advances the index. For a release step it counts down the
    /// step's timer and advances only once the controller is idle.
    /// </summary>
    void Update()
    {
        if (!setupRunning || !PlatformHelper.SupportsControllerInput || setupStep == 0)
        {
            return;
        }

        // Wait while mapper is active; we have to wait for the input mapper to be finished with this step
        if (inputMapper.status != InputMapper.Status.Idle)
        {
            return;
        }

        // Re-read each frame because OnInputMapped or a skip may have moved the index since the
        // last frame.
        setupStepDetails = setupStepsList[setupStep];

        if (setupStepDetails.Step == ControllerSetupStep.ReleaseAllButtons)
        {
            // step where all buttons have to be released -> just wait

            setupStepDetails.WaitTimeInSecondsForThisStep -= Time.deltaTime;

            // Example: at 60 fps the 0.2 s countdown runs out after about 12 frames. From then on
            // each frame checks the controller, and the step ends on the first frame where no
            // button is held and no axis has moved for more than 0.11 s.
            if (setupStepDetails.WaitTimeInSecondsForThisStep <= 0)
            {
                //check if all buttons for controller are not pressed. For the axes we use the timer from the code above.
                bool noAxesPressed = (ReInput.time.unscaledTime - controllerBeingSetUp.GetLastTimeAnyAxisActive()) > NEXT_TIME_NO_PRESS;
                bool noButtonsPressed = !controllerBeingSetUp.GetAnyButton();
                if (noAxesPressed && noButtonsPressed)
                {
                    //no buttons pressed for some time -> go to next step
                    setupStep++;
                }
            }
        }
        else
        {
            // not the "Release all Buttons" step
            controllerAnimator.SetAnimatorState(setupStepDetails.Step);

            // Start input mapping specified action
            Debug.Log($"{LOG_TAG} Started input mapper for \"{setupStepDetails.Step}\".");
            // While the mapper is listening its status is not Idle, so the early return above
            // keeps it from being restarted every frame. actionRange chooses which part of the
            // action the captured input is bound to.
            inputMapper.Start(
                    new InputMapper.Context
                    {
                        actionName = setupStepDetails.ActionName,
                        controllerMap = mapDuringSetup,
                        actionRange = setupStepDetails.AxisInfo
                    }
                );
        }
    }

    /// <summary>
    /// Reusing an input from an earlier step binds it to the current action without asking the
    /// user.
    /// </summary>
    private void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        // All conflicts will be replaced
        data.responseCallback(InputMapper.ConflictResponse.Replace);
    }

    /// <summary>
    /// Advances only for stops flagged by SkipCurrentSetupStep. Other stops, such as the one
    /// CancelSetup issues, change nothing, and the flag is cleared before advancing.
    /// </summary>
    private void OnStopped(InputMapper.StoppedEventData data)
    {
        if (skipped)
        {
            skipped = false;
            // Shares the advance logic with a real mapping; the event data is not read, so null is
            // passed.
            OnInputMapped(null);
        }
    }

    /// <summary>
    /// Advances the index after each mapped or skipped prompt. Past the last entry (setupStep 53
    /// with 53 entries) it installs the filled map, returns the animator and state to idle, and
    /// saves. Otherwise it shows the next step's prompt.
    /// </summary>
    private void OnInputMapped(InputMapper.InputMappedEventData data)
    {       
        // Go to the next step
        setupStep++;

        if (setupStep >= setupStepsList.Count)
        {
            // No more steps. Finish

            mapBeforeSetup = null;

            // The backup was dropped above and setupRunning is cleared below, so a later
            // CancelSetup returns early and cannot undo a finished setup.
            Player player = controllerSelectionManager.GetPlayer();
            mapDuringSetup.enabled = true;

            player.controllers.maps.AddMap(controllerBeingSetUp, mapDuringSetup);

            // finish this step
            controllerAnimator.SetAnimatorState(ControllerSetupStep.NoSetup);

            setupStep = 0;
            setupStepDetails = setupStepsList[0];
            setupRunning = false;

            // Persists the new map through the user data store so it is loaded again on later
            // runs.
            saveAllControllerMappingDataNow(); // save immediately!

        }
        else
        {
            // More steps to go through
            setupStepDetails = setupStepsList[setupStep];

            // go to next step in animator
            controllerAnimator.SetAnimatorState(setupStepDetails.Step);
        }
    }

    /// <summary>
    /// Saves all mappings held by the user data store and skips the save when Rewired is not ready.
    /// Failures are logged with source, message and stack trace and are not rethrown.
    /// </summary>
    private void saveAllControllerMappingDataNow()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        try
        {
            if (ReInput.isReady)
            {
                ReInput.userDataStore.Save();
            }
        }
        catch(Exception e)
        {
            string source = e == null || e.Source == null ? "NULL" : e.Source;
            string message = e == null || e.Message == null ? "NULL" : e.Message;
            string stackTrace = e == null || e.StackTrace == null ? "NULL" : e.StackTrace;
            Debug.LogError($"{LOG_TAG} Failed to save controller data. Source: {source}. Message: {message}. Stacktrace: {stackTrace}.");
        }
    }

    /// <summary>
    /// Skips the current prompt or release step. Both branches advance by reaching OnStopped while
    /// skipped is set, and the flag is cleared afterwards so later stops do not advance.
    /// </summary>
    public void SkipCurrentSetupStep()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        if (!setupRunning || setupStepDetails.Step == ControllerSetupStep.NoSetup)
        {
            return;
        }

        if (setupStepDetails.Step == ControllerSetupStep.ReleaseAllButtons)
        {
            // can't skip by "mapping" like we usually do, since the input mapper is not running.

            setupStepDetails.WaitTimeInSecondsForThisStep = 0;
            // OnStopped moves the index on to the step after the release step.
            skipped = true;
            OnStopped(null);
            skipped = false;
        }
        else
        {
            //skip by initiating a mapping then immediately stopping it. This calls the status changed callback but skipped is true, thus we can continue to the next step.
            // Note: would also work to "cancel" the mapping here, doesn't matter.
            skipped = true;
            // Advancing depends on StoppedEvent reaching OnStopped during this call, while skipped
            // is still true.
            inputMapper.Stop();
            skipped = false;
        }
    }

    /// <summary>
    /// Aborts a running setup. State returns to idle, and the mapper is stopped with skipped false,
    /// so OnStopped ignores that stop. Then the temporary map is removed, and the backed-up map, if
    /// there was one, is added back and enabled.
    /// </summary>
    public void CancelSetup()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        if (!setupRunning)
        {
            return;
        }

        Debug.Log($"{LOG_TAG} Canceled controller setup.");

        setupRunning = false;
        setupStepDetails = null;
        setupStep = 0;
        controllerAnimator.SetAnimatorState(ControllerSetupStep.NoSetup);

        inputMapper?.Stop();

        Player player = controllerSelectionManager.GetPlayer();

        if (player != null)
        {
            // Restore original mapping
            mapDuringSetup.enabled = true;
            player.controllers.maps.RemoveMap(ControllerType.Joystick, controllerBeingSetUp.id, mapDuringSetup.id);

            // Enable original map
            if (mapBeforeSetup != null)
            {
                player.controllers.maps.AddMap(controllerBeingSetUp, mapBeforeSetup);
                mapBeforeSetup.enabled = true;
            }
        }
    }

    /// <summary>
    /// Cancels only when the controller in args is the one being set up, compared by reference. A
    /// null argument, a missing controller or any other controller is ignored.
    /// </summary>
    public void ControllerIsDisconnecting(ControllerStatusChangedEventArgs args)
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        if (!setupRunning)
        {
            return;
        }
        if (args == null || args.controller == null || controllerBeingSetUp == null || args.controller != controllerBeingSetUp)
        {
            return;
        }
        CancelSetup();
    }

    /// <summary>
    /// Cancelling here puts the backed-up map back before this object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (PlatformHelper.SupportsControllerInput)
        {
            if (setupRunning)
            {
                CancelSetup();
            }
        }
    }

    /// <summary>
    /// Runs the same checks as SetupButtonClicked, then asks for confirmation and continues in
    /// decidedRunReset.
    /// </summary>
    public void ResetButtonClicked()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return; // only consider Windows and Linux
        }
        string controllerName = controllerSelectionManager.GetSelectedControllerName();
        string controllerNameQuoted = StringHelper.GetInQuotes(StringHelper.EmphasisNonBold(controllerName));
        bool connected = controllerSelectionManager.IsSelectedControllerConnected();
        if (!connected)
        {
            Debug.LogError($"{LOG_TAG} User requested controller reset but the selected controller \"{controllerName}\" is not currently connected.");
            return;
        }
        bool allControllers = controllerSelectionManager.IsSelectedControllerAllControllers();
        if (allControllers)
        {
            Debug.LogError($"{LOG_TAG} User requested controller reset but no specific controller is selected.");
            return;
        }
        YesNo.Instance().Ask(decidedRunReset, $"{L.GetString("controller_sel_specific")} {controllerNameQuoted}\n\n{L.GetString("controller_setup_run_reset")}");
    }
    private void decidedRunReset(YesNoResult result)
    {
        if (result == YesNoResult.Yes)
        {
            // Rechecked after the dialog for the same reason as in decidedRunSetup.
            if (widgetOpen && controllerAnimator != null && controllerSelectionManager.CanRunControllerSetupRightNow())
            {
                Debug.Log($"{LOG_TAG} User decided to run controller reset. Starting...");

                resetCurrentControllerSetup();
            }
            else
            {
                Debug.Log(
                    $"{LOG_TAG} User decided to run controller reset but controller is no longer connected/selected. Ignoring.");
                InfoWindow.Instance().ShowInfo(
                    $"{L.GetString("controller_setup_reset_failed")} {L.GetString("controller_setup_connected")}");
            }
        }
        else
        {
            Debug.Log($"{LOG_TAG} User decided not to run controller reset.");
        }
    }

    /// <summary>
    /// Refused while a setup is running. It clears the selected controller's maps, reloads its
    /// Default category and layout map, enables it and saves, so the stored custom bindings for
    /// this controller are replaced.
    /// </summary>
    private void resetCurrentControllerSetup()
    {
        if (!PlatformHelper.SupportsControllerInput || setupRunning || !controllerSelectionManager.CanRunControllerSetupRightNow())
        {
            return;
        }
        Joystick controller = controllerSelectionManager.GetSelectedController();
        Player player = controllerSelectionManager.GetPlayer();
        player.controllers.maps.ClearMapsForController(ControllerType.Joystick, controller.id, false);
        player.controllers.maps.LoadMap(ControllerType.Joystick, controller.id, CONTROLLER_CATEGORY, CONTROLLER_LAYOUT);

        //always set to enabled
        player.controllers.maps.GetMap(controller, CONTROLLER_CATEGORY, CONTROLLER_LAYOUT).enabled = true;
        saveAllControllerMappingDataNow();
        Debug.Log($"{LOG_TAG} Reset controller button setup.");
    }
}
