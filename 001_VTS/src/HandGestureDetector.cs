/*
 * Holds the gesture implementations found under its object and matches them against the loaded
 * model's hotkeys. Awake collects the gestures, registers them in a static ID table, and then
 * initializes each one. ModelLoaded keeps the model and normalizes each hotkey's gesture settings:
 * cached implementation references, mirrored both-hand gestures, the delay and the combinator.
 * Detect feeds the tracking data to every gesture and evaluates every hotkey with a hold/release
 * timer. It reports activation changes to the hotkey manager, raises one event when any hotkey
 * changed, and updates three debug images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HandGestureDetector : MonoBehaviour
{
    [SerializeField]
    private List<HandGestureImplementation> gestures;
    /// <summary>
    /// Static, so GetGestureByID and SanitizeGesture work without a detector instance; each Awake
    /// replaces the table with a new one.
    /// </summary>
    private static Dictionary<string, HandGestureImplementation> gesturesByID;

    /// <summary>
    /// Null until ModelLoaded receives a model; while it is null, Detect only updates the gestures
    /// and the debug images.
    /// </summary>
    private VTubeStudioModel vtsModel;
    public HotkeyManager HotkeyController;
    public UnityEvent DetectedHotkeyGestureActivationStatesChanged;

    // Debug
    public RawImage LeftGestureDebugImage;
    public RawImage RightGestureDebugImage;
    public RawImage MiddleGestureDebugImage;

    private void Awake()
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }
        
        // GetComponentsInChildren also returns components on this object itself, and by default it
        // skips inactive children.
        gestures = GetComponentsInChildren<HandGestureImplementation>().ToList();
        gesturesByID = new();
        
        // Dictionary.Add throws on a duplicate ID, so every gesture needs a unique ID. All
        // gestures are registered before any Initialize runs.
        gestures.ForEach(gesture => gesturesByID.Add(gesture.GetGestureID(), gesture));
        gestures.ForEach(gesture => gesture.Initialize());
    }

    public List<HandGestureImplementation> GetGestures()
    {
        return gestures;
    }

    public static HandGestureImplementation GetGestureByID(string gestureID)
    {
        // Null, empty or whitespace IDs and IDs missing from the table all return null, which
        // callers treat as no gesture.
        if (StringHelper.IsNullOrEmptyOrWhitespace(gestureID)) {
            return null;
        }
        
        if (gesturesByID.TryGetValue(gestureID, out var gesture)) {
            return gesture;
        }
        
        return null;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }
        
        vtsModel = loadedModel;
        if (vtsModel != null) {
            // Sanitizing at load fills the cached implementation references that
            // EvaluateGestureSetting reads on every Detect call.
            foreach (HotkeyEntry hotkey in vtsModel.ModelJSON.Hotkeys) {
                SanitizeGesture(hotkey.HandGestureSettings);
            }
        }
    }

    public static void SanitizeGesture(GestureDetectionSettings gestureSetting)
    {
        string leftGestureID = gestureSetting.GestureLeft;
        string rightGestureID = gestureSetting.GestureRight;
        HandGestureImplementation leftGestureImpl = GetGestureByID(leftGestureID);
        HandGestureImplementation rightGestureImpl = GetGestureByID(rightGestureID);
        
        // Check if left gesture is now invalid, and if so, set both its settings to nothing
        if (leftGestureImpl == null) {
            gestureSetting.GestureLeft = String.Empty;
            gestureSetting.GestureLeftImpl = null;
        }
        else {
            gestureSetting.GestureLeft = leftGestureImpl.GetGestureID();
            gestureSetting.GestureLeftImpl = leftGestureImpl;
        }

        // Check if right gesture is now invalid, and if so, set both its settings to nothing
        if (rightGestureImpl == null) {
            gestureSetting.GestureRight = String.Empty;
            gestureSetting.GestureRightImpl = null;
        }
        else {
            gestureSetting.GestureRight = rightGestureImpl.GetGestureID();
            gestureSetting.GestureRightImpl = rightGestureImpl;
        }
        
        // Check for mirrored gestures
        // If left hand gesture is "both hands", copy setting over to right hand setting
        bool leftModeIsBoth = leftGestureImpl != null && leftGestureImpl.GetGestureType() == HandGestureType.BothHandsOnly;
        bool rightModeIsBoth = rightGestureImpl != null && rightGestureImpl.GetGestureType() == HandGestureType.BothHandsOnly;
        // For example, a both-hands-only gesture on the left and another gesture on the right: the
        // right side is overwritten with the left ID and implementation. When both sides are
        // both-hands-only, the left side wins.
        if (leftModeIsBoth) {
            gestureSetting.GestureRight = gestureSetting.GestureLeft;
            gestureSetting.GestureRightImpl = gestureSetting.GestureLeftImpl;
        }
        // If right hand gesture is "both hands", copy setting over to left hand setting
        else if (rightModeIsBoth) {
            gestureSetting.GestureLeft = gestureSetting.GestureRight;
            gestureSetting.GestureLeftImpl = gestureSetting.GestureRightImpl;
        }
        
        // Check time-based variables
        gestureSetting.SecondsUntilDetection = gestureSetting.SecondsUntilDetection.ClampBetween(0, 4);

        // Combinator setting
        gestureSetting.GestureCombinator = StringHelper.IsNullOrEmptyOrWhitespace(gestureSetting.GestureCombinator)
            ? "AND"
            : gestureSetting.GestureCombinator;
        // The delay has already been clamped to 0–4 s. Any combinator other than OR, in any letter
        // case, counts as AND, including "xor" and an empty value that was turned into "AND".
        gestureSetting.GestureCombinatorIsAnd = !gestureSetting.GestureCombinator.Equals("OR", StringComparison.InvariantCultureIgnoreCase);
        // Normalize invalid string to hard coded values, especially in the case like "aNd", "AnD", "ANd" etc.
        gestureSetting.GestureCombinator = gestureSetting.GestureCombinatorIsAnd ? "AND" : "OR";
    }
    
    public void Detect(HandTrackingData handTrackingData)
    {
        // In the base class, the active flags change only in its own periodic loop, not here, so
        // the flags read below reflect that loop's last run.
        foreach (var gesture in gestures)
        {
            gesture.CheckActive(handTrackingData);
        }

        if (vtsModel != null) {
            bool hotkeyActiveStateChanged = false;
            foreach (HotkeyEntry hotkey in vtsModel.ModelJSON.Hotkeys) {
                GestureDetectionSettings gestureSetting = hotkey.HandGestureSettings;
                bool settingChanged = EvaluateGestureSetting(gestureSetting, hotkey);
                // Using |= still evaluates every hotkey after one has changed, so every timer
                // advances on each call.
                hotkeyActiveStateChanged |= settingChanged;
            }

            // The event fires at most once per Detect call, however many hotkeys changed.
            if (hotkeyActiveStateChanged && DetectedHotkeyGestureActivationStatesChanged != null) {
                DetectedHotkeyGestureActivationStatesChanged.Invoke();
            }
        }

        
        {
            // Debug stuff to show used hand gesture on UI
            Texture leftResult = null;
            Texture rightResult = null;
            Texture bothResult = null;
            foreach (HandGestureImplementation gesture in gestures) {
                // An icon is picked only while GestureChangedThisFrame reports true, which in the
                // base class holds until the next periodic check; otherwise the image is cleared
                // to null. Later gestures in the list override earlier ones.
                if (gesture.GetLeftActive() && gesture.GestureChangedThisFrame()) {
                    leftResult = gesture.GetGestureIcon();
                }
                if (gesture.GetRightActive() && gesture.GestureChangedThisFrame()) {
                    rightResult = gesture.GetGestureIcon();
                }
                if (gesture.GetGestureType() == HandGestureType.BothHandsOnly && gesture.GetBothActive() && gesture.GestureChangedThisFrame()) {
                    bothResult = gesture.GetGestureIcon();
                }
            }
            if (leftResult != LeftGestureDebugImage.texture) {
                LeftGestureDebugImage.texture = leftResult;
            }
            if (rightResult != RightGestureDebugImage.texture) {
                RightGestureDebugImage.texture = rightResult;
            }
            if (bothResult != MiddleGestureDebugImage.texture) {
                MiddleGestureDebugImage.texture = bothResult;
            }
        }
    }
    
    private bool EvaluateGestureSetting(GestureDetectionSettings gestureSetting, HotkeyEntry hotkey)
    {
        // Returns true only when this hotkey's gesture activation changed in this call.
        if (vtsModel == null || gestureSetting == null) {
            return false;
        }
        
        HandGestureImplementation leftGestureImpl = gestureSetting.GestureLeftImpl;
        HandGestureImplementation rightGestureImpl = gestureSetting.GestureRightImpl;

        // Check if invalid gesture IDs
        if (leftGestureImpl == null && rightGestureImpl == null) {
            // With no gesture on either side, the setting is forced inactive. The manager is told
            // only if the setting was active and asks to deactivate when the gesture is lost.
            bool wasActive = gestureSetting.Active;
            gestureSetting.Active = false;
            if (wasActive && gestureSetting.DeactivateExpWhenGestureNotDetected) {
                HotkeyController.GestureActiveStateForHotkeyChanged(hotkey, false);
                return true;
            }
            return false;
        }
        
        // Special gesture states only use certain combinations
        bool bothCombinedSelected = leftGestureImpl != null
                                    && rightGestureImpl != null
                                    && leftGestureImpl.GetGestureType() == HandGestureType.BothHandsOnly;
        bool leftOnlySelected = leftGestureImpl != null && rightGestureImpl == null;
        bool rightOnlySelected = rightGestureImpl != null && leftGestureImpl == null;

        // Normal combinations apply to anything that's not these special gestures
        bool differentHandselected = !bothCombinedSelected && !leftOnlySelected && !rightOnlySelected && leftGestureImpl != rightGestureImpl;
        bool sameHandSelected = !bothCombinedSelected && !leftOnlySelected && !rightOnlySelected && leftGestureImpl == rightGestureImpl;

        // Flags
        bool mirroredGestures = gestureSetting.AllowMirroredGesture;
        bool leftAndRight = gestureSetting.GestureCombinatorIsAnd;
        
        bool finishedGestureState = false;
        if (bothCombinedSelected) {
            finishedGestureState = leftGestureImpl.GetBothActive();
        }
        else if (leftOnlySelected) {
            // Mirroring lets a one-sided setting match on either hand, and GetAnyActive also
            // counts a both-hands detection.
            finishedGestureState = mirroredGestures ? leftGestureImpl.GetAnyActive() : leftGestureImpl.GetLeftActive();
        }
        else if (rightOnlySelected) {
            finishedGestureState = mirroredGestures ? rightGestureImpl.GetAnyActive(): rightGestureImpl.GetRightActive();
        }
        else if (differentHandselected || sameHandSelected) {
            if (leftAndRight && mirroredGestures) {
                // AND with mirroring: each gesture must hold on its own side, or on the swapped
                // sides. With A on the left and B on the right, A on the right hand plus B on the
                // left hand also matches.
                finishedGestureState = (rightGestureImpl.GetRightActive() && leftGestureImpl.GetLeftActive()) ||
                                       (rightGestureImpl.GetLeftActive() && leftGestureImpl.GetRightActive());
            }
            else if (!leftAndRight && mirroredGestures) {
                // OR with mirroring: either gesture on either hand matches.
                finishedGestureState = rightGestureImpl.GetRightActive() || leftGestureImpl.GetLeftActive() ||
                                       (rightGestureImpl.GetLeftActive() || leftGestureImpl.GetRightActive());
            }
            else if (leftAndRight && !mirroredGestures) {
                finishedGestureState = rightGestureImpl.GetRightActive() && leftGestureImpl.GetLeftActive();
            }
            else if (!leftAndRight && !mirroredGestures) {
                finishedGestureState = rightGestureImpl.GetRightActive() || leftGestureImpl.GetLeftActive();
            }
        }
        
        // Handle active/deactive state
        float timeUntilDetection = gestureSetting.SecondsUntilDetection;
        bool immediateGestureDetection = timeUntilDetection == 0;

        // The timer has four cases: active and detected holds at the full delay; inactive and
        // detected counts up; active and lost counts down; inactive and lost resets to 0. For
        // example, with a 1 s delay at 60 fps, about 60 detected frames activate the hotkey, and
        // about 60 lost frames deactivate it.
        if (gestureSetting.Active && finishedGestureState) {
            gestureSetting.SecondsDetected = timeUntilDetection;
        }
        else if (!gestureSetting.Active && finishedGestureState) {
            gestureSetting.SecondsDetected += Time.deltaTime;
        }
        else if (gestureSetting.Active && !finishedGestureState) {
            gestureSetting.SecondsDetected -= Time.deltaTime;
        }
        else if (!gestureSetting.Active && !finishedGestureState) {
            gestureSetting.SecondsDetected = 0;
        }

        bool hotkeyStateHasChanged = false;
        
        if (immediateGestureDetection) {
            // With a zero delay the state follows detection directly, and the percentage is only 0
            // or 1.
            bool oldGestureDetectionState = gestureSetting.Active;
            gestureSetting.Active = finishedGestureState;
            gestureSetting.SecondsDetected = 0;
            gestureSetting.PercentDetected = finishedGestureState ? 1 : 0;

            hotkeyStateHasChanged = oldGestureDetectionState != finishedGestureState;
            if (hotkeyStateHasChanged) {
                HotkeyController.GestureActiveStateForHotkeyChanged(hotkey, finishedGestureState);
            }
        }
        else {
            // condition1 fires once the count-up reaches the delay, and condition2 once the
            // count-down reaches 0.
            bool condition1 = finishedGestureState && !gestureSetting.Active && gestureSetting.SecondsDetected >= timeUntilDetection;
            bool condition2 = !finishedGestureState && gestureSetting.Active && gestureSetting.SecondsDetected <= 0;
            
            if (condition1) {
                gestureSetting.Active = true;
                HotkeyController.GestureActiveStateForHotkeyChanged(hotkey, true);
                hotkeyStateHasChanged = true;
            }
            else if (condition2) {
                gestureSetting.Active = false;
                // The setting turns inactive and the call reports a change even when the manager
                // is not told, because DeactivateExpWhenGestureNotDetected is off.
                hotkeyStateHasChanged = true;
                if (gestureSetting.DeactivateExpWhenGestureNotDetected) {
                    HotkeyController.GestureActiveStateForHotkeyChanged(hotkey, false);
                }
            }
            // Clamping keeps SecondsDetected within 0 and the delay, so PercentDetected stays
            // within 0–1. The delay is nonzero in this branch, so the division below is defined.
            gestureSetting.SecondsDetected = gestureSetting.SecondsDetected.ClampBetween(0, gestureSetting.SecondsUntilDetection);
            gestureSetting.PercentDetected = gestureSetting.SecondsDetected / timeUntilDetection;
        }

        return hotkeyStateHasChanged;
    }
}
