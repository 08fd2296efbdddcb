//
// A C# gesture implementation can be derived from the abstract class "HandGestureImplementation".
//
//  1)  Derived classes implement two functions:
//          - Initialize()                   is called once at the beginning.
//          - CheckActive($handTrackingData) is called with the current hand tracking data and
//                                           registers the detected gesture state via registerFrame().
//
//  2)  The registered frames are evaluated periodically, and the resulting states can be read with:
//          - GetLeftActive()         left hand
//          - GetRightActive()        right hand
//          - GetBothActive()         the gesture is found in both hands simultaneously
//
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Base class for one gesture. Subclasses call registerFrame per tracking sample, and
/// gestureCheckLoop turns the sample counts into stable per-hand flags at 11 Hz.
/// </summary>
[System.Serializable]
public abstract class HandGestureImplementation : MonoBehaviour
{
    [SerializeField] protected HandGestureType type;
    [SerializeField] protected bool showOnUI;
    [SerializeField] protected string gestureID;
    [SerializeField] protected Texture2D gestureIcon;
    [SerializeField] protected string gestureName;
    
    [SerializeField] protected bool leftActive;
    private bool leftActiveLastFrame = false;
    [SerializeField] protected bool rightActive;
    private bool rightActiveLastFrame = false;
    [SerializeField] protected bool bothActive;
    private bool bothActiveLastFrame = false;
    private bool gestureChangedThisFrame = false;
    
    protected int leftCount;
    protected int rightCount;
    protected int bothCount;
    protected int totalCount;
    
    private static HandVisualizer Visualizer;

    public abstract void Initialize();
    public abstract void CheckActive(HandTrackingData handTrackingData);

    private void Awake()
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }

        if (Visualizer == null) {
            Visualizer = FindFirstObjectByType<HandVisualizer>();
        }

        int updateRateInHz = 11;
        // The first check runs after a 3 s delay, then about every 0.091 s (1/11). The name string
        // must match the method name for InvokeRepeating to find it.
        InvokeRepeating("gestureCheckLoop", 3.0f, (1.0f/updateRateInHz));
    }
    
    // Checks the gesture state for all tracked hands
    private void gestureCheckLoop()
    {
        // With no samples since the last tick, all flags keep their previous values.
        if (totalCount == 0) {
            return;
        }

        // One-hand mode | Mirrored mode
        if (type == HandGestureType.BothHandsOrOneHand || type == HandGestureType.OneHandOnly) {
            // Hysteresis: a flag turns on only when every sample in the window matched and turns
            // off only when none did. For example, with 5 samples, 3 hits change nothing.
            if (leftActive && leftCount == 0) {
                leftActive = false;
            }
            else if (!leftActive && leftCount == totalCount) {
                leftActive = true;
            }
            
            if (rightActive && rightCount == 0) {
                rightActive = false;
            }
            else if (!rightActive && rightCount == totalCount) {
                rightActive = true;
            }
        }
        
        // Both-hand mode | Mirrored mode
        if (type is HandGestureType.BothHandsOrOneHand or HandGestureType.BothHandsOnly) {
            if (bothActive && bothCount == 0) {
                bothActive = false;
            }
            else if (!bothActive && bothCount == totalCount) {
                bothActive = true;
            }
        }

        gestureChangedThisFrame = bothActive != bothActiveLastFrame
                             || leftActive != leftActiveLastFrame
                             || rightActive != rightActiveLastFrame;
        bothActiveLastFrame = bothActive;
        leftActiveLastFrame = leftActive;
        rightActiveLastFrame = rightActive;
        
        // Counts reset each tick, so each window covers only the samples since the previous check.
        leftCount = 0;
        rightCount = 0;
        bothCount = 0;
        totalCount = 0;
    }
    
    // Registers a single frame of the current gesture state
    protected void registerFrame(bool left, bool right, bool both)
    {
        totalCount++;
        if (left) {
            leftCount++;
        }
        if (right) {
            rightCount++;
        }
        if (both) {
            bothCount++;
        }
    }

    public HandGestureType GetGestureType()
    {
        return type;
    }
    
    public bool GetLeftActive()
    {
        return leftActive;
    }
    
    public bool GetRightActive()
    {
        return rightActive;
    }

    public bool GetBothActive()
    {
        return bothActive;
    }

    public bool GetAnyActive()
    {
        return bothActive || leftActive || rightActive;
    }

    public string GetGestureID()
    {
        return gestureID;
    }

    public Texture GetGestureIcon()
    {
        return gestureIcon;
    }

    public bool GestureChangedThisFrame()
    {
        bool value = gestureChangedThisFrame;
        gestureChangedThisFrame = value;
        return value;
    }

    // Compute the distance between two landmarks on one hand
    protected static float getFingerLandmarkDistanceOnOneHand(HandPoints point1, HandPoints point2, HandData.HandSide side)
    {
        // Uses the first HandVisualizer found in Awake. It is shared by all gestures and stays
        // null on smartphones.
        return Visualizer.GetFingerLandmarkDistanceOnOneHand(point1, point2, side);
    }

    // Compute the raw distance of a given finger between the left and the right hand
    protected static float getRawFingerDistanceLeftRight(Finger finger)
    {
        return Visualizer.GetRawFingerDistanceLeftRight(finger);
    }
}
