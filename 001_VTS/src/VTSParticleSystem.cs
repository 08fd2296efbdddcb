/*
 * Wraps the ParticleSystem and renderer on the same object and exposes setters that write to
 * module handles cached in Initialize. Most setters do nothing until Initialize has found both
 * components. Changes to the material type, sorting layer or texture file are not applied at once:
 * they set fadeState to Out. Update then fades every material's alpha to zero over fadeSecs, swaps
 * the material, layer and texture at the invisible point, and fades back in. Setting a rate of
 * zero schedules the system to deactivate 21 seconds later.
 */
using System;
using System.IO;
using UnityEngine;

public class VTSParticleSystem : MonoBehaviour
{
	private const string LOG_TAG = "[VTSCustomVFXParticles]";

	private bool valid;
	private ParticleSystem system;
	/// <summary>
	/// These module structs are handles into the particle system, so writing to the cached copies
	/// changes the live system.
	/// </summary>
	private ParticleSystem.MainModule main;
	private ParticleSystem.EmissionModule emission;
	private ParticleSystem.ShapeModule shape;
	private ParticleSystem.SizeOverLifetimeModule sizeOverLifetime;
	private ParticleSystem.ForceOverLifetimeModule forceOverLifetime;
	private ParticleSystem.RotationOverLifetimeModule rotationOverLifetime;
	private ParticleSystem.NoiseModule noise;
	private ParticleSystemRenderer particleRenderer;
	/// <summary>
	/// Copy of the renderer's starting material, used for the Default type.
	/// </summary>
	private Material InitialMaterial;
	public Material CustomParticleMaterial1;
	public Material CustomParticleMaterial2;
	/// <summary>
	/// Released with RemoveReference each time a new texture is loaded.
	/// </summary>
	private TextureCacheEntry customParticleTexture;
	private Material currentCustomParticleMaterial;
	private string customParticleTextureFileName;
	/// <summary>
	/// fadeVal runs from 0, invisible, to 1, full alpha. It changes by deltaTime/fadeSecs per
	/// frame, so a full fade takes 0.6 seconds.
	/// </summary>
	private float fadeSecs = 0.6f;
	private float fadeVal = 1f;
	private PMaterialType currentMaterialID;
	/// <summary>
	/// Holds a requested layer until the fade-out finishes, when Update applies it.
	/// </summary>
	private int targetSortingLayer;
	public GenericFadeState fadeState;

	public enum PMaterialType
	{
		Default = 0,
		Custom1 = 1,
		Custom2 = 2,
		/// <summary>
		/// These aliases share values with Custom1 and Custom2, so the Custom cases in
		/// SetMaterialType handle them too.
		/// </summary>
		ADDITIVE = Custom1,
		TRANSPARENT = Custom2
	}

	void Awake()
	{
		Initialize();
	}

	public void Initialize()
	{
		// Returning early on repeat calls stops the materials from being cloned again.
		if (valid)
		{
			return;
		}

		if (CustomParticleMaterial1 != null) CustomParticleMaterial1 = new Material(CustomParticleMaterial1);
		if (CustomParticleMaterial2 != null) CustomParticleMaterial2 = new Material(CustomParticleMaterial2);

		system = GetComponent<ParticleSystem>();
		particleRenderer = GetComponent<ParticleSystemRenderer>();
		if ((system != null) && (particleRenderer != null))
		{
			main = system.main;
			noise = system.noise;
			emission = system.emission;
			shape = system.shape;
			sizeOverLifetime = system.sizeOverLifetime;
			forceOverLifetime = system.forceOverLifetime;
			rotationOverLifetime = system.rotationOverLifetime;
			// The copy is assigned back, so the renderer and InitialMaterial refer to the same
			// object.
			InitialMaterial = particleRenderer.material;
			if (InitialMaterial != null) InitialMaterial = new Material(InitialMaterial);
			particleRenderer.material = InitialMaterial;
			currentCustomParticleMaterial = InitialMaterial;
			targetSortingLayer = particleRenderer.sortingLayerID;

			// Each instance gets its own x and y force multipliers from RandomHelper, with bounds
			// 0.5 and 1.5, which makes separate systems drift differently.
			forceOverLifetime.xMultiplier = (RandomHelper.RandomFloatInclusive(0.5f, 1.5f));
			forceOverLifetime.yMultiplier = (RandomHelper.RandomFloatInclusive(0.5f, 1.5f));
			forceOverLifetime.zMultiplier = 1f;

			// AlwaysSimulate keeps particles moving even while the system is offscreen.
			main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
		}
		valid = (system != null) && (particleRenderer != null);
	}

	/// <summary>
	/// This has no valid check and tints whichever material the renderer holds at the moment.
	/// </summary>
	public void SetInitialMaterialAlphaMultiplier(float newAlphaMultiplier)
	{
		Color col = Color.white;
		col.a = newAlphaMultiplier.Clamp01();
		particleRenderer.material.SetColor("_TintColor", col);
	}

	public void SetRateOverTime(float rate)
	{
		if (!valid) { return; }

		bool isPlaying_DelayedDeactivate = IsInvoking("deactivateDelayed");
		// A positive rate cancels any pending deactivation and reactivates the object before
		// playing.
		if (rate > 0)
		{
			if (isPlaying_DelayedDeactivate)
			{
				CancelInvoke("deactivateDelayed");
			}
			if (!system.isPlaying)
			{
				system.gameObject.SetActive(true);
				system.Play();
			}
		}
		if (((rate <= 0)) && (system.isPlaying))
		{
			// The IsInvoking check stops repeated zero-rate calls from queuing more than one
			// deactivation.
			if (!isPlaying_DelayedDeactivate)
			{
				Invoke("deactivateDelayed", 21f);
			}
		}
		// Negative rates are stored as 0.
		emission.rateOverTime = MathExtensions.ClampBetween(rate, 0f, float.MaxValue);
	}

	/// <summary>
	/// This deactivates only if no particles remain when it fires; otherwise the system keeps
	/// playing and nothing is rescheduled.
	/// </summary>
	private void deactivateDelayed()
	{
		if ((system.isPlaying) && (system.particleCount == 0))
		{
			system.Clear();
			system.Stop();
			system.gameObject.SetActive(false);
		}
	}

	public void SetForceVector(Vector2 forceToApply)
	{
		if (!valid) { return; }

		// Components below 0.0001 in size count as zero, so a near-zero vector turns the force
		// module off.
		bool forceOn = Mathf.Abs(forceToApply.x) >= 0.0001f || Mathf.Abs(forceToApply.y) >= 0.0001f;
		if (forceOn != forceOverLifetime.enabled) forceOverLifetime.enabled = forceOn;
		forceOverLifetime.x = forceToApply.x;
		forceOverLifetime.y = forceToApply.y;
		forceOverLifetime.z = 0;
	}

	public void SetCircleFill(float circleFill, bool raw)
	{
		if (!valid) { return; }

		// Raw input is used directly after Clamp01. Otherwise MapAndClamp maps the 0-1 range onto
		// 0.33-1.
		shape.radiusThickness
			= raw ? circleFill.Clamp01() : circleFill.MapAndClamp(0f, 1f, 0.33f, 1f);
	}

	public void SetBoxFill_DoesNotReallyWork(float boxFill)
	{
		if (!valid) { return; }

		shape.boxThickness = new Vector3(boxFill.Clamp01(), 0.0f, 0.0f);
	}

	public void SetBaseRotationMinMax(float baseRotationMin, float baseRotationMax)
	{
		if (!valid) { return; }

		// Clamped to ±360 degrees and then converted to radians for the curve, so 180 becomes
		// about 3.1416.
		baseRotationMax = MathExtensions.ClampBetween(baseRotationMax, -360f, 360f) * Mathf.Deg2Rad;
		baseRotationMin = MathExtensions.ClampBetween(baseRotationMin, -360f, 360f) * Mathf.Deg2Rad;
		main.startRotation = new ParticleSystem.MinMaxCurve(baseRotationMin, baseRotationMax);
	}

	public void SetRotationSpeed(float rotationSpeedMin, float rotationSpeedMax)
	{
		if (!valid) { return; }

		// The input is scaled by 980, clamped to ±1080 degrees per second and converted to
		// radians. For example, 0.5 becomes 490 degrees, about 8.55 rad. Inputs above about 1.102
		// reach the cap.
		rotationSpeedMin = MathExtensions.ClampBetween(rotationSpeedMin * 980f, -1080f, 1080f) * Mathf.Deg2Rad;
		rotationSpeedMax = MathExtensions.ClampBetween(rotationSpeedMax * 980f, -1080f, 1080f) * Mathf.Deg2Rad;
		rotationOverLifetime.z = new ParticleSystem.MinMaxCurve(rotationSpeedMin, rotationSpeedMax);
	}

	public void SetSizeRange(float size1, float size2)
	{
		if (!valid) { return; }

		main.startSize = new ParticleSystem.MinMaxCurve(size1, size2);
	}

	public void SetColorRange(Color color1, Color color2)
	{
		if (!valid) { return; }

		main.startColor = new ParticleSystem.MinMaxGradient(color1, color2);
	}

	public void SetGravityMultiplier(float newGravityMin, float newGravityMax)
	{
		if (!valid) { return; }

		main.gravityModifier = new ParticleSystem.MinMaxCurve(newGravityMin, newGravityMax);
	}

	public void SetSortingLayer(int newSortingLayer)
	{
		if (!valid) { return; }

		// The target is stored even when it is unchanged, but a fade starts only if it differs
		// from the layer in use.
		targetSortingLayer = newSortingLayer;
		//don't do material strength fade-out if sorting layer is probably the same
		if (particleRenderer.sortingLayerID != targetSortingLayer)
		{
			fadeState = GenericFadeState.Out;
		}
	}

	/// <summary>
	/// This has no valid check. Amounts at or below 0.00001 turn noise off, and strength is the
	/// clamped amount times 48.5, so 0.2 gives 9.7.
	/// </summary>
	public void SetTurbulence(float turbulenceAmount)
	{
		bool noiseEnabled = turbulenceAmount > 0.00001f;
		noise.enabled = noiseEnabled;
		turbulenceAmount = turbulenceAmount.Clamp01();
		noise.strengthX = turbulenceAmount * 48.5f;
		noise.strengthY = turbulenceAmount * 48.5f;
		noise.strengthZ = 0f;
	}

	public void SetMaterialType(PMaterialType materialType)
	{
		// Selecting the current type again is ignored, so no fade starts.
		if (materialType == currentMaterialID)
		{
			return;
		}

		switch (materialType)
		{
			case PMaterialType.Default:
				{
					currentCustomParticleMaterial = InitialMaterial;
					break;
				}
			case PMaterialType.Custom1:
				{
					currentCustomParticleMaterial = CustomParticleMaterial1;
					break;
				}
			case PMaterialType.Custom2:
				{
					currentCustomParticleMaterial = CustomParticleMaterial2;
					break;
				}
			default:
				currentCustomParticleMaterial = InitialMaterial;
				break;
		}
		currentMaterialID = materialType;
		fadeState = GenericFadeState.Out;
	}

	public void SetCustomTextureFromFileInItemsFolderIfChanged(string newCustomParticleTextureFileName)
	{
		// While emission is at zero, the name is forced empty, so the next fade unloads the
		// texture.
		if (emission.rateOverTime.constant <= 0f)
		{
			newCustomParticleTextureFileName = String.Empty;
		}

		bool strNull1 = string.IsNullOrEmpty(customParticleTextureFileName);
		bool strNull2 = string.IsNullOrEmpty(newCustomParticleTextureFileName);
		bool strNull1Also2 = strNull1 && strNull2;
		// A fade starts when exactly one name is empty or both are non-empty and differ. Null and
		// empty count as equal, so switching between them starts no fade.
		if (((strNull1 && !strNull2)) || ((!strNull1 && strNull2)) || (!strNull1Also2 && (!customParticleTextureFileName.Equals(newCustomParticleTextureFileName))))
		{
			customParticleTextureFileName = newCustomParticleTextureFileName;
			fadeState = GenericFadeState.Out;
		}
	}

	void Update()
	{
		if (fadeState == GenericFadeState.Idle)
		{
			return;
		}

		if (fadeState == GenericFadeState.Out)
		{
			// If a fade-in is interrupted, the fade-out continues from the current fadeVal instead
			// of from 1.
			fadeVal = (fadeVal - (Time.deltaTime / fadeSecs)).Clamp01();

			// With no texture loaded, alpha stays at 0, so the particles remain invisible whatever
			// fadeVal is.
			float alphaMult = (customParticleTexture == null) ? 0f : fadeVal;

			Color colAlphaFade1 = new Color(1f, 1f, 1f, alphaMult);
			CustomParticleMaterial1.SetColor("_Color", colAlphaFade1);
			CustomParticleMaterial2.SetColor("_TintColor", colAlphaFade1);
			particleRenderer.material.SetColor("_Color", colAlphaFade1);
			particleRenderer.material.SetColor("_TintColor", colAlphaFade1);

			if (fadeVal <= 0f)
			{
				Debug.Log("[VTSCustomVFXParticles] Particles faded out. Making texture/material/layer switch now, then starting fade in.");
				fadeState = GenericFadeState.In;
				// The swap happens here, while alpha is zero, so the change cannot be seen.
				particleRenderer.material = currentCustomParticleMaterial;
				particleRenderer.sortingLayerID = targetSortingLayer;
				loadTextureForParticles(customParticleTextureFileName);
			}
		}
		else if (fadeState == GenericFadeState.In)
		{
			fadeVal = (fadeVal + (Time.deltaTime / fadeSecs)).Clamp01();
			if (fadeVal >= 1f)
			{
				fadeState = GenericFadeState.Idle;
			}

			float alphaMult = (customParticleTexture == null) ? 0f : fadeVal;

			Color colAlphaFade1 = new Color(1f, 1f, 1f, alphaMult);
			CustomParticleMaterial1.SetColor("_Color", colAlphaFade1);
			CustomParticleMaterial2.SetColor("_TintColor", colAlphaFade1);
			particleRenderer.material.SetColor("_Color", colAlphaFade1);
			particleRenderer.material.SetColor("_TintColor", colAlphaFade1);
		}
	}

	/// <summary>
	/// Releases the previous texture, then loads only names ending in .jpg or .png from the items
	/// folder. Any exception counts as a failure. An empty name skips loading without logging and
	/// clears both material textures.
	/// </summary>
	private void loadTextureForParticles(string textureFileNameToLoad)
	{
		if (customParticleTexture != null)
		{
			customParticleTexture.RemoveReference();
		}
		customParticleTexture = null;

		if ((textureFileNameToLoad != null) && (!StringHelper.IsNullOrEmptyOrWhitespace(textureFileNameToLoad)))
		{
			//only allow loading of image files with jpg/png extensions
			if ((StringHelper.TrimAndLower(textureFileNameToLoad).EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
				|| (StringHelper.TrimAndLower(textureFileNameToLoad).EndsWith(".png", StringComparison.OrdinalIgnoreCase)))
			{
				try
				{
					string textureFilePathToLoad = Path.Combine(IOHelper.GetItemFolderPath(), textureFileNameToLoad);
					customParticleTexture = IOHelper.ReadFromTextureCache(textureFilePathToLoad, false);
				}
				catch
				{
					customParticleTexture = null;
				}
			}

			// A cache entry that has no texture is released as well.
			if (customParticleTexture == null || customParticleTexture.CachedTexture == null)
			{
				if (customParticleTexture != null)
				{
					customParticleTexture.RemoveReference();
					customParticleTexture = null;
				}
				Debug.LogError("[VTSCustomVFXParticles] Failed to read image file for custom particles: \""
					+ textureFileNameToLoad + "\". Make sure the file exists and is a valid PNG or JPG image.");
			}
		}
		if (customParticleTexture == null || customParticleTexture.CachedTexture == null)
		{
			CustomParticleMaterial1.mainTexture = null;
			CustomParticleMaterial2.mainTexture = null;
		}
		else
		{
			Texture texToUse = customParticleTexture.CachedTexture;
			CustomParticleMaterial1.mainTexture = texToUse;
			CustomParticleMaterial2.mainTexture = texToUse;
			// Size multipliers follow the aspect ratio. A 200x100 image gives 2, so x is 2 and y
			// is 1. A 100x200 image gives 0.5, so x is 1 and y is 2. Failed loads leave the
			// previous multipliers unchanged.
			float sizeUnit = (float)texToUse.width / (float)texToUse.height;
			sizeOverLifetime.xMultiplier = sizeUnit > 1f ? sizeUnit : 1f; //width
			sizeOverLifetime.yMultiplier = sizeUnit < 1f ? 1f / sizeUnit : 1f; //height
		}
	}
}
