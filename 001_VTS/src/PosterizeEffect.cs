/*
 * Posterizes the camera image by blitting through a copied material with the strength set as
 * "_steps". SetOn sets both the flag and the component's enabled state, so when it is off,
 * OnRenderImage is skipped.
 */
using UnityEngine;

public class PosterizeEffect : MonoBehaviour
{
    public Material PosterizeMaterial;
    private bool on;
    private float strength;

    void Awake()
    {
        PosterizeMaterial = new Material(PosterizeMaterial);   
    }

    public void SetOn(bool newOn)
    {
        on = newOn;
        enabled = newOn;
    }

    public void SetStrength(float newStrength)
    {
        strength = newStrength;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (on)
        {
            PosterizeMaterial.SetFloat("_steps", strength);
            Graphics.Blit(source, destination, PosterizeMaterial);
        }
    }
}
