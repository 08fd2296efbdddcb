/*
 * Opens and closes the config window and tells every ConfigWindowTab which tab is selected. Start
 * collects all tabs in the scene once. Show and Hide drive the window animator, a static
 * visibility flag and the open/closed event, and call TabSelected so each tab updates itself.
 * Escape, except on iPhone, closes the window or quits on Android, unless a LeanWindow is open.
 */
using Lean.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConfigWindowController : MonoBehaviour
{
    [Serializable]
    public class ConfigWindowToggleEvent : UnityEngine.Events.UnityEvent<bool> { }

    public Animator ConfigWindowAnimator;

    public Animator DoubleTapOverlayAnimator;

    public LeanSwitch ConfigWindowSwitch;

    public ConfigWindowToggleEvent ConfigOpenedOrClosedEvent;

    private List<ConfigWindowTab> windowTabs;
    
    /// <summary>
    /// Static so IsConfigWindowVisible works without an instance.
    /// </summary>
    private static bool configWindowShown = false;

    /// <summary>
    /// Passed on Hide so no tab's WindowID matches and all tabs become unselected, as long as no
    /// tab uses -1.
    /// </summary>
    private const int NO_TAB = -1;

    private static ConfigWindowController _instance;

    /// <summary>
    /// The instance that runs Awake last is the one returned by Instance().
    /// </summary>
    private void Awake()
    {
        _instance = this;
    }

    public static ConfigWindowController Instance()
    {
        return _instance;
    }

    private void Start()
    {
        ConfigWindowSwitch.State = 0;
        // Tabs are gathered only once, so tabs created after Start are never notified.
        windowTabs = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.InstanceID).OfType<ConfigWindowTab>().ToList();

        bool hasNotch = PlatformHelper.HasNotch();
        ConfigWindowAnimator.SetBool("notch", hasNotch);
        ConfigWindowAnimator.SetTrigger("initNotch");
    }

    public void Show()
    {
        ConfigWindowAnimator.SetBool("show", true);
        TabSelected(ConfigWindowSwitch.State);
        configWindowShown = true;

        if (ConfigOpenedOrClosedEvent != null)
        {
            ConfigOpenedOrClosedEvent.Invoke(true);
        }
    }

    public void Update()
    {
        checkBackPressed();
    }

    private void checkBackPressed()
    {
        if (PlatformHelper.IsIphone)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            bool isBlockingQuestionShown = false;
            // Any open LeanWindow, such as a question dialog, takes priority, and Escape does
            // nothing.
            LeanWindow[] leanWindows = GameObject.FindObjectsByType<LeanWindow>(FindObjectsSortMode.InstanceID);
            foreach (LeanWindow leanWindow in leanWindows)
            {
                if (leanWindow.On)
                {
                    isBlockingQuestionShown = true;
                    break;
                }
            }

            if (!isBlockingQuestionShown)
            {
                if (configWindowShown)
                {
                    Hide();
                }
                else
                {
                    if (PlatformHelper.IsAndroid)
                    {
                        Application.Quit();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each tab gets ClosedConfig before the overlay is shown and all tabs are deselected.
    /// </summary>
    public void Hide()
    {
        windowTabs.ForEach(window => window.ClosedConfig());

        DoubleTapOverlayController.Instance().ShowOverlay();

        ConfigWindowAnimator.SetBool("show", false);
        configWindowShown = false;
        TabSelected(NO_TAB);

        if (ConfigOpenedOrClosedEvent != null)
        {
            ConfigOpenedOrClosedEvent.Invoke(false);
        }
    }

    public void TabSelected(int selectedTabId)
    {
        windowTabs.ForEach(window => window.Initialize(selectedTabId));
    }

    public static bool IsConfigWindowVisible()
    {
        return configWindowShown;
    }
}
