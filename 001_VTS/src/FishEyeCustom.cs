/*
 * Applies a fish-eye distortion image effect. SetParams turns the caller's intensity, zoom and X/Y
 * values into shader values scaled by a global strength, and OnRenderImage pushes them each frame
 * before blitting.
 */
using System;
using UnityEngine;

public class FishEyeCustom : MonoBehaviour
{
    public Material FishEyeEffect;
    [SerializeField]
    [Range(-24.154f, 24.154f)]
    private float strength;
    [SerializeField]
    [Range(-0.1f, 9f)]
    private float X;
    private float Y = 1;
    [SerializeField]
    [Range(-2f, 2f)]
    private float zoom;


    void Awake()
    {
        FishEyeEffect = new Material(FishEyeEffect);
    }

    public void SetParams(float effectStrengthGlobal, float newIntensity, float newZoom, float newX, float newY)
    {
        // Global strengths of 0.006 or less zero the product, so the bend falls to 0 and is then
        // snapped to 1 below.
        strength = MathExtensions.MapAndClamp(newIntensity * MathExtensions.Clamp01(effectStrengthGlobal - 0.006f),-1, 1, -24.1f, 24.1f);
        
        // Bends between -0.9 and 0.9 are pushed to ±1, so a computed 0.5 becomes 1, 0 becomes 1
        // and -0.4 becomes -1.
        if (strength <= 0.9 && strength >= 0)
        {
            strength = 1;
        }
        else if (strength >= -0.9 && strength <= 0)
        {
            strength = -1;
        }
        
        // At a global strength of 0.01 or less, zoom and X stay at 1; they reach the requested
        // values once the global reaches 1.01.
        zoom = Mathf.Lerp(1, newZoom, MathExtensions.Clamp01(effectStrengthGlobal - 0.01f));
        X = Mathf.Lerp(1, newX, MathExtensions.Clamp01(effectStrengthGlobal - 0.01f));
        Y = newY;
        enabled = effectStrengthGlobal > 0;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        FishEyeEffect.SetFloat("_Bend", strength);
        FishEyeEffect.SetFloat("_Zoom", zoom);
        FishEyeEffect.SetFloat("_X", X);
        FishEyeEffect.SetFloat("_Y", Y);
        Graphics.Blit(source, destination, FishEyeEffect);
    }

}
