/*
 * Flashes a Live2D art mesh between white and a red tint by writing its CubismRenderer color.
 * PlayAnimation starts a pulsing blink, and SetTintTime sets a tint that fades back to white. Both
 * effects write the same color each frame, with the tint written second so it wins. OnDestroy puts
 * the color back to white.
 */
using Live2D.Cubism.Rendering;
using UnityEngine;

public class ArtMeshIdentification : MonoBehaviour
{

	Color baseColor = new Color(1f, 0.34f, 0.34f, 1f);
	Color defaultColor = Color.white;


	float blend = 0;

	float tintTime = 0;
	float animationProgress = 0;
	CubismRenderer cubismRenderer;
	bool active = false;


	void Start()
	{
		cubismRenderer = GetComponent<CubismRenderer>();
	}
	void Update()
	{

		if (active)
		{
			// Sin squared goes 0→1→0 every π; at 13 rad/s the 6π limit gives three pulses in about
			// 1.45 s.
			blend = Mathf.Clamp01(Mathf.Pow(Mathf.Sin(animationProgress), 2) + 0.01f);

			Color newColor = Color.Lerp(defaultColor, baseColor, blend);
			cubismRenderer.Color = newColor;

			animationProgress += Time.deltaTime * 13;

			if (animationProgress > Mathf.PI * 6)
			{
				active = false;
				cubismRenderer.Color = defaultColor;
			}
		}

		if (tintTime > 0)
		{
			// A tint of 1 fades out in about 1/6 s; larger values stay fully tinted until they
			// drop below 1, because of the Clamp01 below.
			tintTime -= Time.deltaTime * 6.0f;
			tintTime = tintTime.ClampBetween(0f, 100f);
			Color newColor = Color.Lerp(defaultColor, baseColor, Mathf.Clamp01(tintTime));
			cubismRenderer.Color = newColor;
		}
	}
	public void PlayAnimation()
	{
		animationProgress = 0;
		active = true;
	}
	public void SetTintTime(float newTintTime)
	{
		tintTime = newTintTime;
	}

	void OnDestroy()
	{
		if (cubismRenderer != null)
		{
			tintTime = 0;
			active = false;
			cubismRenderer.Color = defaultColor;
		}
	}
}
