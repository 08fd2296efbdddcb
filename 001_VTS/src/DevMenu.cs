/*
 * Hidden developer menu for desktop. Rapid clicks on a secret button open a MultiSelectionWindow
 * with four on/off features. As the window's result receiver, this object copies each toggle back
 * into its public feature flags. UltraSpin and Rat take effect as soon as they are toggled, while
 * Update reads the other two flags to run key chords that randomize post-processing or force a
 * native crash. devMenuActive is set when the menu opens and cleared when the window finishes, and
 * events that arrive while it is false are ignored.
 */
using UnityEngine;

public class DevMenu : SingletonMonoBehaviour<DevMenu>, IMultiSelectionWindowResultReceiver
{
    /// <summary>
    /// These names are stored as each menu item's generic data and compared in
    /// MultiSelectWindowEvent to find which feature was toggled, so the builder and the handler
    /// must use the same strings.
    /// </summary>
    private static string FEATURE_UltraSpin_Name = "UltraSpin";

    private static string FEATURE_Rat_Name = "Rat";

    private static string FEATURE_RandomizeVFX_Name = "RandomizeVFX";

    private static string FEATURE_CrashTest_Name = "CrashTest";

    private const string LOG_TAG = "[DevMenu]";

    /// <summary>
    /// Whether the dev menu unlock can be activated on this platform/build; otherwise permanently locked.
    /// </summary>
    static bool allowSecretMenu = true;

    /// <summary>
    /// Whether dev menu is active; to print messages etc.
    /// </summary>
    bool devMenuActive = false;

    /// <summary>
    /// Whether "UltraSpin" is enabled.
    /// </summary>
    public bool FEATURE_UltraSpin;

    /// <summary>
    /// Whether "Rat" is enabled.
    /// </summary>
    public bool FEATURE_Rat;

    /// <summary>
    /// Whether "RandomizeVFX" is enabled.
    /// </summary>
    public bool FEATURE_RandomizeVFX;

    /// <summary>
    /// Whether "CrashTest" is enabled.
    /// </summary>
    public bool FEATURE_CrashTest;

    /// <summary>
    /// Counter that tracks how often the secret button was clicked.
    /// </summary>
    int secretButtonClickCounter = 0;

    /// <summary>
    /// The request that is used to generate the developer menu.
    /// </summary>
    MultiSelectionWindowRequest developerMenuRequest;

    /// <summary>
    /// Ends up being true if the crash test was started - only allows crash per session.
    /// </summary>
    static bool crashTestStarted = false;

    /// <summary>
    /// Called when the secret button was clicked - this increments the counter and (if
    /// clicked often enough) activates secret menu.
    /// </summary>
    public void SecretButtonClicked()
    {
        // The counter changes only on desktop, while no menu is open, and when the build allows
        // the menu.
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }
        if (devMenuActive)
        {
            return;
        }
        if (!allowSecretMenu)
        {
            return;
        }

        secretButtonClickCounter += 1;
        // Every click schedules its own decrement 2.061 s later, so the counter reaches 12 only if
        // clicks outpace the decrements. For example, 12 clicks within two seconds open the menu,
        // while one click every three seconds never gets past 1.
        Invoke(nameof(DecreaseSecretButtonClickCounter), 2.061f);

        if (secretButtonClickCounter >= 12)
        {
            Debug.Log("[DevMenu] Showing developer menu.");
            // Cancelling every pending decrement keeps them from firing after the reset and
            // pushing the counter below zero.
            CancelInvoke(nameof(DecreaseSecretButtonClickCounter));

            secretButtonClickCounter = 0;
            devMenuActive = true;
            if (Logger.Instance != null)
            {
                Logger.Instance.CloseDebugAndLockForOneSecond();
            }
            if (ConfigWindowController.IsConfigWindowVisible())
            {
                ConfigWindowController.Instance()?.Hide();
            }
            showDeveloperMenu();
        }
    }

    /// <summary>
    /// Counts how many times the secret button was clicked - decrements the counter (to forgive users for accidentally clicking)
    /// </summary>
    void DecreaseSecretButtonClickCounter()
    {
        secretButtonClickCounter -= 1;
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        // This fires only on the frame when the second of S and K goes down while the other is
        // held, in either order, so holding both gives a single randomization.
        if (FEATURE_RandomizeVFX && PlatformHelper.SupportsPostProcessing)
        {
            if ((Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.K)) || (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.K)))
            {
                // The fade time is set globally to 0.61 and stays that way. A random strength
                // between 0.32 and 0.62 is then applied to all effects.
                PostProcessingConstants.FADE_TIME = 0.61f;
                var restrictedEffectsAreAllowed = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS;
                float strength = RandomHelper.RandomFloatInclusive(0.32f, 0.62f);
                Executor_PostProcessingUpdateRequest.SetAllRandom(restrictedEffectsAreAllowed, strength, true);
            }
        }
        // crashTestStarted is static, so at most one forced crash is attempted per session, even
        // while the menu flag stays on.
        if (FEATURE_CrashTest && PlatformHelper.IsDesktop && !crashTestStarted && Input.GetKeyDown(KeyCode.F10) && Application.isPlaying)
        {
            if (Application.isEditor)
            {
                Debug.LogError(LOG_TAG + " Cannot force crash in Unity Editor.");
            }
            else
            {
                // The native call lives on a CrashTest component in the scene; if none exists,
                // only an error is logged.
                var crashTest = FindFirstObjectByType<CrashTest>();
                if (crashTest != null)
                {
                    Debug.Log(LOG_TAG + " User has triggered forced crash.");
                    crashTestStarted = true;
                    crashTest.TestForceCrash();
                }
                else
                {
                    Debug.LogError(LOG_TAG + " Failed to force crash: CrashTest object not found in scene.");
                }
            }
        }
    }

    /// <summary>
    /// Shows the developer menu.
    /// </summary>
    public void showDeveloperMenu()
    {
        // create request
        developerMenuRequest = new MultiSelectionWindowRequest();
        // Items keep their insertion order. There is no cancel button, so OK is the usual way out,
        // but both done events are handled below.
        developerMenuRequest.AllowedItems = -1;
        developerMenuRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        developerMenuRequest.ShowAnimationGraph = false;
        developerMenuRequest.ShowHelp = true;
        developerMenuRequest.OkButtonTextOverride = L.GetString("done_b_1");
        developerMenuRequest.HideCancelButton = true;
        developerMenuRequest.ExplanationString = StringHelper.EmphasisNonBold("Secret Test Console") + "\nThese features are still in development. Use at your own risk.";
        developerMenuRequest.HelpString = "This menu lets you activate debug features or features that are still in development. Some of these features are unfinished, may never be added to VTube Studio officially and may or may not be stable. Use them at your own risk.";

        // show window
        developerMenuRequest
            .AddNewItemWithIDFromBuilder()
            .SetFirstLine("UltraSpin")
            .SetSecondLine("Spin faster. Press S+P for auto-spin.")
            .SetHelpLine("Press S and P at the same time to spin ultra fast for a few seconds.")
            .SetGenericData(FEATURE_UltraSpin_Name)
            .SetCurrentlyOn(FEATURE_UltraSpin)
            .SetInitiallyOn(FEATURE_UltraSpin)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);
        // Every item is built the same way. The feature name goes in as generic data, and the
        // current flag sets both the current and initial state, so reopening the menu shows what
        // is already on.
        developerMenuRequest
            .AddNewItemWithIDFromBuilder()
            .SetFirstLine("Rat")
            .SetSecondLine("Shows picture of a rat.")
            .SetHelpLine("If you don't like rats, don't use this.")
            .SetGenericData(FEATURE_Rat_Name)
            .SetCurrentlyOn(FEATURE_Rat)
            .SetInitiallyOn(FEATURE_Rat)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);
        developerMenuRequest
            .AddNewItemWithIDFromBuilder()
            .SetFirstLine("Randomize VFX")
            .SetSecondLine("Press S+K to randomize VFX.")
            .SetHelpLine("Press S+K to randomize VFX. Will only use restricted effects if you have enabled/allowed them.")
            .SetGenericData(FEATURE_RandomizeVFX_Name)
            .SetCurrentlyOn(FEATURE_RandomizeVFX)
            .SetInitiallyOn(FEATURE_RandomizeVFX)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);
        // This item only sets the flag; the crash itself needs F10 in Update, on a desktop build
        // outside the editor.
        developerMenuRequest
            .AddNewItemWithIDFromBuilder()
            .SetFirstLine("Force crash VTS")
            .SetSecondLine("Press F10 to crash app (crash log testing)")
            .SetHelpLine("This forces a crash of type " + StringHelper.EmphasisNonBold("\"ForcedCrashCategory.AccessViolation\"") + ".")
            .SetGenericData(FEATURE_CrashTest_Name)
            .SetCurrentlyOn(FEATURE_CrashTest)
            .SetInitiallyOn(FEATURE_CrashTest)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);

        MultiSelectionWindow.GetInstance()
            .ShowForResult(developerMenuRequest);
    }

    /// <summary>
    /// IMultiSelectionWindowResultReceiver Inteface
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        // Events that arrive before this object has opened the menu, or after the menu has closed,
        // are dropped.
        if (!devMenuActive)
        {
            return;
        }
        MultiSelectionItemData data;
        // TryGetData looks up the event's id in this request; an id that is not found skips the
        // whole switch, including the done cases.
        if (developerMenuRequest != null && developerMenuRequest.TryGetData(id, out data))
        {
            switch (interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
                    break;
                // Success and cancel both end the session and dispose the request. A later opening
                // builds a new request in showDeveloperMenu.
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    devMenuActive = false;
                    developerMenuRequest.Dispose();
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    devMenuActive = false;
                    developerMenuRequest.Dispose();
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
                    {
                        // Every item in this request carries one of the feature name strings, so
                        // this cast holds for them.
                        string genericDataStr = (string)data.GenericData;
                        if (genericDataStr != null)
                        {
                            // UltraSpin is applied only on desktop; elsewhere the toggle is
                            // ignored and the flag keeps its old value.
                            if (genericDataStr.Equals(FEATURE_UltraSpin_Name) && PlatformHelper.IsDesktop)
                            {
                                FEATURE_UltraSpin = data.CurrentlyOn;
                                TransformController.Beta_activateSpinModel(FEATURE_UltraSpin);
                            }
                            if (genericDataStr.Equals(FEATURE_Rat_Name))
                            {
                                FEATURE_Rat = data.CurrentlyOn;
                                // The rat picture is shown or hidden at once through the RatPic
                                // singleton.
                                SingletonMonoBehaviour<RatPic>.Instance().ShowRat(FEATURE_Rat);
                            }
                            if (genericDataStr.Equals(FEATURE_RandomizeVFX_Name))
                            {
                                // RandomizeVFX and CrashTest only store their flag, which Update
                                // checks every frame.
                                FEATURE_RandomizeVFX = data.CurrentlyOn;
                            }
                            if (genericDataStr.Equals(FEATURE_CrashTest_Name))
                            {
                                FEATURE_CrashTest = data.CurrentlyOn;
                            }
                        }
                        break;
                    }
                case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
                    break;
                case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
                    break;
            }
        }
    }
}
