/*
 * Adds a vignette to the camera image: SetParams writes scaled settings into a private material
 * copy, and OnRenderImage blits each frame through it.
 */
using UnityEngine;

public class VignetteEffect : MonoBehaviour
{
    public Material VignetteMaterial;
    bool initialized = false;

    public void SetParams(float intensity, float smoothness, float roundness, float rounded, Vector2 center, Color vignetteColor)
    {
        if (!initialized)
        {
            // Copying on the first call keeps later property changes off the shared material
            // asset.
            VignetteMaterial = new Material(VignetteMaterial);
            initialized = true;
        }

        bool enabled = intensity > 0f;
        // Maps roundness 0..1 onto 6..1; for example, 0.5 gives 3.5.
        roundness = (1f - roundness) * 6f + roundness;
        Vector4 settings = new Vector4(intensity * 3f, smoothness * 5f, roundness, rounded);
        VignetteMaterial.SetFloat("_Vignette_Mode", 0f);

        VignetteMaterial.SetColor("_Vignette_Color", vignetteColor);
        VignetteMaterial.SetVector("_Vignette_Center", center);
        VignetteMaterial.SetVector("_Vignette_Settings", settings);
        // A zero or negative intensity disables the component, which skips the blit.
        this.enabled = enabled;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, VignetteMaterial);
    }
}
