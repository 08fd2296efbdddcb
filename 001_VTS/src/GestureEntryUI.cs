/*
 * Drives one gesture entry in a selection list. Start looks up the gesture whose ID equals the
 * parent object's name and shows its icon. A click is adjusted for both-hands-only gestures, sent
 * to the entry's Animator as an integer state plus a trigger, and then passed to the selection
 * window. The window can reset the entry, read its state and gesture, and refresh the left and
 * right active highlights.
 */
using UnityEngine;
using UnityEngine.UI;

public class GestureEntryUI : MonoBehaviour
{
    private GestureEntryUIButtonID currentButtonState = GestureEntryUIButtonID.Cancel;
    
    [System.Serializable]
    public enum GestureEntryUIButtonID { Left, Right, Both, Cancel }

    public string RepresentedGestureName;
    private HandGestureImplementation gesture;
    public HandGestureDetector GestureDetector;
    public GestureSelectionWindow GestureWindow;
    public GameObject PlusButton;
    public RawImage GestureIcon;
    public Animator GestureEntryAnimator;

    void Start()
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }

        // The ID comes from the parent object's name, so renaming the container breaks the lookup.
        // It relies on HandGestureDetector.Awake having filled the static table, and Unity runs
        // Awake before Start for objects present at load.
        RepresentedGestureName = this.transform.parent.name;
        if (RepresentedGestureName == null || StringHelper.IsNullOrEmptyOrWhitespace(RepresentedGestureName)) {
            Debug.LogError("Gesture container is missing the name of the represented gesture.");
            return;
        }

        gesture = HandGestureDetector.GetGestureByID(RepresentedGestureName);
        if (gesture == null) {
            Debug.LogError($"Gesture container is missing represented gesture: \"{RepresentedGestureName}\".");
            return;
        }

        GestureIcon.texture = gesture.GetGestureIcon();
    }

    /// <summary>
    /// This int overload serves UI event bindings. The cast maps 0 to Left, 1 to Right, 2 to Both
    /// and 3 to Cancel.
    /// </summary>
    public void GestureButtonsClicked(int buttonID)
    {
        gestureButtonsClicked((GestureEntryUIButtonID) buttonID);
    }

    public void gestureButtonsClicked(GestureEntryUIButtonID buttonID)
    {
        // Fix button state for "both only" gestures
        if (gesture.GetGestureType() == HandGestureType.BothHandsOnly) {
            // For example, clicking Left on a both-hands-only gesture records Both (2), so neither
            // the animator nor the window sees a one-hand choice for it; Cancel passes through
            // unchanged.
            if (buttonID == GestureEntryUIButtonID.Left || buttonID == GestureEntryUIButtonID.Right) {
                buttonID = GestureEntryUIButtonID.Both;
            }
        }
        
        currentButtonState = buttonID;
        GestureEntryAnimator.SetInteger("state", (int)currentButtonState);
        GestureEntryAnimator.SetTrigger("state_changed");
        
        // This class only animates when the button is clicked.
        // The selection window deals with the state management.
        GestureWindow.ClickedButtonInGestureEntryUI(this, currentButtonState);
    }

    public void ResetButtonState()
    {
        currentButtonState = GestureEntryUIButtonID.Cancel;
        GestureEntryAnimator.SetInteger("state", (int)currentButtonState);
        GestureEntryAnimator.SetTrigger("state_changed");
    }

    public GestureEntryUIButtonID GetCurrentButtonState()
    {
        return currentButtonState;
    }
    
    public HandGestureType GetGestureType()
    {
        return gesture.GetGestureType();
    }

    public HandGestureImplementation GetGesture()
    {
        return gesture;
    }

    public void UpdateGesturesActive()
    {
        bool leftIsActive = gesture.GetLeftActive();
        bool rightIsActive = gesture.GetRightActive();
        bool bothIsActive = gesture.GetBothActive();
        // A both-hands detection lights both sides: left false, right false and both true sets
        // both bools to true.
        GestureEntryAnimator.SetBool("active_left", leftIsActive || bothIsActive);
        GestureEntryAnimator.SetBool("active_right", rightIsActive || bothIsActive);
    }

    public void SetAnimationsInstant(float whenToSetBackToNormalSpeed = 0f)
    {
        // At speed 200, transitions finish almost at once. A positive delay schedules
        // SetAnimationsNormal through Invoke; otherwise the caller must restore speed 1 itself.
        GestureEntryAnimator.speed = 200;

        if (whenToSetBackToNormalSpeed > 0) {
            Invoke(nameof(SetAnimationsNormal), whenToSetBackToNormalSpeed);
        }
    }

    public void SetAnimationsNormal()
    {
        GestureEntryAnimator.speed = 1;
    }
}
