/*
 * Shows or hides the mascot through the Animator's "Visible" bool and plays click animations.
 * Start hides it after 11 seconds. On smartphones it then destroys the whole GameObject 3 seconds
 * later. On other platforms it polls every 1.2 seconds, starting at 12 seconds, to decide
 * visibility. Owners of the Steam DLC see it unless the hide-logo setting is on, and others see it
 * only while webcam tracking is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class AkariFly : MonoBehaviour
{
    // On/Off configurables
    private const bool SHOW_AKARI_WHEN_API_INJECTS_DATA = false;
    private const bool MOVE_WATERMARK = false;

    // Configurables
    private const float PERCENT_COVER_SCREEN = 60.0f;
    private const int SECS_INITIAL_WATERMARK_WAIT_TIME = 60;
    private const int SECS_FOR_FULL_WATERMARK_ROTATION = 1200;

    // values updated by the code
    private float move_currentPos;
    private float move_currentFloatProgress;
    private float move_currentMinPos;
    private float move_currentMaxPos;

    // public settings
    public Animator akariAnimator;
    public Button akariButton;
    public SteamManager steamManager;
    public WebcamTrackingConfigItem webcamConfig;
    public IPhoneNetworkRelay relay;

    public RectTransform akariFlyUITransform;
    public RectTransform akariContainerTransform;

    // state
    private int clickCounter = 0;
    [SerializeField] private bool gotDLC = false;
    private float timeTracker = 0f;
    private bool shown = false;
    private bool destroyed = false;

    // Start is called before the first frame update
    void Start()
    {
        // Delay in seconds. It gives removal at 14 s on smartphones and the first poll at 12 s
        // elsewhere, so the poll always runs after the initial hide.
        int time = 11;
        if (PlatformHelper.IsSmartphone)
        {
            Invoke("makeInvisible", time);
            Invoke("removePermanently", time + 3);
        }
        else
        {

            Invoke("makeInvisible", time);
            InvokeRepeating("checkIfSteamDLCPurchased", time + 1, 1.2f);
        }
    }

    private void checkIfSteamDLCPurchased()
    {
        // A missing steamManager counts as not owning the DLC.
        gotDLC = steamManager != null && steamManager.GotOSFWebcamDLC();
        if (gotDLC)
        {
            // The hide-logo setting defaults to false, so a DLC owner sees the mascot unless it
            // was turned on.
            if (ConfigManager.GetBool(ConfigManager.C_HIDE_LOGO, false) == true)
            {
                makeInvisible();
                return;
            }
            makeVisible();
        }
        else
        {
            // Check if API injected data
            bool dataInjectedViaAPI = Executor_InjectParameterDataRequest.CustomParamInjectionActivelyOngoing() && (relay.SmartphoneConnected() == false);
            // This branch also needs SHOW_AKARI_WHEN_API_INJECTS_DATA to be true, and API
            // injection counts only while no smartphone is connected.
            if (dataInjectedViaAPI && SHOW_AKARI_WHEN_API_INJECTS_DATA)
            {
                makeVisible();
                return;
            }

            // Show if tracking is active
            bool invokingByEvents = false;
            if (webcamConfig.GetTrackingActive() || invokingByEvents)
            {
                makeVisible();
                return;
            }

            makeInvisible();
        }
    }

    public void AkariClicked()
    {
        clickCounter++;
        // Every tenth click, such as 10, 20 or 30, plays "Special". The button is disabled until
        // reactivateButton runs 1.8 s later, so clicks can't interrupt that animation.
        if (clickCounter % 10 == 0)
        {
            akariButton.enabled = false;
            akariAnimator.SetTrigger("Special");
            Invoke("reactivateButton", 1.8f);
        }
        else
        {
            akariAnimator.SetTrigger("Click");
        }
    }

    private void reactivateButton()
    {
        akariButton.enabled = true;
    }

    private void makeInvisible()
    {
        shown = false;
        akariAnimator.SetBool("Visible", false);
    }

    private void makeVisible()
    {
        shown = true;
        akariAnimator.SetBool("Visible", true);
    }

    private void removePermanently()
    {
        shown = false;
        destroyed = true;
        Destroy(this.gameObject);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
