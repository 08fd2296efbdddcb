/*
 * Shows or hides the logo animation and the screenshot logo based on a stored config flag and its
 * toggle. On desktop the flag is forced to hidden at start. On smartphones hiding needs a
 * subscription; without one, the toggle is switched back off, the logo stays visible and a message
 * is shown.
 */
using UnityEngine;
using Lean.Gui;

public class VTSLogo : MonoBehaviour
{
    private const string LOG_TAG = "[VTSLogo]";

    public ConfigTab_General generalConfig;
    public Animator logoAnimator;
    public IAPManager inAppPurchaseManager;
    public LeanToggle hideVTSLogoToggle;
    public InfoWindowNamespace.InfoWindow infoWindow;
    public GameObject ScreenshotLogo;

    public void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            ConfigManager.SetBool(ConfigManager.C_HIDE_LOGO, true);
        }

        // The stored flag is written to the toggle first, and the returned value then decides the
        // starting logo state.
        bool hideLogo = ConfigManager.SetToggle(hideVTSLogoToggle, ConfigManager.C_HIDE_LOGO);
        SetHideLogo(hideLogo, false);
    }

    public void UserClickedHideLogoToggle(bool hideLogo)
    {
        ConfigManager.SetBool(ConfigManager.C_HIDE_LOGO, hideLogo);
        SetHideLogo(hideLogo, true);
    }

    public void SetHideLogo(bool hide, bool byUser = true)
    {
        Debug.Log(LOG_TAG + " " + (hide ? "Hiding" : "Showing") + " VTube Studio logo.");

        bool subscribed = inAppPurchaseManager.CheckLocalSubscribed();

        if (hide)
        {
            // The request is refused only when both the local subscription record and the purchase
            // manager report no subscription.
            if (PlatformHelper.IsSmartphone && !subscribed && !inAppPurchaseManager.IsSubscribed())
            {
                hideVTSLogoToggle.On = false;
 
                logoAnimator.SetBool("Show", true);
                ScreenshotLogo.SetActive(true);

                infoWindow.ShowInfo(L.GetString("hide_logo_pro"));
                return;
            }

            logoAnimator.SetBool("Show", false);
            ScreenshotLogo.SetActive(false);
        }
        else
        {
            logoAnimator.SetBool("Show", true);
            ScreenshotLogo.SetActive(true);
        }
    }

    public void PurchaseDoneToggleLogoOff()
    {
        // Acts only on smartphones while the toggle is off, so it never switches the toggle off.
        if (PlatformHelper.IsSmartphone && !hideVTSLogoToggle.On)
        {
            Debug.Log(LOG_TAG + " Finished purchase. Turning on \"Hide VTS Logo\" toggle.");
            hideVTSLogoToggle.TurnOn();
        }
    }
}
