/*
 * Fades a Live2D art mesh's renderer color to a requested color, and drives "_Stripes" and
 * "_AlphaMultiplier" on its material. SetColor takes the current color and multiplier as start
 * values and restarts a fade lasting fadeDuration seconds. Update interpolates each frame while
 * keeping the renderer's existing alpha. With flashing on, Update keeps running after the fade
 * ends and pulses toward white. ResetColorToDefault fades back to white with the effects off,
 * while OnDestroy restores everything at once.
 */
using Live2D.Cubism.Rendering;
using UnityEngine;

public class ArtMeshIdentification_SingleColor : MonoBehaviour
{
	private const string LOG_TAG = "[ArtMeshIdentification SC]";

	private Color defaultColor = Color.white;
	private Color targetColor = Color.white;


	private Color startColor = Color.white;
	private float fadeDuration = 0.08f;
	private float fadeElapsedTime = 0f;

	private float currentAlphaMultiplier = 1f;
	private float startAlphaMultiplier = 1f;
	private float targetAlphaMultiplier = 1f;

	private Live2D.Cubism.Core.CubismDrawable drawable;
	private CubismRenderer cubismRenderer;
	private MeshRenderer meshRenderer;

	private bool isFading = false;
	private bool showingStripes = false;
	private bool flashingColor = false;

	void Start()
	{
		cubismRenderer = GetComponent<CubismRenderer>();
		meshRenderer = GetComponent<MeshRenderer>();
		drawable = GetComponent<Live2D.Cubism.Core.CubismDrawable>();
		if (cubismRenderer == null)
		{
			Debug.LogError($"{LOG_TAG} CubismRenderer component not found.");
		}
		// Keeps the divisor used for the fade progress above zero.
		if(fadeDuration <= 0.0001f)
		{
			fadeDuration = 0.0001f;
		}
	}

	void Update()
	{
		// Flashing keeps this running after the fade has reached t = 1 and stopped.
		if (isFading || flashingColor)
		{
			if (cubismRenderer != null)
			{
				if(isFading)
				{
					fadeElapsedTime += Time.deltaTime;
				}
				float t = Mathf.Clamp01(fadeElapsedTime / fadeDuration);
				if (t >= 1f)
				{
					t = 1f;
					isFading = false;
				}
				var oldAlpha = cubismRenderer.Color.a;
				Color newColor = Color.Lerp(startColor, targetColor, t).WithAlpha(oldAlpha);
				float sm = 1f;
				if (flashingColor)
				{
					// f swings between 0 and 1 at 16.7 rad/s, about 2.7 Hz. At f = 1 the color is
					// fully white and the stripes are at 0.12; at f = 0 the color is the target
					// and there are no stripes.
					var f = (Mathf.Sin(Time.time * 16.7f) + 1f) / 2f;
					sm *= f;
					newColor = Color.Lerp(newColor, defaultColor, f).WithAlpha(oldAlpha);
				}
				cubismRenderer.Color = newColor;
				meshRenderer?.material.SetFloat("_Stripes", showingStripes ? 0.12f * sm : 0);

				currentAlphaMultiplier = Mathf.Lerp(startAlphaMultiplier, targetAlphaMultiplier, t);
				meshRenderer?.material.SetFloat("_AlphaMultiplier", currentAlphaMultiplier);
			}
		}
	}

	public void SetColor(Color newColor, bool stripesOn, bool flashColor, float alphaMultiplier)
	{
		if(cubismRenderer == null)
		{
			cubismRenderer = GetComponent<CubismRenderer>();
			if (cubismRenderer == null)
			{
				return;
			}
		}
		
		// Starting from the multiplier currently shown lets a call made mid-fade continue smoothly
		// from where it is.
		startAlphaMultiplier = currentAlphaMultiplier;
		targetAlphaMultiplier = alphaMultiplier;

		startColor = cubismRenderer.Color;
		targetColor = newColor;

		fadeElapsedTime = 0f;
		isFading = true;

		// Without a MeshRenderer the color fade still starts, but the stripe and flash flags keep
		// their previous values.
		if (meshRenderer == null)
		{
			meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer == null)
			{
				return;
			}
		}
		showingStripes = stripesOn;
		flashingColor = flashColor;
	}

	public void ResetColorToDefault()
	{
		if (cubismRenderer != null)
		{
			SetColor(defaultColor, false, false, 1f);
		}
	}

	void OnDestroy()
	{
		if (cubismRenderer != null)
		{
			isFading = false;
			cubismRenderer.Color = defaultColor;
		}
		meshRenderer?.material.SetFloat("_Stripes", 0);
		meshRenderer?.material.SetFloat("_AlphaMultiplier", 1);
	}
}
