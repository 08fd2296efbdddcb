/*
 * When ShowReleaseNotes is set, passes localized notices to the info window at startup. Two
 * notices go to every platform, one more to iPhone and one more to Mac.
 */
using UnityEngine;
using UnityEngine.UI;
using InfoWindowNamespace;

public class ReleaseNotes : MonoBehaviour
{
    public bool ShowReleaseNotes = false;
    public InfoWindow Info;

    void Start()
    {
        if(ShowReleaseNotes == false) { return; }

        Info.ShowInfo(
            L.GetString("ghz_wifi_issue"),
            null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

        // Unlike the others, this notice passes a localized URL string as the second argument
        // where the rest pass null.
        Info.ShowInfo(
            L.GetString("models_belong_to_live2d"),
            L.GetString("live2d_license_url"), true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

        if(PlatformHelper.IsIphone == true)
        {
            // The iPhone notice passes 0 as the fifth argument where the others pass -1.
            Info.ShowInfo(
                L.GetString("permissions_ios14"),
                null, true, false, 0, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }

        if(PlatformHelper.IsMac == true)
        {
            Info.ShowInfo(
                L.GetString("vts_macos_experimental_warning"),
                null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }
    }
}
