/*
 * Eases a model transform toward a target position, rotation and scale, using a damping time that
 * jumps up on reset and then decays to a floor. Callers set a target and call
 * ResetCurrentSmoothingToBase when control switches. After that, each frame they call
 * ProgressSmoothing and then FadeTransformToTarget. IsControlSwitchFadeActive reports whether the
 * decay is still above the floor.
 */
using UnityEngine;

public class VNetModelPositionSmoothingData
{
    /// <summary>
    /// The damping time passed to SmoothDamp. It is clamped to the range 0.03 to 0.9 and starts at
    /// the floor, so motion is quick until a reset.
    /// </summary>
    private float smoothingCurrent = smoothingMin;
    private const float smoothingBase = 0.17f;
    private const float smoothingSpeed = 0.2f;
    private const float smoothingMax = 0.9f;
    private const float smoothingMin = 0.03f;

    /// <summary>
    /// Sits just above the floor, so the float comparisons in ProgressSmoothing can tell when the
    /// decay has finished.
    /// </summary>
    private const float smoothingMinPlus = 0.031f;
    private bool modelControlSwitchActive = false;

    private Vector3 targetPosition = new Vector3(0, 0f, 0f);
    private Quaternion targetRotation = Quaternion.identity;
    private Vector3 targetScale = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// SmoothDamp velocities are carried across frames through these fields, so motion stays
    /// continuous when the target changes.
    /// </summary>
    private Vector3 velocityPosition = new Vector3(0f, 0f, 0f);
    private Vector3 velocityScale = new Vector3(1f, 1f, 1f);
    private Vector3 velocityRotation = new Vector3(0f, 0f, 0f);

    public void SetTarget(Vector3 newTargetPosition, Quaternion newTargetRotation, Vector3 newTargetScale)
    {
        targetPosition = newTargetPosition;
        targetRotation = newTargetRotation;
        targetScale = newTargetScale;
    }

    public void SetTargetToLive2DItem() => SetTarget(new Vector3(0, 0f, 0f), Quaternion.identity, new Vector3(9.666667f, 9.666667f, 1f));

    public void ResetCurrentSmoothingToBase() => smoothingCurrent = smoothingBase;

    public void ProgressSmoothing(float deltaTime)
    {
        // Decays by 0.2 per second. Worked example: after a reset to 0.17, with a deltaTime of 0.1
        // each call, the value drops by 0.02 per call and reaches 0.03 after seven calls. The next
        // call snaps it to the floor.
        smoothingCurrent = smoothingCurrent > smoothingMinPlus ? Mathf.Clamp(smoothingCurrent - deltaTime * smoothingSpeed, smoothingMin, smoothingMax) : smoothingMin;
        // Evaluated after the update, so the flag turns false on the same call that reaches 0.03.
        modelControlSwitchActive = smoothingCurrent > smoothingMinPlus;
    }

    public void FadeTransformToTarget(Transform modelTransform)
    {
        if (modelTransform != null)
        {
            // smoothingCurrent is the approximate time to reach the target. A larger value, as
            // after a reset, gives slower and softer motion.
            modelTransform.localPosition = Vector3.SmoothDamp(modelTransform.localPosition, targetPosition, ref velocityPosition, smoothingCurrent);
            modelTransform.localRotation = MathExtensions.SmoothDampQuaternion(modelTransform.localRotation, targetRotation, ref velocityRotation, smoothingCurrent);
            modelTransform.localScale = Vector3.SmoothDamp(modelTransform.localScale, targetScale, ref velocityScale, smoothingCurrent);
        }
    }

    public bool IsControlSwitchFadeActive() => modelControlSwitchActive;
}
