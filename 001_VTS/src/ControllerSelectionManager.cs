/*
 * Keeps the list of selectable game controllers, with a built-in "none" entry and an "any
 * controller" entry, and tracks which entry is active. On platforms that support controller input,
 * Awake schedules Rewired start-up after a delay. A coroutine then rebuilds the saved selection
 * from config, loads mappings and subscribes to Rewired's connect and disconnect events. Each
 * event matches the list against Rewired's joysticks by device instance GUID and re-resolves the
 * active entry. It then refreshes the DualShock extension, notifies ControllerInputManager,
 * recolours the name label and repopulates every ControllerWidget dropdown. Dropdown picks come
 * back through UserSelectedControllerInDropdown, which saves the choice to config.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.ControllerExtensions;
using TMPro;
using UnityEngine;

public class ControllerSelectionManager : SingletonMonoBehaviour<ControllerSelectionManager>
{
    private const string LOG_TAG = "[VTSControllerInput]";
    public const string ALL_CONTROLLER_ID = "VTS-ALL-CONTROLLERS";
    public const string NO_CONTROLLER_ID = "VTS-NO-CONTROLLERS";

    /// <summary>
    /// Replaced in Start with the localized text, so later fallbacks use the translated name.
    /// </summary>
    private static string UNKNOWN_CONTROLLER_NAME = "Unknown Controller";
    /// <summary>
    /// Both shared entries stay null until setUpControllerList creates them in the start-up
    /// coroutine.
    /// </summary>
    private static ControllerListEntry NO_CONTROLLERS = null;
    private static ControllerListEntry ALL_CONTROLLERS = null;


    public Rewired.InputManager ReInputInputManager = null;
    public TextMeshProUGUI ControllerNameTextField = null;

    [SerializeField]
    private List<ControllerListEntry> controllersList = new List<ControllerListEntry>();

    /// <summary>
    /// Null until setUpControllerList runs. After that it is always an element of controllersList,
    /// because updateControllerList swaps it for the list entry with the same ID.
    /// </summary>
    [SerializeField]
    private ControllerListEntry activeController = null;
    private ControllerInputManager controllerInputManager;
    /// <summary>
    /// Set only once the Rewired events are subscribed, so OnDestroy unsubscribes only what was
    /// actually added.
    /// </summary>
    private bool callbacksSetUp = false;
    /// <summary>
    /// Cached by findDualShock on every controllerChanged call and read through HasActiveDualShock
    /// and GetDualShockControllerToRead.
    /// </summary>
    private IDualShock4Extension activeDualShock = null;

    void Awake()
    {
        InitializeSingleton(this);
        controllersList = new List<ControllerListEntry>();
        activeController = null;

        // On unsupported platforms nothing further is loaded: the list stays empty and
        // activeController stays null, so the query methods return their negative or "?" results.
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }

        // Rewired is enabled only after 2.2 seconds, and the list is built later still, so for
        // that time the class holds no entries.
        Invoke(nameof(initializeReInput), 2.2f);
    }

    void Start()
    {
        // Start runs long before the delayed start-up finishes, so controllerInputManager is set
        // before controllerChanged first uses it.
        controllerInputManager = ControllerInputManager.Instance();

        UNKNOWN_CONTROLLER_NAME = L.GetString("controller_sel_unknown");
    }

    private void initializeReInput()
    {
        Debug.Log($"{LOG_TAG} Activating controller input manager.");
        ReInputInputManager.enabled = true;

        StartCoroutine(loadPreviousController());
    }

    private IEnumerator loadPreviousController()
    {
        // Gives Rewired three frames plus 0.3 seconds after being enabled before controllers are
        // listed or mappings loaded.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.3f);

        setUpControllerList();
        ControllerSetup.Instance().LoadControllerMappingsFromFile();

        ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnected;
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        callbacksSetUp = true;

        // If Rewired is not ready yet, the list keeps only the setup entries until a connect event
        // triggers the first real update.
        if (ReInput.isReady)
        {
            updateControllerList();
            populateControllerDropdown();
        }
    }

    private void setUpControllerList()
    {
        Debug.Log($"{LOG_TAG} Loading previous controller.");

        NO_CONTROLLERS = new ControllerListEntry
        {
            Controller = null,
            ControllerName = L.GetString("controller_sel_none"),
            ControllerID = NO_CONTROLLER_ID,
            IsOffOption = true,
            IsSelected = true,
            IsControllerConnected = false,
            IsAllControllers = false,
            WasLoadedOnAppStart = true,
            HasDualShockFeatures = false,
        };
        controllersList.Add(NO_CONTROLLERS);

        ALL_CONTROLLERS = new ControllerListEntry
        {
            Controller = null,
            ControllerName = L.GetString("controller_sel_any"),
            ControllerID = ALL_CONTROLLER_ID,
            IsOffOption = false,
            IsSelected = false,
            IsControllerConnected = true,
            IsAllControllers = true,
            WasLoadedOnAppStart = false,
            HasDualShockFeatures = false,
        };
        controllersList.Add(ALL_CONTROLLERS);

        activeController = NO_CONTROLLERS;

        string controllerId = ConfigManager.GetString(ConfigManager.C_CONTROLLER_ID, string.Empty);
        string controllerName = ConfigManager.GetString(ConfigManager.C_CONTROLLER_NAME, string.Empty);

        // An empty, whitespace or "none" saved ID leaves the "none" entry active, which means
        // controller input is off.
        if (controllerId == null || controllerId.IsNullOrEmptyOrWhitespace() || controllerId.EQ(NO_CONTROLLER_ID))
        {
            Debug.Log($"{LOG_TAG} Controller input deactivated.");
            return;
        }

        if (controllerId.EQ(ALL_CONTROLLER_ID))
        {
            Debug.Log($"{LOG_TAG} Selected \"any controller\" option. Will accept input from all connected controllers.");
            NO_CONTROLLERS.IsSelected = false;
            NO_CONTROLLERS.WasLoadedOnAppStart = false;

            ALL_CONTROLLERS.IsSelected = true;
            ALL_CONTROLLERS.WasLoadedOnAppStart = true;

            activeController = ALL_CONTROLLERS;
            return;
        }

        NO_CONTROLLERS.IsSelected = false;
        NO_CONTROLLERS.WasLoadedOnAppStart = false;
        ALL_CONTROLLERS.IsSelected = false;
        ALL_CONTROLLERS.WasLoadedOnAppStart = false;

        // Start has already run by now, so an empty saved name falls back to the localized
        // unknown-controller text.
        controllerName = controllerName == null || controllerName.IsNullOrEmptyOrWhitespace() ? UNKNOWN_CONTROLLER_NAME : controllerName;

        // Placeholder for the saved device with no Joystick attached. When a device with the same
        // GUID connects, updateControllerList reuses this entry instead of adding a duplicate.
        ControllerListEntry previousController = new ControllerListEntry
        {
            Controller = null,
            ControllerName = controllerName,
            ControllerID = controllerId,
            IsOffOption = false,
            IsSelected = true,
            IsControllerConnected = false,
            IsAllControllers = false,
            WasLoadedOnAppStart = true,
            HasDualShockFeatures = false,
        };
        controllersList.Add(previousController);
        activeController = previousController;

        Debug.Log($"{LOG_TAG} Selecting previously selected controller: \"{controllerName}\" (ID: {controllerId}).");
        Debug.Log($"{LOG_TAG} Waiting for controllers to connect...");
    }

    void OnDestroy()
    {
        if (PlatformHelper.SupportsControllerInput && callbacksSetUp)
        {
            callbacksSetUp = false;
            ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnected;
            ReInput.ControllerConnectedEvent -= OnControllerConnected;
            ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        }
    }

    private void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        updateControllerList();
        populateControllerDropdown();
    }

    private void OnControllerPreDisconnected(ControllerStatusChangedEventArgs args)
    {
        ControllerSetup.Instance().ControllerIsDisconnecting(args);
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        updateControllerList();
        populateControllerDropdown();
    }

    private void updateControllerList()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }

        IList<Joystick> controllers = ReInput.controllers.Joysticks;

        // Every real entry is first marked disconnected and unselected, then re-marked below if
        // Rewired still lists it. The "none" and "any" entries keep their flags.
        foreach (ControllerListEntry controllerListEntry in controllersList)
        {
            if (!controllerListEntry.IsAllControllers && !controllerListEntry.IsOffOption)
            {
                controllerListEntry.IsControllerConnected = false;
                controllerListEntry.IsSelected = false;
                controllerListEntry.Controller = null;
            }
        }

        for (int i = 0; i < controllers.Count; i++)
        {
            Joystick controller = controllers[i];

            if (controller != null)
            {
                // This GUID string is both the matching key and the ID later saved to config by
                // UserSelectedControllerInDropdown.
                string controllerGuid = controller.deviceInstanceGuid.ToString();
                ControllerListEntry existingEntry = controllersList.FirstOrDefault(c => c.ControllerID == controllerGuid);

                // Reusing the entry keeps the saved or placeholder entry object, but its name is
                // replaced with the device's current name.
                if (existingEntry != null)
                {
                    existingEntry.IsControllerConnected = true;
                    existingEntry.ControllerName = controller.name;
                    existingEntry.Controller = controller;
                }
                else
                {
                    // A new entry is created only when no existing entry has this GUID, so each
                    // device ID appears at most once in the list.
                    existingEntry = new ControllerListEntry
                    {
                        ControllerName = controller.name,
                        ControllerID = controllerGuid,
                        IsControllerConnected = true,
                        Controller = controller,
                    };
                    controllersList.Add(existingEntry);

                    string controllerName = existingEntry.ControllerName == null ? UNKNOWN_CONTROLLER_NAME : existingEntry.ControllerName;
                    string controllerId = existingEntry.ControllerID == null ? "Invalid Controller ID" : existingEntry.ControllerID;
                    Debug.Log($"{LOG_TAG} Connected new controller \"{controllerName}\" (ID: {controllerId}).");
                }
            }
        }

        bool activeFoundAndSelected = false;

        foreach (ControllerListEntry controllerListEntry in controllersList)
        {
            bool entryHasDualShockFeatures = controllerListEntry != null && controllerListEntry.Controller != null && controllerListEntry.Controller.GetExtension<IDualShock4Extension>() != null;
            // The flag is sticky: once a device has shown the DualShock extension, it stays marked
            // even after it disconnects and loses its Joystick.
            controllerListEntry.HasDualShockFeatures = controllerListEntry.HasDualShockFeatures || entryHasDualShockFeatures;

            if (controllerListEntry != null && !controllerListEntry.IsAllControllers && !controllerListEntry.IsOffOption)
            {
                // The orientation reset needs a live Joystick that exposes the extension right
                // now; the sticky flag alone is not enough.
                if (entryHasDualShockFeatures && controllerListEntry.HasDualShockFeatures && controllerListEntry.IsControllerConnected && !controllerListEntry.DualShockInitialized)
                {
                    IDualShock4Extension dualShock4 = controllerListEntry.Controller.GetExtension<IDualShock4Extension>();

                    if (dualShock4 != null)
                    {
                        string controllerName = controllerListEntry.ControllerName == null ? UNKNOWN_CONTROLLER_NAME : controllerListEntry.ControllerName;
                        string controllerId = controllerListEntry.ControllerID == null ? "Invalid Controller ID" : controllerListEntry.ControllerID;
                        Debug.Log($"{LOG_TAG} Connected new DualShock/DualSense controller \"{controllerName}\" (ID: {controllerId}). Will reset orientation now.");

                        dualShock4.ResetOrientation();
                    }
                }
            }

            // activeController is non-null here because events are subscribed only after setup.
            // The first entry with a matching ID becomes the active reference. For example, a
            // saved ID "X" finds the placeholder, now filled with the connected Joystick, and
            // marks it selected again after the reset above.
            if (!activeFoundAndSelected && activeController.ControllerID.EQ(controllerListEntry.ControllerID))
            {
                activeFoundAndSelected = true;
                controllerListEntry.IsSelected = true;
                activeController = controllerListEntry;
            }
        }

        controllerChanged();
    }

    private void populateControllerDropdown()
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return;
        }

        // Every ControllerWidget in the scene is refreshed, and nothing happens if none exist.
        ControllerWidget[] controllerWidget = FindObjectsByType<ControllerWidget>(FindObjectsSortMode.InstanceID);

        if (controllerWidget == null || controllerWidget.Length == 0)
        {
            return;
        }

        foreach (ControllerWidget widget in controllerWidget)
        {
            widget?.PopulateControllerDropdown();
        }
    }

    /// <summary>
    /// Matching is by ControllerID, not by object. Matching entries become selected and active, and
    /// every other entry is cleared. The result is whether the new selection is connected: true for
    /// the "any" entry, which is created connected, and false for "none".
    /// </summary>
    public bool UserSelectedControllerInDropdown(ControllerListEntry selectedControllerEntry)
    {
        if (!PlatformHelper.SupportsControllerInput)
        {
            return false;
        }

        bool activeFoundAndSelected = false;

        foreach (ControllerListEntry controllerListEntry in controllersList)
        {
            if (!activeFoundAndSelected && selectedControllerEntry.ControllerID.EQ(controllerListEntry.ControllerID))
            {
                controllerListEntry.IsSelected = true;
                activeController = controllerListEntry;
            }
            else
            {
                controllerListEntry.IsSelected = false;
            }
        }

        if (activeController != null)
        {
            // ID and name are saved together. A disconnected pick can later be restored on
            // start-up as a placeholder entry with its name.
            ConfigManager.SetString(ConfigManager.C_CONTROLLER_ID, activeController.ControllerID);
            ConfigManager.SetString(ConfigManager.C_CONTROLLER_NAME, activeController.ControllerName);

            string controllerName = activeController.ControllerName == null ? UNKNOWN_CONTROLLER_NAME : activeController.ControllerName;
            string controllerId = activeController.ControllerID == null ? "Invalid Controller ID" : activeController.ControllerID;
            bool isConnected = activeController.IsControllerConnected;
            // The extension is checked again here so a DualShock device that is currently
            // connected is marked before findDualShock runs.
            bool hasDualShockFeatures = activeController.Controller != null && activeController.Controller.GetExtension<IDualShock4Extension>() != null;
            activeController.HasDualShockFeatures = activeController.HasDualShockFeatures || hasDualShockFeatures;
            Debug.Log($"{LOG_TAG} User selected controller: \"{controllerName}\" (ID: {controllerId}). Currently connected: {StringHelper.YesNo(isConnected)}. Has DualShock/DualSense features: {StringHelper.YesNo(activeController.HasDualShockFeatures)}.");
        }

        controllerChanged();
        return IsSelectedControllerConnected();
    }

    private void controllerChanged()
    {
        // The DualShock reference is refreshed before ControllerInputManager is notified of the
        // change.
        findDualShock();
        controllerInputManager.ControllerChanged();

        string activeControllerName = GetSelectedControllerName();
        // The label is in the normal colour for a connected selection, including "any", and in red
        // otherwise, including "none". A null name shows "?".
        Color idColor = activeController != null && activeController.IsControllerConnected ? GenericDropdown.GetNormalColor() : GenericDropdown.GetRedInvalidColor();
        ControllerNameTextField.text = activeControllerName == null ? "?" : activeControllerName.Trim().GetInColor(idColor);
    }

    private void findDualShock()
    {
        activeDualShock = null;

        // For a specific device, a DualShock is used only when that device is connected and
        // flagged.
        if (activeController != null && activeController.Controller != null && activeController.IsControllerConnected && activeController.HasDualShockFeatures)
        {
            activeDualShock = activeController.Controller.GetExtension<IDualShock4Extension>();
        }
        else if (activeController != null && activeController.IsAllControllers)
        {
            foreach (ControllerListEntry controllerListEntry in controllersList)
            {
                if (activeDualShock == null)
                {
                    if (controllerListEntry != null && controllerListEntry.Controller != null && controllerListEntry.HasDualShockFeatures && controllerListEntry.IsControllerConnected)
                    {
                        activeDualShock = controllerListEntry.Controller.GetExtension<IDualShock4Extension>();
                    }
                }
            }
        }
    }

    public bool IsSelectedControllerConnected()
    {
        return activeController != null && activeController.IsControllerConnected;
    }

    public bool IsSelectedControllerAllControllers()
    {
        return activeController != null && activeController.IsAllControllers;
    }

    public bool IsSelectedControllerOffOption()
    {
        return activeController != null && activeController.IsOffOption;
    }

    /// <summary>
    /// Setup is possible only for one specific connected device while the controller widget is
    /// open, never for "none" or "any".
    /// </summary>
    public bool CanRunControllerSetupRightNow()
    {
        return controllersList != null && controllersList.Count > 0 && activeController != null &&
            IsSelectedControllerConnected() &&
            !IsSelectedControllerAllControllers() &&
            !IsSelectedControllerOffOption() &&
            ControllerWidgetLoader.Instance().IsControllerWidgetOpen();
    }

    public List<ControllerListEntry> GetControllerList()
    {
        return controllersList;
    }

    public string GetSelectedControllerName()
    {
        if (activeController != null)
        {
            return activeController.ControllerName;
        }

        return "?";
    }

    public string GetSelectedControllerID()
    {
        if (activeController != null)
        {
            return activeController.ControllerID;
        }

        return "?";
    }

    /// <summary>
    /// Returns null for "none" and "any", and also for a specific device that is disconnected,
    /// whose Controller was cleared.
    /// </summary>
    public Joystick GetSelectedController()
    {
        if (activeController != null && !activeController.IsAllControllers && !activeController.IsOffOption)
        {
            return activeController.Controller;
        }

        return null;
    }

    public bool HasAtLeastOneControllerToGetInputFrom()
    {
        // Off, unset or empty states never provide input.
        if (activeController == null || activeController.IsOffOption || activeController.ControllerID == null || controllersList == null || controllersList.Count <= 0)
        {
            return false;
        }

        if (activeController != null)
        {
            // "Any" counts only real entries that are connected and hold a Joystick; the "any"
            // entry itself has no Joystick and is skipped.
            if (activeController.IsAllControllers)
            {
                foreach (ControllerListEntry controllerListEntry in controllersList)
                {
                    if (controllerListEntry != null && !controllerListEntry.IsAllControllers && controllerListEntry.IsControllerConnected && controllerListEntry.Controller != null)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return activeController.Controller != null && activeController.IsControllerConnected;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null until Rewired is ready. The player is looked up by its name, "MainPlayer".
    /// </summary>
    public Player GetPlayer()
    {
        if (ReInput.isReady)
        {
            return ReInput.players.GetPlayer("MainPlayer");
        }

        return null;
    }

    public bool HasActiveDualShock()
    {
        return activeDualShock != null;
    }

    public IDualShock4Extension GetDualShockControllerToRead()
    {
        return activeDualShock;
    }
}
