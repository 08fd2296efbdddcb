using EditorCools;
using Lean.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens the config window, switches tab, scrolls until a target item is visible, then shakes it.
/// </summary>
public class AutoConfigNavigator : SingletonMonoBehaviour<AutoConfigNavigator>
{
    public ConfigWindowController ConfigController;

    bool currentlyAnimating = false;

    public AnimationCurve ShakeCurve;

    public enum ConfigTabToSwitchTo
    {
        General,
        Camera,
        VTSModel,
        Hotkeys
    }

    public enum ShakeCount
    {
        None = 0,
        Once = 1,
        Twice = 2,
        ThreeTimes = 3
    }

    public ConfigWindowTab Config_General;
    public ConfigWindowTab Config_Camera;
    public ConfigWindowTab Config_VTSModel;
    public ConfigWindowTab Config_Hotkeys;

    public LeanSwitch ConfigTabSwitch;

    public Camera UICamera;


    private void Awake()
    {
        InitializeSingleton(this);
    }

    // Start is called before the first frame update
    private void Start()
    {

    }

    //TEST
    [Button]
    private void testSwitch()
    {
        if (Application.isPlaying)
        {
            NavigateTo(TEST_Tab, TEST_Target, true, ShakeCount.Once);
        }
    }

    public ConfigTabToSwitchTo TEST_Tab;

    public RectTransform TEST_Target;

    /// <summary>
    /// Calls made during a running animation are dropped, not queued.
    /// </summary>
    public void NavigateTo(ConfigTabToSwitchTo tabTarget, RectTransform scrollTarget, bool doExtraStepWhenTargetFound, ShakeCount shakeCount)
    {
        if (currentlyAnimating) return;
        currentlyAnimating = true;
        StartCoroutine(scrollTo(tabTarget, scrollTarget, doExtraStepWhenTargetFound, shakeCount));
    }

    IEnumerator scrollTo(ConfigTabToSwitchTo tabTarget, RectTransform scrollTarget, bool doExtraStepWhenTargetFound, ShakeCount shakeCount)
    {
        // Show config window if not visible
        if (ConfigWindowController.IsConfigWindowVisible() == false)
        {
            ConfigController.Show();
        }
        // One frame for the window to appear before tabs and layout are used.
        yield return new WaitForEndOfFrame();

        // Switch to correct tab
        int targetTab = 0;
        ConfigWindowTab configTab = null;
        // The tab index must match the order of the LeanSwitch children and
        // ConfigWindowController's tab indices.
        switch (tabTarget)
        {
            case ConfigTabToSwitchTo.General:
                targetTab = 0;
                configTab = Config_General;
                break;
            case ConfigTabToSwitchTo.Camera:
                targetTab = 1;
                configTab = Config_Camera;
                break;
            case ConfigTabToSwitchTo.VTSModel:
                targetTab = 2;
                configTab = Config_VTSModel;
                break;
            case ConfigTabToSwitchTo.Hotkeys:
                targetTab = 3;
                configTab = Config_Hotkeys;
                break;
        }

        ConfigTabSwitch.Switch(targetTab);
        ConfigController.TabSelected(targetTab);

        // Get current position
        float currentSliderPos = configTab.GetScrollPos();

        // Get target position
        Vector3 targetWorldPos = scrollTarget.position;
        Vector3 targetPosViewport = this.UICamera.WorldToViewportPoint(targetWorldPos);

        // If the target sits below the middle of the viewport, the scroll value goes down, which
        // is treated as scrolling toward it.
        bool dir = targetPosViewport.y > 0.5f ? false : true; // True = scroll up

        // Do calculations
        int steps = 33; // The steps at which to check visibility, 33
        // With the extra step, scrolling goes one step past the first fully visible frame; without
        // it, it stops on that frame.
        int topExtraSteps = doExtraStepWhenTargetFound ? 1 : 0;
        int bottomExtraSteps = doExtraStepWhenTargetFound ? 1 : 0;

        // We will continue until target is found, which we know when it is fully visible OR there
        //  is an extra step distance given (3 for example)
        bool found = false;

        // Scrolling covers at most the full range in 34 frames; with 33 steps, each step moves
        // about 0.03.
        for (int i = 0; i <= steps; ++i)
        {
            // Get progress
            float progress = (float)i / (float)steps;

            // Set scroll target pos
            float scrollTargetPos = (currentSliderPos + (dir ? -progress : progress)).Clamp01();
            configTab.OnScrollRectMoved(new Vector2(0f, scrollTargetPos));

            // Wait for end of frame for animation of layout to occur
            yield return new WaitForEndOfFrame();

            // Check if fully visible
            // Doing it after updateLayout positions ensures the targeted RectTransform has been properly updated
            bool targetFullyVisible = scrollTarget.IsFullyVisibleFrom(UICamera);

            // Check if target was already visible at the beginning of the animation
            bool doBreak = i == 0 && targetFullyVisible;

            configTab.UpdateScrollUpDownButtons();
            // If the target was visible at step 0, the scroll stays where it is.
            if (doBreak) break;

            // Check if found the first time
            if (targetFullyVisible && found == false)
            {
                found = true;
            }

            // If already found, handle extra steps
            if (found)
            {
                if (dir) topExtraSteps--;
                else bottomExtraSteps--;
            }

            if (bottomExtraSteps < 0 || topExtraSteps < 0)
            {
                break;
            }
        }

        // Record initial local Euler angle rotation (saves having to manually set 0)
        Vector3 initialRotation = scrollTarget.localEulerAngles;

        // Update target widget ShakeSpring animation GameObject
        // Animate it using ShakeCurve
        float zAngle = 0f;
        int animationSteps = 23;
        // The enum caps it at 3, and values are clamped to 0..5; None skips the shake.
        int shakeIterations = ((int)shakeCount).ClampBetween(0, 5);
        for (int shakeIndex = 0; shakeIndex < shakeIterations; ++shakeIndex)
        {
            for (int i = 0; i <= animationSteps; ++i)
            {
                // Get progress
                float progress = (float)i / (float)animationSteps;

                // Evaluate curve
                zAngle = ShakeCurve.Evaluate(progress) * 5f;

                // Set local rotation
                Vector3 localEulers = scrollTarget.localEulerAngles;
                localEulers.z = zAngle;
                scrollTarget.localEulerAngles = localEulers;

                // Wait for end of frame for animation to occur
                yield return new WaitForEndOfFrame();
            }
        }

        // Restore initial local Euler angle
        scrollTarget.localEulerAngles = initialRotation;

        currentlyAnimating = false;
    }
}
