/*
 * Animates an on-screen stick graphic from a stick value and a press state. Awake gives the
 * RawImage its own copy of the material. UpdateStick then writes tilt angles, a small offset and
 * the field of view into that copy's shader properties, eases the image's scale up with stick
 * deflection, and swaps its color while the stick is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerStickAnimator : MonoBehaviour
{
    [Header("Rotation Settings")]
    [Range(-30f, 30f)]
    public float maxRotation = 30f;
    public float sensitivity = 30f;
    public float offsetFactor = 0.03f;

    [Header("Field of View")]
    [Range(1, 179)]
    public float fov = 110;

    [Header("Material Setup")]
    public Material originalMaterial;
    public RawImage rend;

    [Header("Scaling")]
    [Tooltip("Max scale increase factor (e.g. 0.1 = 10%)")]
    public float maxScaleIncrease = 0.1f;
    public float scaleSmoothTime = 0.1f;

    [Header("Pressed colors")]
    public Color NonPressedColor;
    public Color PressedColor;

    private Material materialInstance;
    private RectTransform rectTransform;
    private Vector3 currentScaleVelocity;

    void Awake()
    {
        if (originalMaterial != null && rend != null)
        {
            // A private copy, so values set each frame affect only this image and not others
            // sharing the material. If either reference is missing, UpdateStick does nothing.
            materialInstance = Instantiate(originalMaterial);
            rend.material = materialInstance;
            rectTransform = rend.rectTransform;
        }
    }

    public void UpdateStick(Vector2 stickValue, bool stickPressed)
    {
        if (materialInstance == null || rectTransform == null)
        {
            return;
        }

        // inputs from stick
        float inputX = MathExtensions.ClampPlusMinusOne(stickValue.x);
        float inputY = MathExtensions.ClampPlusMinusOne(stickValue.y);

        // rotation
        float yRot = -Mathf.Clamp(inputX * sensitivity, -maxRotation, maxRotation);
        float xRot = Mathf.Clamp(inputY * sensitivity, -maxRotation, maxRotation);

        // Example: x = 0.5 gives an offset of 0.5 × 0.03 = 0.015.
        float offsetX = inputX * offsetFactor;
        float offsetY = inputY * offsetFactor;

        materialInstance.SetFloat("_YRot", yRot);
        materialInstance.SetFloat("_XRot", xRot);
        materialInstance.SetFloat("_OffsetX", offsetX);
        materialInstance.SetFloat("_OffsetY", offsetY);
        materialInstance.SetFloat("_FOV", fov);

        // scaling of the actual UI stick texture
        float magnitude = stickValue.magnitude;
        float targetScale = 1f + (maxScaleIncrease * magnitude);

        // Each call moves one smoothing step toward the target, with currentScaleVelocity carried
        // between calls, so the scale settles only if this is called every frame.
        rectTransform.localScale = Vector3.SmoothDamp(
            rectTransform.localScale, Vector3.one * targetScale, ref currentScaleVelocity, scaleSmoothTime
        );

        // pressed color
        rend.color = stickPressed ? PressedColor : NonPressedColor;
    }

    /// <summary>
    /// Drives the stick to rest and unpressed. Because of SmoothDamp, one call moves the scale only
    /// part of the way back to 1.
    /// </summary>
    public void Reset()
    {
        UpdateStick(Vector2.zero, false);
    }
}
