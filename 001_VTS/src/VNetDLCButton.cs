/*
 * Shows a purchase button for a Steam add-on only while the signed-in user is known not to own it,
 * and remembers a confirmed purchase in a static flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class VNetDLCButton : MonoBehaviour {

    public GameObject VNetDLCButtonObject;
    public static bool ConfirmedPurchased = false;

    CollabState collabState;

    void Start() {
        if (!PlatformHelper.SupportsSteam) {
            Destroy(VNetDLCButtonObject);
            VNetDLCButtonObject = null;
            return;
        }

        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        VNetDLCButtonObject.SetActive(false);
    }

    /// <summary>
    /// Queries ownership only when a Steam client is valid and logged on; otherwise the button and
    /// the flag stay as they were. Nothing here resets ConfirmedPurchased, so once true it stays
    /// true.
    /// </summary>
    public bool UpdateButtonState() {
        if (collabState != null && Steamworks.SteamClient.IsValid && Steamworks.SteamClient.IsLoggedOn) {
            bool isPurchased = collabState.ThisUserHasDLC();
            VNetDLCButtonObject.SetActive(!isPurchased);
            if (isPurchased) ConfirmedPurchased = true;
        }

        return ConfirmedPurchased;
    }

    public void VNetDLCPurchaseButtonClicked() {
        Debug.Log("[VNet] User clicked DLC purchase button.");
        WebHelper.Open("https://store.steampowered.com/app/2384550/");
    }


}
