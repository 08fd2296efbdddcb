/*
 * Opens and closes the controller input widget through WidgetController and keeps track of whether
 * it is open. ToggleOpen loads or deletes the widget under a short debounce. The open callback
 * takes the widget's ControllerAnimator and hands it to ControllerSetup, and after that Update
 * pushes controller data into the animator each frame. The close callback clears that link and
 * remembers where the widget was, so it reopens there. Start removes the settings card entirely on
 * platforms without desktop controller support.
 */
using TMPro;
using UnityEngine;
using InfoWindowNamespace;

public class ControllerWidgetLoader : SingletonMonoBehaviour<ControllerWidgetLoader>
{
    private const string LOG_TAG = "[VTSControllerInput]";

    private const string WIDGET_ID = "VTSGameController";

    /// <summary>
    /// Fixed pixel size passed to every widget load.
    /// </summary>
    private static Vector2 CONTROLLER_WIDGET_SIZE = new Vector2(1300, 2105);

    public VTSWidget ControllerWidgetPrefab;

    public GameObject ControllerConfigCard;
    public TextMeshProUGUI ControllerCard_TitleText;
    public TextMeshProUGUI ControllerCard_ButtonText;

    /// <summary>
    /// Static, so the last close position is kept for all later loads in the process and reused as
    /// the next opening position.
    /// </summary>
    private static Vector2 previousPosition = new Vector2(100, 100);
    /// <summary>
    /// Static as well; the drag indicator is shown only on the first load in the process.
    /// </summary>
    private static bool widgetLoadedOnce = false;

    private const string EXTRA_SUPPORTED_CONTROLLERS_STRING = "DualShock4/DualSense";

    private WidgetController widgetController;

    private bool widgetOpen;
    
    //widget internal stuff

    private ControllerWidget controllerWidget;
    private ControllerAnimator controllerAnimator;
    private ControllerSetup controllerSetup;

    private bool canOpen = true;

    private const string VTS_CONTROLLER_MANUAL_URL = "https://manual.example/wiki/Controller-Input";
    private const string VTS_CONTROLLER_MANUAL_URL_STEAM_INPUT = "https://manual.example/wiki/Controller-Input#steam-controller-input";
    
    //warnings
    
    private bool hasShownWarning;

    public void ToggleOpen()
    {
        // widgetController is set in Start, so toggles before Start, or without controller
        // support, are ignored.
        if (!PlatformHelper.SupportsControllerInput || widgetController == null) { return; }
        if (!canOpen) { return; }
        // Debounce: further toggles are ignored until allowOpen runs 0.11 s later, which keeps a
        // double click from opening and then closing the widget.
        canOpen = false;
        Invoke(nameof(allowOpen), 0.11f);

        if (widgetController.IsWidgetLoaded(WIDGET_ID))
        {
            widgetController.DeleteWidget(WIDGET_ID);
        }
        else
        {
            VTSWidgetStartOptions startOptions = new VTSWidgetStartOptions();
            
            startOptions.WidgetID = WIDGET_ID;
            startOptions.WidgetPrefab = ControllerWidgetPrefab;
            startOptions.SizeOverridePixels = CONTROLLER_WIDGET_SIZE;
            
            startOptions.Callback_WidgetInitialized = controllerWidgetOpened;
            startOptions.Callback_WidgetClosed = controllerWidgetClosed;
            startOptions.Callback_HelpButton = helpClicked;
            
            startOptions.InitialPosition = previousPosition;
            startOptions.Show_DragIndicator = !widgetLoadedOnce;

            widgetController.LoadWidget(startOptions);
            widgetLoadedOnce = true;
        }

        // Shown once per loader instance, on the first toggle, whether that toggle opens or closes
        // the widget.
        if (!hasShownWarning)
        {
            hasShownWarning = true;
            Invoke(nameof(showSteamInputWarning), 1.042f);
        }
    }

    private void showSteamInputWarning()
    {
        string warning = $"{L.GetString("controller_warning_st_a")}\n\n{L.GetString("controller_warning_st_b")}";
        
        InfoWindow.Instance().ShowInfo(warning, VTS_CONTROLLER_MANUAL_URL_STEAM_INPUT, true, false, buttonB1Text:"ok_b_1");
    }

    private void allowOpen()
    {
        canOpen = true;
    }

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        widgetController = SingletonMonoBehaviour<WidgetController>.Instance();
        controllerSetup = SingletonMonoBehaviour<ControllerSetup>.Instance();

        // The card needs both a desktop platform and controller input support; otherwise it is
        // destroyed and nothing else in Start runs.
        bool supports = PlatformHelper.IsDesktop && PlatformHelper.SupportsControllerInput;
        
        if (ControllerConfigCard != null)
        {
            if (!supports)
            {
                Destroy(ControllerConfigCard);
                ControllerConfigCard = null;
                return;
            }
        
            ControllerConfigCard.SetActive(true);
        
            ControllerCard_TitleText.text = L.GetString("controller_input_item_header");
            ControllerCard_ButtonText.text = L.GetString("controller_input_button");
        }
    }

    private void Update()
    {
        if (!PlatformHelper.SupportsControllerInput) { return; }
        // The animator only exists between the open and close callbacks, so this null check also
        // covers the widget being closed.
        if (widgetOpen && controllerAnimator != null)
        {
            controllerAnimator.UpdateUIToShowControllerData();
        }
    }

    /// <summary>
    /// The widget's main script is cast to ControllerWidget, so the prefab must use that script.
    /// widgetOpen is set before the list refresh, and the animator is passed to ControllerSetup
    /// before either.
    /// </summary>
    private void controllerWidgetOpened(VTSWidget widget)
    {
        controllerWidget = (ControllerWidget)widget.GetMainScript();
        controllerAnimator = controllerWidget.GetControllerAnimator();
        controllerSetup.SetControllerAnimator(controllerAnimator);
        widgetOpen = true;
        controllerWidget.WidgetIsNowFullyOpen();

        Debug.Log(LOG_TAG + " Controller widget fully loaded.");
    }

    private void controllerWidgetClosed(VTSWidget widget, Vector2 vector)
    {
        widgetOpen = false;
        // Unlinks the animator from setup before dropping it, so setup stops using a destroyed
        // widget.
        controllerSetup.SetControllerAnimator(null);
        previousPosition = vector;
        controllerAnimator = null;
        
        Debug.Log(LOG_TAG + " Controller widget fully unloaded.");
    }

    private void helpClicked(VTSWidget a)
    { 
        Debug.Log(LOG_TAG + " Clicked controller widget help button.");

        string mainHelpText = L.GetString("controller_m_1_help");

        // The localized template gets the emphasized controller names placed in its format slot.
        string extraSupportedControllers = string.Format(L.GetString("controller_m_2_help"), StringHelper.EmphasisNonBold(EXTRA_SUPPORTED_CONTROLLERS_STRING));

        string helpText = mainHelpText + "\n\n" + extraSupportedControllers + "\n\n\n\n" + L.GetString("help_general_more_info_o");
        
        InfoWindow.Instance().ShowInfo(helpText, VTS_CONTROLLER_MANUAL_URL, false, false, buttonB1Text:"ok_b_1");
    }

    public bool IsControllerWidgetOpen()
    {
        return widgetOpen && controllerAnimator != null;
    }
}
