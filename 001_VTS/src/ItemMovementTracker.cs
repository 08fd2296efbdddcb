using UnityEngine;

/* This class makes it possible to figure out how fast and how much the
 * item has been moved. Used for physics-based collisions in particles etc
 */
public class ItemMovementTracker : MonoBehaviour
{
    /// <summary>
    /// Works out how fast the item moves and turns each frame, for particle physics, and signals
    /// when collaborators need a position update.
    /// </summary>
    public Transform ItemBaseTransform;
    public Transform ItemSpriteTransform_OnlyAnimatesWhenFadeInOut;

    private float movementAverage = 0;
    private float rotationAverage = 0;
    private bool initialized = false;
    private int dataPoints = 0;

    private bool vNetUpdateRequired = true;
    private Vector3 lastPosition = new Vector3(0, 0, 0);
    private Quaternion lastRotation = Quaternion.identity;
    private float lastScale = -1;
    private ItemMovementPhysicsState currentPhysicsMovementState;
    private static readonly Vector3 rotationMovementBaseVector = new Vector3(1, 0, 0);
    /// <summary>
    /// Starts as true so the first pinned-update query reports a change.
    /// </summary>
    private bool itemRotatedOrScaledWhilePinned = true;  // initially set to true so that pinning gets done right away

    private void Awake()
    {
        // Only desktop sends VNet updates, so the first unpinned update is required there from the
        // start.
        vNetUpdateRequired = PlatformHelper.IsDesktop;
        currentPhysicsMovementState = new ItemMovementPhysicsState();
        currentPhysicsMovementState.movementDelta = new Vector3();
    }

    private void Start()
    {
        InvokeRepeating("checkThresholds", 1, 0.5f);
    }

    /// <summary>
    /// Runs every 0.5 s after a 1 s delay. It turns on sampling and then clears the running sums,
    /// so the averages are never used afterward.
    /// </summary>
    private void checkThresholds()
    {
        initialized = true;
        if (dataPoints > 0)
        {
            movementAverage /= dataPoints;
            rotationAverage /= dataPoints;
            movementAverage = 0;
            rotationAverage = 0;
            dataPoints = 0;
        }
    }

    private void LateUpdate()
    {
        // write the item movement data in the tracker
        Vector3 itemPos = ItemBaseTransform.position;
        Vector3 itemMovementDelta = itemPos - lastPosition;
        lastPosition = itemPos;

        // Grab the rotation of the object from the transform component.
        // Convert the angle float value to a Vector (delta since last frame)

        // Get the shaking animation. When it's playing, it effects the enabled/disabled state of a game object.
        // So we need to determine if the sprite is enabled for physics to work correctly
        bool scaleChanged = false;
        if (ItemSpriteTransform_OnlyAnimatesWhenFadeInOut != null)
        {
            // This adds the two x scales, so a fade-in or fade-out animation on the sprite counts
            // as a change even when the base item does not move.
            float totalScaleForThisFrame = ItemBaseTransform.lossyScale.x + ItemSpriteTransform_OnlyAnimatesWhenFadeInOut.lossyScale.x;
            scaleChanged = !(totalScaleForThisFrame.FloatEquals(lastScale, 0.0001f));
            lastScale = totalScaleForThisFrame;
        }
        
        Quaternion itemRotation = ItemBaseTransform.rotation;
        float itemRotationFloat = itemRotation.eulerAngles.z;
        float lastItemRotationFloat = lastRotation.eulerAngles.z;
        float itemRotationDelta = itemRotationFloat - lastItemRotationFloat;
        // This keeps the change in angle correct when the rotation passes 0/360 degrees. Turns
        // larger than 300 degrees in one frame are treated as wrapping around.
        if (itemRotationDelta > 300)
        {
            itemRotationDelta = itemRotationDelta - 360; // eg 359 - 1 degrees = 358, but should have been -2
        }
        else if (itemRotationDelta <= -300)
        {
            itemRotationDelta = 360 + itemRotationDelta;  // eg 1 - 359 degrees = -358, but should have been +2
        }
        lastRotation = itemRotation;

        // convert from frame to per second movement
        itemMovementDelta *= (1f / (Time.deltaTime + 0.0001f));
        itemRotationDelta *= (1f / (Time.deltaTime + 0.0001f));

        // now scle it back into something that will create a reasonable change in velocity for the particle system
        itemMovementDelta /= 43;
        itemRotationDelta /= 15;

        if(initialized)
        {
            movementAverage += itemMovementDelta.magnitude;
            rotationAverage += Mathf.Abs(itemRotationDelta);
            dataPoints++;
        }
        
        // and add some extra velocity based on the rotation
        itemMovementDelta += rotationMovementBaseVector * itemRotationDelta;

        // and lastly rotate it to be local based on the emitter rotation
        itemMovementDelta = Quaternion.AngleAxis(-lastRotation.eulerAngles.z, Vector3.forward) * itemMovementDelta;

        currentPhysicsMovementState.movementDelta = itemMovementDelta;

        // if the entire sprite cluster is disabled then we don't want to force the item to update,
        // this is the result of the FadeInAndOut animation having ended, which is not something we want to sync between players
        // so we act as if the item hasn't moved at all, which it hasn't the visible object that the viewer can see has
        if (!vNetUpdateRequired)
        {
            // Once the flag is true it stays set until VNetPositionUpdateRequired reads and clears
            // it.
            vNetUpdateRequired = scaleChanged || IsMoving();
        }
    }

    public ItemMovementPhysicsState GetCurrentPhysicsMovementState()
    {
        return currentPhysicsMovementState;
    }

    public bool IsMoving()
    {
        // Anything below 0.01 after scaling counts as standing still, which filters out jitter.
        return currentPhysicsMovementState.movementDelta.magnitude >= 0.01f;
    }

    public void SetItemWasMovedWhilePinned()
    {
        itemRotatedOrScaledWhilePinned = true;
    }

    /// <summary>
    /// Reading this clears the flag, so each movement is reported once per read. On non-desktop
    /// platforms it is always false.
    /// </summary>
    public bool VNetPositionUpdateRequired()
    {
        if (PlatformHelper.IsDesktop)
        {
            // just return true when moving
            bool falseValue = vNetUpdateRequired;
            vNetUpdateRequired = false;
            return falseValue;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Also clears the flag on read. The flag is raised again through SetItemWasMovedWhilePinned.
    /// </summary>
    public bool VNetPositionUpdateRequired_Pinned()
    {
        if(PlatformHelper.IsDesktop)
        {
            bool falseValue = itemRotatedOrScaledWhilePinned;
            itemRotatedOrScaledWhilePinned = false;
            return falseValue;
        }
        else
        {
            return false;
        }
    }
}
