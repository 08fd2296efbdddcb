/*
 * Drives three rain particle systems from one strength value. Any strength of 0.0001 or more
 * activates the parent object at once and scales the emission rates. A lower strength schedules
 * disableParticles after a three-second delay, which stops the systems and deactivates the parent.
 * Raising the strength again before the delay ends cancels that pending call.
 */
using UnityEngine;

public class RainEffect : PostEffectOverlay
{
	public const float DISABLE_DELAY_SECONDS = 3f;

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
		// The rain starts stopped and its parent inactive until a strength is applied.
		disableParticles();
	}

	public override void UpdateFrontBack(bool inFront)
	{
		int sortingLayerID = (inFront ? EffectControllerMonoBehaviour.LAYER_FRONT_ID : EffectControllerMonoBehaviour.LAYER_BACK_ID);
		// The sorting layer is assigned only when it differs, and renderers missing in Awake are
		// skipped.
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
		// Strengths below 0.0001 count as off.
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
			// Scheduled only once: repeated zero strengths while a disable is pending leave the
			// original timer running.
			Invoke("disableParticles", DISABLE_DELAY_SECONDS);
		}
		ParticleSystem.EmissionModule emission = EffectParticles1.emission;
		// Worked example: strength 0.5 gives emission rates of 512, 128 and 128 across the three
		// systems.
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(1024f * Strength);
		ParticleSystem.EmissionModule emission2 = EffectParticles2.emission;
		emission2.rateOverTime = new ParticleSystem.MinMaxCurve(256f * Strength);
		ParticleSystem.EmissionModule emission3 = EffectParticles3.emission;
		emission3.rateOverTime = new ParticleSystem.MinMaxCurve(256f * Strength);
		// Only the first system's playing state is checked; all three are started together.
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
