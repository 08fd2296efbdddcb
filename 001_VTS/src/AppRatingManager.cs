/*
 * Counts app starts and decides when to ask the user for a rating. Each Start adds one to the
 * start count stored in ConfigManager. When the stored ask-for-rating flag is set and the count is
 * a multiple of 20, the window is shown after a 7.8-second delay. Rating or declining clears that
 * flag for good. "Later" leaves it set, so the window returns 20 starts on. On desktop the prompt
 * is suppressed unless askForRatingOnDesktop is set.
 */
using UnityEngine;
using Lean.Gui;
using IngameDebugConsole;

public class AppRatingManager : AutoScaleWindow
{
    public LeanWindow AppRatingWindow;

    public RectTransform MainWindowPanel;

    private bool windowActive = false;

    public bool askForRatingOnDesktop;

    public int currentStartCount = 0;

    private bool askForRating;

    const int askEveryXAppStarts = 20;

    // Use this for initialization
    void Start()
    {
        initWindow();

        SetAutoScaleWindow(MainWindowPanel, 70, 1900);
        SetWindowScalingActive(false);

        IncreaseAppStartedCounter();

        // Example: on the 40th start 40 % 20 == 0, so the rating is due; on the 41st start it is
        // not.
        bool isRatingDue = currentStartCount % askEveryXAppStarts == 0;

        if (askForRating && isRatingDue)
        {
             Invoke("EnableWindow", 7.8f);
        }
    }

    private void IncreaseAppStartedCounter()
    {
        // The flag defaults to false when nothing is stored. The desktop check below overrides it
        // for this session only and never writes it back.
        askForRating = ConfigManager.GetBool(ConfigManager.C_ASK_FOR_RATING, false);

        // The new count is saved right away, so every start counts even when the window is never
        // shown.
        currentStartCount = ConfigManager.GetInt(ConfigManager.C_TIMES_STARTED, 0) + 1;
        ConfigManager.SetInt(ConfigManager.C_TIMES_STARTED, currentStartCount);


        if (PlatformHelper.IsDesktop && !askForRatingOnDesktop)
        {
            askForRating = false;
        }
    }

    void initWindow()
    {
        // The panel starts fully transparent and switched off until EnableWindow runs.
        GetComponent<CanvasGroup>().alpha = 0;

        DisableWindow();

        RectTransform rectTransform = (RectTransform)transform;
        rectTransform.SetLeft(0);
        rectTransform.SetRight(0);
    }

    public void DisableWindow()
    {
        AppRatingWindow.TurnOff();
        windowActive = false;
    }

    public void EnableWindow()
    {
        AppRatingWindow.TurnOn();
        windowActive = true;
    }

    public void OnRateCallback()
    {
        Debug.Log("Rating selected. Starting rating process depending on platform.");
        ConfigManager.SetBool(ConfigManager.C_ASK_FOR_RATING, false);

        OpenRatingPage();

        DisableWindow();
    }

    public void OnLaterCallback()
    {
        // This path leaves the config untouched, so the next multiple of 20 shows the window
        // again.
        Debug.Log("Will ask for rating again after " + askEveryXAppStarts + " restarts.");

        DisableWindow();
    }

    public void OnNoRatingCallback()
    {
        Debug.Log("No rating selected. Will not ask again in the future.");
        ConfigManager.SetBool(ConfigManager.C_ASK_FOR_RATING, false);

        DisableWindow();
    }

    private void OpenRatingPage()
    {

    }
}
