/*
 * A full-screen rain-on-glass post effect that blits the camera image through a per-instance copy
 * of a material. SetParams maps 0–1 inputs to shader ranges and passes wipe lifetime and brush
 * size on to WindowWiperPost. A strength above zero enables this component and the wiper. While
 * enabled, Update pushes all values to the material each frame and advances a speed-scaled clock.
 * The wiper supplies its mask texture through SetWipeTexture. Both static flags are shared by
 * every instance.
 */
using UnityEngine;


public class RainyWindowEffect : MonoBehaviour
{
    private static bool on = false;
    private static bool firstParamsSet = false;

    public Camera mainCamera;
    
    public RenderTexture windowWipeState;

    public Material windowMaterial;

    public WindowWiperPost wiperPost;
    
    [Range(0f, 1f)]
    public float strength;

    [Range(0f, 1f)]
    public float fogStrength;

    [Range(-10f, 10f)]
    public float speed;

    [Range(0f, 1f)]
    public float visibilityRaindrop;

    [Range(1, 25)]
    public float size;

    public Color tint;

    [Range(-1f, 1f)]
    public float boost;

    private float currentTime;

    void Awake()
    {
        // Copying the assigned material means the per-frame SetFloat calls change only this copy,
        // not the shared asset.
        windowMaterial = new Material(windowMaterial);
    }

    public void SetParams(float newStrength, float newStrengthFog, float newSpeed, float newVisibility, float newRaindropSize, Color newRaindropColor, float newBrightnessBoost, float newWipeSize, float newWipeLifetime, bool newWipeLifetimeInfinite)
    {
        strength = newStrength;
        // Fog, distortion and tint alpha are all scaled by strength so they fade out together.
        // Example: strength 0.5 and fog 0.8 give fogStrength 0.4.
        fogStrength = newStrengthFog * newStrength;
        speed = newSpeed * 5.4f;
        visibilityRaindrop = newVisibility * newStrength;
        // The target range runs from 13 down to 0.7, so it is reversed relative to the 0–1 input.
        size = MathExtensions.MapAndClamp(newRaindropSize, 0f, 1f, 13f, 0.7f);
        tint = ColorHelper.MultiplyAlpha(newRaindropColor, newStrength);
        boost = MathExtensions.MapAndClamp(newBrightnessBoost, 0f, 1f, -1.9f, 1.9f);

        wiperPost.SetLifetime(newWipeLifetime, newWipeLifetimeInfinite);
        wiperPost.SetBrushSize(MathExtensions.MapAndClamp(newWipeSize, 0f, 1f, 0.018f, 0.167f));

        // turn on or off
        on = strength > 0;

        // Parameters are pushed and the wiper toggled only when the on state changes. While the
        // effect stays enabled, Update picks up new values on the next frame.
        if (enabled != on)
        {
            setShaderParams();
            enabled = on;
            wiperPost.SetOn(on);
        }
    }


    private void Update()
    {
        if (on)
        {
            setShaderParams();
        }

    }

    private void setShaderParams()
    {
        currentTime += Time.deltaTime * speed;

        // The accumulated time wraps to zero beyond ±50,400 (840 × 60) in either direction, which
        // keeps the float small. A negative speed drives the clock downward.
        if (currentTime > 840f * 60f || currentTime < -840f * 60f)
        {
            currentTime = 0;
        }

        windowMaterial.SetFloat("_TimeScaled", currentTime);
        windowMaterial.SetFloat("_Distortion", visibilityRaindrop*2);
        windowMaterial.SetColor("_TintColor", tint);
        windowMaterial.SetFloat("_Boost", boost * 2);
        windowMaterial.SetFloat("_Strength", strength);
        windowMaterial.SetFloat("_StrengthFog", fogStrength);
        windowMaterial.SetFloat("_Aspect", mainCamera.aspect);
        windowMaterial.SetFloat("_Size", size);
        // Because this flag is static, once any instance has pushed parameters, every instance
        // renders through its material.
        firstParamsSet = true;
    }


   public void SetWipeTexture(RenderTexture newWipeTexture)
    {
        windowWipeState = newWipeTexture;

        windowMaterial.SetTexture("_Wipe", newWipeTexture);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Before the first push the material holds no parameters, so the frame is copied
        // unchanged.
        if (firstParamsSet)
        {
            Graphics.Blit(source, destination, windowMaterial);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
