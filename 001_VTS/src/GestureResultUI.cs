/*
 * Shows the combined result of a hotkey's gesture setup: the hand or hands used, their icons, the
 * AND/OR combinator, an on/off status and a detection progress arrow. Start localizes the on/off
 * texts and resets everything. Each Update method sets the off look, sends an integer layout state
 * to the result Animator and swaps the hand icons. An icon swap fires an animator trigger first
 * and applies the texture after a short Invoke delay. Changing the combinator notifies the
 * selection window once the window is initialized.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GestureResultUI : MonoBehaviour
{
    public GestureSelectionWindow GestureWindow;
    public Animator AndOrAnimator;
    public Animator ResultAnimator;
    public Animator ResultArrowAnimator;
    
    private bool andSelected = true;
    [SerializeField] private bool gestureOn;
    private string gestureOnText = "m_status_on";
    private string gestureOffText = "m_status_off";
    public RawImage CatOnOffImage;
    public RawImage CatEyeSparkle;
    public RawImage LeftHandGestureImage;
    public RawImage RightHandGestureImage;
    public Image LeftHandGestureImageFader;
    public Image RightHandGestureImageFader;
    public CanvasGroup ResultUICanvasGroup;
    
    public TextMeshProUGUI OnOffText;
    public Texture2D OnTexture;
    public Texture2D OffTexture;
    
    /// <summary>
    /// These pending textures also detect changes: setHandImages animates a side only when its
    /// requested texture differs from the last one requested.
    /// </summary>
    private Texture textureToSetLeft;
    private Texture textureToSetRight;
    [Range(0, 1)] [SerializeField] private float progress;
    
    void Start()
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }

        // Get localized text
        gestureOnText = L.GetString(gestureOnText, null);
        gestureOffText = L.GetString(gestureOffText, null);
        
        resetUI();
    }

    public void UpdateGestureProgress(float newProgress)
    {
        setGestureProgress(newProgress);
    }
    
    /* Private Methods */
    private void resetUI()
    {
        AndOrSelected(true);
        setResultLeftRightState(0);
        setHandImages(null, null);
        setGestureProgress(0);
        TurnOn(false);
    }

    // Takes a value from 0 ~ 1
    private void setGestureProgress(float gestureProgress)
    {
        // For example, 1.3 becomes 1 and -0.2 becomes 0 before reaching the animator's "value"
        // float.
        progress = Mathf.Clamp01(gestureProgress);
        ResultArrowAnimator.SetFloat("value", progress);
    }
    
    /* Public Methods */
    public void ResetButtonClicked()
    {
        resetUI();
    }
    
    public void AndOrSelected(bool isAnd)
    {
        andSelected = isAnd;

        AndOrAnimator.SetBool("and", isAnd);

        // Mark UI as changed
        if (GestureWindow.IsInitialized()) {
            GestureWindow.ModelConfigChanged();
        }
    }
    
    public void TurnOn(bool on)
    {
        OnOffText.text = on ? gestureOnText : gestureOffText;
        CatOnOffImage.texture = on ? OnTexture: OffTexture;
        CatEyeSparkle.enabled = on;
        ResultUICanvasGroup.alpha = on ? 0.9f : 0.6f;
    }

    private void setResultLeftRightState(int newState)
    {
        // The states used here are 0 off, 1 left, 2 right, 3 both hands with the same or different
        // gestures, and 4 a both-hands-only gesture.
        ResultAnimator.SetInteger("state", newState);
        ResultAnimator.SetTrigger("change");
    }

    private void setHandImages(Texture textureLeft, Texture textureRight)
    {
        // While the window is not initialized, the delay shrinks to 0.16666 × 0.00001 s, so the
        // textures are applied almost at once. After initialization the delay is about 0.17 s.
        float timeManualFactor = GestureWindow.IsInitialized()
            ? 1.0f            // Manual update
            : 0.00001f;       // On Initial setup
        
        // This is a reference comparison. Passing the same texture again fires no trigger and no
        // Invoke, while null counts as a value, so clearing a side also animates.
        if (textureLeft != textureToSetLeft) {
            ResultAnimator.SetTrigger("update_left");
            textureToSetLeft = textureLeft;
            // The delayed setter reads textureToSetLeft when it runs, so a newer request made
            // before it fires wins.
            Invoke(nameof(updateLeftTexture), 0.16666f*timeManualFactor);
        }

        if (textureRight != textureToSetRight) {
            ResultAnimator.SetTrigger("update_right");
            textureToSetRight = textureRight;
            Invoke(nameof(updateRightTexture), 0.16666f*timeManualFactor);
        }
    }
    
    private void updateLeftTexture()
    {
        LeftHandGestureImage.texture = textureToSetLeft;
    }
    
    private void updateRightTexture()
    {
        RightHandGestureImage.texture = textureToSetRight;
    }

    /* Public modification methods */
    public void UpdateOff()
    {
        TurnOn(false);
        setResultLeftRightState(0);
        setHandImages(null, null);
    }
    
    public void UpdateLeft(HandGestureImplementation gesture)
    {
        TurnOn(false);
        setResultLeftRightState(1);
        setHandImages(gesture.GetGestureIcon(), null);
    }
    
    public void UpdateRight(HandGestureImplementation gesture)
    {
        TurnOn(false);
        setResultLeftRightState(2);
        setHandImages(null, gesture.GetGestureIcon());
    }

    public void UpdateBothSpecial(HandGestureImplementation gesture)
    {
        TurnOn(false);
        // This differs from UpdateBothSame only in the animator state, 4 instead of 3; both sides
        // get the same icon.
        setResultLeftRightState(4);
        setHandImages(gesture.GetGestureIcon(), gesture.GetGestureIcon());
    }
    
    public void UpdateBothSame(HandGestureImplementation gesture)
    {
        TurnOn(false);
        setResultLeftRightState(3);
        setHandImages(gesture.GetGestureIcon(), gesture.GetGestureIcon());
    }
    
    public void UpdateBothDifferent(HandGestureImplementation leftGesture, HandGestureImplementation rightGesture)
    {
        TurnOn(false);
        // This uses the same layout state 3 as UpdateBothSame; only the icons differ.
        setResultLeftRightState(3);
        setHandImages(leftGesture.GetGestureIcon(), rightGesture.GetGestureIcon());
    }

    public bool CombinatorIsAnd()
    {
        return andSelected;
    }

    /* Quick fix animations */
    public void SetAnimationsInstant(float whenToSetBackToNormalSpeed = 0f)
    {
        // All three animators are sped up. Without a positive delay they stay at 200 until
        // SetAnimationsNormal is called.
        AndOrAnimator.speed = 200;
        ResultAnimator.speed = 200;
        ResultArrowAnimator.speed = 200;

        if (whenToSetBackToNormalSpeed > 0) {
            Invoke(nameof(SetAnimationsNormal), whenToSetBackToNormalSpeed);
        }
    }
    
    public void SetAnimationsNormal()
    {
        AndOrAnimator.speed = 1;
        ResultAnimator.speed = 1;
        ResultArrowAnimator.speed = 1;
    }
}
