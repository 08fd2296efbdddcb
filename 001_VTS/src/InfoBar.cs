/*
 * Shows a text message on an animated bar and hides it after a delay. The last instance to run
 * Awake becomes the static instance.
 */
using System;
using TMPro;
using UnityEngine;

public class InfoBar : MonoBehaviour
{
    private const string BAR_VISIBLE_KEY = "Visible";
    private const float DEFAULT_BAR_TIME = 2.1f;

    private static InfoBar Instance;
    public Animator InfoBarAnimator;
    public TextMeshProUGUI InfoBarText;

    private string currentText = string.Empty;
    
    
    public static InfoBar GetInstance()
    {
        if (Instance == null)
            Debug.LogError($"[InfoBar] Tried to access singleton instance before it was initialized.");
        return Instance;
    }
    
    private void Awake()
    {
        Instance = this;
    }
    
    public void ShowOnBar(string textToShow, float hideTime = DEFAULT_BAR_TIME)
    {
        // The pending hide is cancelled first, so each call restarts the timer and repeated
        // messages keep the bar visible.
        CancelInvoke(nameof(hideBarNow));

        if (textToShow != null)
        {
            if (!currentText.Equals(textToShow, StringComparison.InvariantCulture))
            {
                currentText = textToShow;
                InfoBarText.text = textToShow;
            }
            
            InfoBarAnimator.SetBool(BAR_VISIBLE_KEY, true);
            // The delay is clamped to 0.01–30 s; null text hides the bar at once instead.
            Invoke(nameof(hideBarNow), hideTime.ClampBetween(0.01f, 30f));
        }
        else
            InfoBarAnimator.SetBool(BAR_VISIBLE_KEY, false);
    }

    private void hideBarNow()
    {
        // Clearing currentText makes the next identical message rewrite the label.
        currentText = string.Empty;
        InfoBarAnimator.SetBool(BAR_VISIBLE_KEY, false);
    }
}
