/*
 * Draws letterbox bars with a color, blur and zoom as an image effect. SetOn gates rendering and
 * SetStrengthAndColor stores clamped parameters that are sent to the material on each frame.
 */
using UnityEngine;

public class LetterboxEffect : MonoBehaviour
{
    public Material LetterboxMaterial;
    private bool on = false;
    private float strength = 0;
    
    private Color currentColor;
    private float currentBlur = 0;
    private float xLetterbox = 0;
    private float yLetterbox = 0;
    private float currentZoom = 0;

    private void Awake()
    {
        // A private material copy keeps per-frame SetFloat calls off the shared asset.
        LetterboxMaterial = new Material(LetterboxMaterial);
    }

    /// <summary>
    /// Keeps the on flag and enabled in step, so switching off also stops OnRenderImage from being
    /// called.
    /// </summary>
    public void SetOn(bool newOn)
    {
        on = newOn;
        enabled = newOn;
    }

    public void SetStrengthAndColor(float newStrength, float xV, float yV, float blurVal, float zoom, Color newColor)
    {
        // Every numeric input is clamped to 0 to 1, for example an x of 1.4 is stored as 1 and a
        // blur of -0.2 as 0.
        xLetterbox = MathExtensions.Clamp01(xV);
        yLetterbox = MathExtensions.Clamp01(yV);
        currentBlur = MathExtensions.Clamp01(blurVal);
        currentZoom = MathExtensions.Clamp01(zoom);
        strength = MathExtensions.Clamp01(newStrength);
        currentColor = newColor;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Nothing is blitted while on is false.
        if (on)
        {
            LetterboxMaterial.SetFloat("_Strength", strength);
            LetterboxMaterial.SetFloat("_X", xLetterbox);
            LetterboxMaterial.SetFloat("_Y", yLetterbox);
            LetterboxMaterial.SetColor("_Color", currentColor);
            LetterboxMaterial.SetFloat("_Zoom", currentZoom);
            LetterboxMaterial.SetFloat("_Blur", currentBlur);
            Graphics.Blit(source, destination, LetterboxMaterial);
        }
    }
}
