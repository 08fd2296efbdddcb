/*
 * Base class for overlays driven by a 0..1 strength and a front/back flag. The overrides shown
 * treat true as front.
 */
using UnityEngine;

public abstract class PostEffectOverlay : MonoBehaviour
{
	[SerializeField]
	protected bool OverlayActive;

	[SerializeField]
	[Range(0f, 1f)]
	protected float Strength;

	public abstract void UpdateStrength(float newStrength);

	public abstract void UpdateFrontBack(bool inBack);
}
