/*
 * Moves, turns, scales, shows and hides a cat face image in the calibration preview so it follows
 * the tracked head, and drives the cat's eye animation. UpdateFaceTrackingData is the entry point.
 * It reads head position, depth, roll and both eye X values from the face parameters and smooths
 * each one against the value kept from the last frame with a face. It then hands the results to
 * setState, which clamps them, writes them to the RectTransform and enables or disables the
 * object. The serialized fields mirror the last applied state so it can be watched in the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>Animates the cat eyes in the calibration preview based on mocap4face face tracking data.</summary>
public class CatFacePreviewAnimator : MonoBehaviour
{
    #region Member

    public TextMeshProUGUI CalibratingText;
    public Image CalibrationImage;

    public Animator CatFaceAnimator;

    #endregion

    #region Debugging

    [SerializeField]
    private bool visible;

    [Range(0, 1)]
    [SerializeField]
    private float x;
    /// <summary>
    /// The prev fields hold the smoothed values from the last frame with a face. They are both the
    /// smoothing memory and what a frame without a face sends again.
    /// </summary>
    private float prevX;

    [Range(0, 1)]
    [SerializeField]
    private float y;
    private float prevY;

    [Range(0, 360)]
    [SerializeField]
    private float rotation;
    private float prevRotation;

    [Range(0.7f, 1.3f)]
    [SerializeField]
    private float size;
    private float prevSize;
    
    [Range(0, 1)]
    [SerializeField]
    private float eyeX = 0.5f;
    private float prevEyeX = 0.5f;

    #endregion

    #region Scene objects

    public RectTransform catTransform;

    #endregion

    int randomCounter = 0;

    // Use this for initialization
    void Start()
    {
        // Starts hidden with neutral values. An x and y of 0 map to a centred anchor of 0.5.
        setState(false, 0, 0, 0, 1, 0.5f);

        // On Android, both the text and the image are turned black while their alpha is kept.
        if (PlatformHelper.IsAndroid)
        {
            Color textColor = CalibratingText.color;
            textColor.r = 0f;
            textColor.g = 0f;
            textColor.b = 0f;
            CalibratingText.color = textColor;

            Color imageColor = CalibrationImage.color;
            imageColor.r = 0f;
            imageColor.g = 0f;
            imageColor.b = 0f;
            CalibrationImage.color = imageColor;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void setState(bool faceFound, float newX, float newY, float newRotation, float newSize, float newEyeX)
    {
        visible = faceFound;
        // Inputs in -1..1 become anchor fractions: -1 gives 0, 0 gives 0.5 and 1 gives 1, and
        // anything outside is clamped.
        x = MathExtensions.ClampBetween((newX + 1f) / 2f, 0f, 1f);
        y = MathExtensions.ClampBetween((newY + 1f) / 2f, 0f, 1f);
        rotation = MathExtensions.ClampBetween(newRotation, -89.5f, 89.5f);
        size = MathExtensions.ClampBetween(newSize, 0.5f, 2.5f);
        eyeX = newEyeX;

        // Setting min and max to the same point pins the cat to one spot of its parent without
        // stretching it.
        catTransform.anchorMax = new Vector2(x, y);
        catTransform.anchorMin = new Vector2(x, y);
        catTransform.rotation = Quaternion.Euler(0, 0, rotation);
        catTransform.localScale = new Vector3(size, size, 1);


        catTransform.gameObject.SetActive(visible);

        if (visible)
        {
            CatFaceAnimator.SetFloat("EyeX", eyeX);
            CatFaceAnimator.SetFloat("EyeY", eyeX);
        }
    }

    public void UpdateFaceTrackingData(bool faceFoundInThisFrame, FaceTrackingData face, FaceParameters newFaceParameters)
    {
        if (faceFoundInThisFrame) // don't set face transform if no face was found or if it wasn't found consecutively for several frames
        {
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, out float newX);
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, out float newY);
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, out float newZ);
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out float newRot);
            
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, out float newEyeL);
            newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, out float newEyeR);
            float newEyeX = ((1.132f * (newEyeL - newEyeR) / 2f)).MapAndClamp(-1f, 1f, 0f, 1f);

            newZ = newZ.Map(10, -2, .7f, 1.8f);
            // Roll is flipped and amplified, so 10 degrees becomes -12 before smoothing.
            newRot *= -1.2f;

            // Each value is 60% new and 40% the last smoothed value; a jump from 0 to 1 reads 0.6,
            // then 0.84, then 0.936.
            newX = (0.6f * newX) + (0.4f * prevX);
            newY = (0.6f * newY) + (0.4f * prevY);
            newZ = (0.6f * newZ) + (0.4f * prevSize);
            newRot = (0.6f * newRot) + (0.4f * prevRotation);
            newEyeX = (0.6f * newEyeX) + (0.4f * prevEyeX);
            prevX = newX;
            prevY = newY;
            prevSize = newZ;
            prevRotation = newRot;
            prevEyeX = newEyeX;

            // Position is divided by 15 before setState maps it, so a smoothed X of 3 becomes 0.2
            // and then an anchor of 0.6.
            setState(true, newX / 15f, newY / 15f, newRot, newZ, newEyeX);
        }
        else
        {
            // With no face, the last smoothed values are sent with visible false, which hides the
            // cat.
            setState(false, prevX, prevY, prevRotation, prevSize, prevEyeX);
        }
    }
}
