/*
 * Keeps the MediaPipe Mobile config button hidden on Android until a stored flag is set, and
 * removes it on other platforms. Holding the preview for 4.91 s without release, through
 * PreviewPressed(true), runs unlockMediaPipe. That shows the button and saves the flag in
 * PlayerPrefs, so Start shows the button on later launches.
 */
using UnityEngine;

/// <summary>Handles unlocking the secret MediaPipe Mobile tracking setting on Android.</summary>
public class VTSAndroidMediaPipeUnlocker : MonoBehaviour
{
    private const string LOG_TAG = "[MediaPipeConfig]";
    private const string PLAYER_PREFS_SHOW_MEDIAPIPE_CONFIG_BUTTON = "EnableMediaPipeMobileOnAndroid";
    private const float UNLOCK_HOLD_SECONDS = 4.91f;
    /// <summary>
    /// When true, Android shows the button without the stored flag.
    /// </summary>
    private bool ALWAYS_SHOW_ON_ANDROID = false;
    private bool isUnlocked;

    public GameObject MediaPipeMobileConfigButton;

    private void Start()
    {
        if (MediaPipeMobileConfigButton == null) return;
        if (PlatformHelper.IsAndroid)
        {
            // A stored value of 1 marks the button as unlocked, and it is left as it is in the
            // scene.
            if (ALWAYS_SHOW_ON_ANDROID || PlayerPrefs.GetInt(PLAYER_PREFS_SHOW_MEDIAPIPE_CONFIG_BUTTON, 0) == 1)
            {
                Debug.Log(LOG_TAG + " Showing MediaPipe Mobile Config Button.");
                isUnlocked = true;
            }
            else
            {
                Debug.Log(LOG_TAG + " Hiding MediaPipe Mobile Config Button.");
                MediaPipeMobileConfigButton.SetActive(false);
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " Unsupported platform. Deleting MediaPipe Mobile Config Button.");
            MediaPipeMobileConfigButton.SetActive(false);
            Destroy(MediaPipeMobileConfigButton);
            MediaPipeMobileConfigButton = null;
        }
    }

    public void PreviewPressed(bool pressed)
    {
        if (isUnlocked)
        {
            return;
        }
        
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        if (pressed)
        {
            // Pressing again restarts the hold timer, and releasing before 4.91 s cancels it.
            CancelInvoke("unlockMediaPipe");
            Invoke("unlockMediaPipe", UNLOCK_HOLD_SECONDS);
        }
        else
        {
            CancelInvoke("unlockMediaPipe");
        }
    }

    private void unlockMediaPipe()
    {
        if (isUnlocked)
        {
            return;
        }
        
        isUnlocked = true;
        MediaPipeMobileConfigButton.SetActive(true);
        Debug.Log($"{LOG_TAG} Unlocked MediaPipe Mobile Config Button. Will automatically be shown next time you restart VTube Studio.");
        PlayerPrefs.SetInt(PLAYER_PREFS_SHOW_MEDIAPIPE_CONFIG_BUTTON, 1);
    }
}
