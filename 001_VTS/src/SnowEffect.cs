/*
 * Drives three snow particle systems from one strength. A strength of 0.0001 or more activates the
 * parent and scales the emission rates. A lower strength schedules disableParticles after fifteen
 * seconds, which stops the systems and hides the parent. A new nonzero strength before that point
 * cancels the pending disable.
 */
using UnityEngine;

public class SnowEffect : PostEffectOverlay
{
	public const float DISABLE_DELAY_SECONDS = 15f;

	public GameObject ParentObject;

	public ParticleSystem EffectParticles1;

	public ParticleSystem EffectParticles2;

	public ParticleSystem EffectParticles3;

	private ParticleSystemRenderer EffectParticles1_Renderer;

	private ParticleSystemRenderer EffectParticles2_Renderer;

	private ParticleSystemRenderer EffectParticles3_Renderer;

	private void Awake()
	{
		EffectParticles1_Renderer = ((EffectParticles1 == null) ? null : EffectParticles1.GetComponent<ParticleSystemRenderer>());
		EffectParticles2_Renderer = ((EffectParticles2 == null) ? null : EffectParticles2.GetComponent<ParticleSystemRenderer>());
		EffectParticles3_Renderer = ((EffectParticles3 == null) ? null : EffectParticles3.GetComponent<ParticleSystemRenderer>());
		// The snow begins stopped, with its parent inactive and the strength at zero.
		disableParticles();
	}

	public override void UpdateFrontBack(bool inFront)
	{
		int sortingLayerID = (inFront ? EffectControllerMonoBehaviour.LAYER_FRONT_ID : EffectControllerMonoBehaviour.LAYER_BACK_ID);
		// Null renderers are skipped, and the layer is written only when it changes.
		if (EffectParticles1_Renderer != null && EffectParticles1_Renderer.sortingLayerID != sortingLayerID)
		{
			EffectParticles1_Renderer.sortingLayerID = sortingLayerID;
		}
		if (EffectParticles2_Renderer != null && EffectParticles2_Renderer.sortingLayerID != sortingLayerID)
		{
			EffectParticles2_Renderer.sortingLayerID = sortingLayerID;
		}
		if (EffectParticles3_Renderer != null && EffectParticles3_Renderer.sortingLayerID != sortingLayerID)
		{
			EffectParticles3_Renderer.sortingLayerID = sortingLayerID;
		}
	}

	public override void UpdateStrength(float newStrength)
	{
		Strength = newStrength;
		// Anything under 0.0001 is treated as off.
		bool strengthOn = Strength >= 0.0001f;
		bool disablePending = IsInvoking("disableParticles");
		if (strengthOn)
		{
			if (disablePending)
			{
				CancelInvoke("disableParticles");
			}
			ParentObject.SetActive(value: true);
			OverlayActive = true;
		}
		else if (!disablePending)
		{
			// Not rescheduled while one is pending, so the fifteen seconds count from the first
			// zero strength.
			Invoke("disableParticles", DISABLE_DELAY_SECONDS);
		}
		ParticleSystem.EmissionModule emission = EffectParticles1.emission;
		// Worked example: strength 0.5 gives rates of 8.5, 8.5 and 550; the third system carries
		// most of the particles.
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(17f * Strength);
		ParticleSystem.EmissionModule emission2 = EffectParticles2.emission;
		emission2.rateOverTime = new ParticleSystem.MinMaxCurve(17f * Strength);
		ParticleSystem.EmissionModule emission3 = EffectParticles3.emission;
		emission3.rateOverTime = new ParticleSystem.MinMaxCurve(1100f * Strength);
		// The first system's playing state decides whether all three are started.
		if (!EffectParticles1.isPlaying)
		{
			EffectParticles1.Play();
			EffectParticles2.Play();
			EffectParticles3.Play();
		}
	}

	private void disableParticles()
	{
		EffectParticles1.Stop();
		EffectParticles2.Stop();
		EffectParticles3.Stop();
		ParentObject.SetActive(value: false);
		OverlayActive = false;
		Strength = 0f;
	}
}
