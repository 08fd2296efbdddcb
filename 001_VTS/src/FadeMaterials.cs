using System.Collections;
using UnityEngine;

/// <summary>
/// Controls fading in and out for materials with a "_Fade" shader.
/// </summary>
public class FadeMaterials : MonoBehaviour
{
    /// <summary>
    /// List of materials to control
    /// </summary>
    public Material[] _materials;

    /// <summary>
    /// How much per second to change
    /// </summary>
    public float _fadeAmountPerSecond;

    /// <summary>
    /// Fade all materials from 0 to 1
    /// </summary>
    public IEnumerator FadeIn()
    {
        bool complete = false;
        while (!complete)
        {
            complete = true;
            for (int i = 0; i < _materials.Length; i++)
            {
                float fade = _materials[i].GetFloat("_Fade");
                // The step scales with frame time. At 0.5 per second and 60 fps each frame adds
                // about 0.0083, so a full fade takes 2 seconds. Min stops it at 1.
                fade = Mathf.Min(1f, fade + _fadeAmountPerSecond * Time.deltaTime);

                if (fade < 1f)
                {
                    // The loop ends only once every material reaches 1. With an empty array it
                    // ends after one frame; with a rate of 0 it never ends.
                    complete = false;
                }
                _materials[i].SetFloat("_Fade", fade);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fade all materials from 1 to 0
    /// </summary>
    public IEnumerator FadeOut()
    {
        bool complete = false;
        while (!complete)
        {
            complete = true;
            for (int i = 0; i < _materials.Length; i++)
            {
                float fade = _materials[i].GetFloat("_Fade");
                fade = Mathf.Max(0f, fade - _fadeAmountPerSecond * Time.deltaTime);

                if (fade > 0f)
                {
                    complete = false;
                }
                _materials[i].SetFloat("_Fade", fade);
            }
            yield return null;
        }
    }
}
