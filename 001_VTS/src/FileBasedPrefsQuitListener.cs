/*
 * Keeps a single listener alive across scene loads and saves FileBasedPrefs whenever the
 * application quits, pauses, or gains or loses focus.
 */
using UnityEngine;

public class FileBasedPrefsQuitListener : MonoBehaviour
{
    public static FileBasedPrefsQuitListener Instance;

    private void Awake()
    {
        if (Instance != null)
        {
            // A later duplicate destroys its whole GameObject, so the first instance stays the
            // only one saving.
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnApplicationQuit()
    {
        FileBasedPrefs.ManualySave();
    }
    private void OnApplicationFocus(bool hasFocus)
    {
        FileBasedPrefs.ManualySave();
    }
    private void OnApplicationPause(bool pauseStatus)
    {
        FileBasedPrefs.ManualySave();
    }
}
