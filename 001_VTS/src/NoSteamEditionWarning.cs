/*
 * When showWarning is set, schedules a one-time check 7.5 seconds after Start that, on desktop
 * platforms only, logs a warning and opens the info window with a localized message and the store
 * link.
 */
using UnityEngine;

public class NoSteamEditionWarning : MonoBehaviour
{
    public bool showWarning;
    public InfoWindowNamespace.InfoWindow infoWindow;

    private const string vtsSteamLink = "https://store.steampowered.com/app/1325860/VTube_Studio/";

    void Start()
    {
        if (showWarning)
            Invoke("ShowWarning", 7.5f);
    }

    void ShowWarning()
    {
        if (PlatformHelper.IsDesktop)
        {
            Debug.LogWarning("You are using the non-Steam version. Please move to Steam!");
            infoWindow.ShowInfo(L.GetString("moved_to_steam"), vtsSteamLink,false,false,1,"m_inf_b_1");
        }
    }
}
