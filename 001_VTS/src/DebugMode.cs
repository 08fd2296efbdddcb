using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tracks a global debug-mode flag that is toggled by clicking the cat button repeatedly, and
/// exposes named debug features entered as text.
/// </summary>
public class DebugMode : MonoBehaviour
{
    private static bool ActivateDebugModeInEditor = false;

    /// <summary>
    /// Event sent when the state of debug mode (activated/deactivated) changes.
    /// </summary>
    /// <param name="enabled"><c>True</c> when the debug mode was activated, <c>false</c> when it was deactivated.</param>
    [Serializable]
    public class DebugModeEvent : UnityEvent<bool> { }

    /// <summary>
    /// Returns whether the debug mode is active.
    /// </summary>
    public static bool Active { get; private set; } = Application.isEditor && ActivateDebugModeInEditor;

    /// <summary>
    /// Counter that tracks how often the cat button was clicked.
    /// </summary>
    private int debugCatClickedCounter = 0;

    /// <summary>
    /// Animator for debug cat.
    /// </summary>
    [SerializeField]
    public Animator debugModeCatAnimator;

    /// <summary>
    /// Event that is called when the debug mode is activated or deactivated.
    /// </summary>
    [SerializeField]
    public DebugModeEvent debugModeEvent;

    /// <summary>
    /// Text for debug features.
    /// </summary>
    [SerializeField]
    public TMP_InputField debugFeatureText;

    /// <summary>
    /// Button for debug features.
    /// </summary>
    [SerializeField]
    public GameObject debugFeatureButton;

    [SerializeField]
    public GameObject selectTrackingTypeButton;

    [SerializeField]
    public GameObject handTrackingPreview;

    /// <summary>
    /// Start() is called before the first frame update.
    /// </summary>
    void Start()
    {
        if (Application.isEditor)
        {
            handTrackingPreview.SetActive(true);
        }
    }

    /// <summary>
    /// Called when the debug cat was clicked - this increments the counter and (if
    /// clicked often enough) activates debug mode.
    /// </summary>
    public void DebugCatClicked()
    {
        debugCatClickedCounter += 1;
        // Each click schedules its own decrement 4 s later, so the counter only counts clicks from
        // the last 4 s. Ten clicks inside that window toggle debug mode.
        Invoke(nameof(DecreaseDebugCatClickCounter), 4);

        if (debugCatClickedCounter >= 10)
        {
            // Cancels all pending decrements, so none of them can push the counter below zero
            // after it is reset.
            CancelInvoke(nameof(DecreaseDebugCatClickCounter));

            debugCatClickedCounter = 0;
            // Toggles rather than sets, so reaching the click count a second time turns debug mode
            // off again.
            Active = !Active;
            debugModeCatAnimator.SetBool("Spin", true);

            debugModeEvent.Invoke(Active);
            Debug.Log("Debug-Mode " + (Active ? "activated" : "deactivated") + ".");
        }
    }

    /// <summary>
    /// Counts how many times the debug cat was clicked - decrements the counter (to forgive users for accidentally clicking)
    /// </summary>
    void DecreaseDebugCatClickCounter()
    {
        debugCatClickedCounter -= 1;
    }

    /// <summary>
    /// Activates the debug mode feature that is currently shown
    /// (indicated by writing the name of the feature in the debugFeatureText input field).
    /// </summary>
    public void ActivateCurrentDebugFeature()
    {
        string nameOfFeature = debugFeatureText.text;
        if (checkIfDebugFeature(nameOfFeature))
        {
            Debug.Log("Activated debug feature \"" + nameOfFeature + "\"");

            // Matching is case-insensitive, and the hand tracking feature only runs on Windows
            // even though it is always accepted as a valid name.
            if (nameOfFeature.ToLowerInvariant().Equals("handtracking") && PlatformHelper.IsWindows)
            {
                activateFeature_HandTracking();
            }
        }
    }

    /// <summary>
    /// Called when the content of the debugFeatureText input field has changed.
    /// </summary>
    public void DebugFeatureTextChanged(string newText)
    {
        debugFeatureButton.SetActive(checkIfDebugFeature(newText));
    }

    /// <summary>
    /// Checks if there is a debug feature with the given name.
    /// </summary>
    /// <param name="nameOfFeature">name of the debug feature to check.</param>
    /// <returns>True when there is a feature with the given name, otherwise false.</returns>
    bool checkIfDebugFeature(string nameOfFeature)
    {
        // Throws if the name is null; callers pass the input field text.
        if (nameOfFeature.ToLowerInvariant().Equals("handtracking"))
        {
            return true;
        }

        return false;
    }

    void activateFeature_HandTracking()
    {
    }

    public static bool IsActive()
    {
        return Active;
    }

    public void Aasdadsasd()
    {
        Debug.Log("test");
    }
}
