/*
 * Applies a chromatic aberration image effect whose material values are set by SetParams and an
 * optional spectral lookup texture, and blits every frame while enabled.
 */
using UnityEngine;

public class ChromaticAberrationEffect : MonoBehaviour
{
    public Material EffectMaterial;
    private bool initialized;

    public void SetParams(float intensity, float blurred, Color tintColor)
    {
        // The first call swaps the assigned material for a private copy, so later property changes
        // stay on this instance.
        if (!initialized)
        {
            EffectMaterial = new Material(EffectMaterial);
            initialized = true;
        }
        
        bool on = intensity > 0;
        EffectMaterial.SetColor("_ChromaticAberration_Color", tintColor);
        // The intensity is scaled down, so 1 becomes an amount of 0.038.
        EffectMaterial.SetFloat("_ChromaticAberration_Amount", intensity * 0.038f);
        EffectMaterial.SetFloat("_ChromaticAberration_Blurred", blurred);
        // Any intensity of 0 or below disables the component, which stops OnRenderImage.
        enabled = on;
    }

    public void SetChromaticTexture(Texture2D chromaticTexture)
    {
        EffectMaterial?.SetTexture("_ChromaticAberration_SpectralLut", chromaticTexture);
    }
    
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, EffectMaterial);
    }
}
