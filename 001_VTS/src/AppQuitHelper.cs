using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Quits the app after a short delay, with UI input switched off meanwhile so nothing new starts.
/// </summary>
public class AppQuitHelper : MonoBehaviour
{
    public static void BlockInputAndQuitAppInSeconds(float seconds)
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.enabled = false;
        }
        Debug.Log($"[AppQuitHelper] Quitting in {seconds} seconds.");
        AppQuitHelper helper = new GameObject(nameof(AppQuitHelper)).AddComponent<AppQuitHelper>();
        helper.Invoke(nameof(quit), seconds);
    }

    private void quit()
    {
        Application.Quit();
    }
}
