/*
 * Each Live2D drawable gets one of these components, which on Awake records it in shared static
 * lists: a sequential number, a lowercased ID, and tags parsed from its user data. It also answers
 * name, tag and number matching queries. Every frame, Update mixes the scene lighting color, the
 * bloom darkening and an API-set tint into the renderer color, then puts back the model's own
 * alpha. After that it fades alpha and then the multiply and screen colors toward targets.
 * SetMultiplyOrScreen captures start values and targets for those fades, and
 * SetMultiplyAndScreenColors calls it for every drawable of a model. The static counters and lists
 * grow across all instances until Reset clears them.
 */
using UnityEngine;
using Live2D.Cubism.Framework.UserData;
using Live2D.Cubism.Rendering;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using System.Linq;
using System;

public class ArtMeshColorTint : MonoBehaviour
{
	/// <summary>
	/// UpdateIgnoreSceneLightingState looks for this text as a substring of the lowercased name and
	/// of each lowercase tag.
	/// </summary>
	private const string IGNORE_LIGHTING_TAG = "vts_ignore_scene_lighting";

	/// <summary>
	/// ArtMeshNumber is read from this before the increment, so numbers start at 0 after Reset and
	/// follow Awake order.
	/// </summary>
	private static int artMeshCounter = 0;
	// for debug only:
	private static int totalUniqueTagCounter = 0;

	/// <summary>
	/// When true, scene lighting applies only if ScreenColor.ItemsIncluded() returns true.
	/// </summary>
	private bool itemMode = false;

	public Color currentColor = Color.white;
	// Assigned on awake
	public GameObject ArtMeshObject;
	public int ArtMeshNumber;
	public string ArtMeshID; // ID is name
	/// <summary>
	/// The untrimmed name is the key looked up in vtsModel.LightingMultipliers.
	/// </summary>
	public string ArtMeshIDOriginal; // ID is name
	/// <summary>
	/// SessionDisconnected clears the tint only when the disconnecting session matches this value.
	/// </summary>
	public string SetBySessionID = "";
	private bool rainbowModeEnabled = false;

	public CubismDrawable ArtMeshDrawable;
	public CubismRenderer ArtMeshRenderer;

	// All early-set tags are stored in here
	public List<string> ArtMeshTags = new();

	// Setable outside of this class
	public ScreenColorOverlay ScreenColor;
	public Color currentSceneLightingColor = Color.white;
	private bool ignoreSceneLighting = false;
	/// <summary>
	/// Stays true while the lighting customization window was open last frame, so that one final
	/// refresh runs after the window closes.
	/// </summary>
	private bool checkedIgnoreSceneLightingLastFrame = false;
	/// <summary>
	/// Set while Update is writing the lighting result into the renderer color. When lighting
	/// stops, currentColor is restored once. SetTintFromAPI skips its direct write while this is
	/// set.
	/// </summary>
	private bool changedColorWithDesktopOverlay = false;
	/// <summary>
	/// Clamped to 0..1. At 0 the lit color is pushed fully to white, which cancels lighting; at 1
	/// the lit color is used unchanged.
	/// </summary>
	private float artMeshIndividualLightingMultiplier = 1f;
	/// <summary>
	/// Multiply-blended drawables are left out of scene lighting.
	/// </summary>
	private bool isMultiply = false;

	/// <summary>
	/// Weight of the tint against the lighting color. For example, 0.25 gives 75% lighting plus 25%
	/// tint.
	/// </summary>
	private float tintLightingMix = 0f;

	/// <summary>
	/// Holds trimmed names with their original case, unlike the lowercased ArtMeshID.
	/// </summary>
	private static List<string> allArtmeshIDs = new();
	/// <summary>
	/// Holds trimmed tags with their original case and exact-match uniqueness, so "Eye" and "eye"
	/// count as two entries, while each instance's ArtMeshTags is lowercase.
	/// </summary>
	private static List<string> allArtmeshTags = new();
	public VTubeStudioModel vtsModel;

	// Multiply
	private Color multiplyColorTarget = Color.white;
	/// <summary>
	/// When the fade finishes, this becomes the renderer's multiply overwrite flag.
	/// </summary>
	private bool multiplyActiveTarget = false;
	// Screen
	private Color screenColorTarget = Color.black;
	private bool screenActiveTarget = false;
	// Alpha
	private Color startMultiplyColor = Color.white;
	private Color startScreenColor = Color.black;
	private float startAlpha		= 1f;
	private float alphaTarget		= 1f;


	// Both
	private float colorUpdateFadeTime = 0f;
	/// <summary>
	/// Set by SetMultiplyOrScreen, and cleared by updateScreenMultiply once both renderer colors
	/// have reached their targets.
	/// </summary>
	private bool colorUpdateAvailable = false;
	private float colorUpdateFadeTimer = 0f;
	private float alphaUpdateFadeTimer = 0f;
	private float alphaUpdateFadeTime = 0f;
	private bool alphaActiveTarget = false;

	private void Awake()
	{
		currentColor = Color.white;

		ArtMeshNumber = artMeshCounter;
		ArtMeshObject = gameObject;
		// Lowercased so that MatchesNameContains only has to lowercase the search text.
		ArtMeshID = name.Trim().ToLowerInvariant();
		ArtMeshIDOriginal = name;
		ArtMeshDrawable = GetComponent<CubismDrawable>();
		ArtMeshRenderer = GetComponent<CubismRenderer>();

		allArtmeshIDs.Add(name.Trim());

		// intially set if artmesh is multiply
		isMultiply = ArtMeshDrawable != null && ArtMeshDrawable.MultiplyBlend;

		artMeshCounter++;

		// Gather all Tag data
		CubismUserDataTag tagData = GetComponent<CubismUserDataTag>();
		if (tagData != null && !StringHelper.IsNullOrEmptyOrWhitespace(tagData.Value))
		{
			// The separators include the ideographic space. For example, "Eye, mouth" splits into
			// "Eye" and "mouth", and empty pieces are dropped.
			string[] tags = tagData.Value.Split(new char[] { '\n', '\r', ' ', '　', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string tag in tags)
			{
				// trim tag so no special spaces added in
				string trimmedTag = tag.Trim();
				// lowercase
				string lowerTag = trimmedTag.ToLowerInvariant();
				if (!ArtMeshTags.Contains( lowerTag ))
					ArtMeshTags.Add( lowerTag );

				if (!allArtmeshTags.Contains(trimmedTag))
				{
					allArtmeshTags.Add(trimmedTag);
					totalUniqueTagCounter++;
				}
			}

		}
	}

	public void UpdateIgnoreSceneLightingState()
	{
		// vtsModel must be set before this runs. A missing multiplier entry counts as 1, meaning
		// full lighting.
		ignoreSceneLighting = MatchesNameContains(new string[] { IGNORE_LIGHTING_TAG }) || MatchesTagContains(new string[] { IGNORE_LIGHTING_TAG });

		if (!vtsModel.LightingMultipliers.TryGetValue(ArtMeshIDOriginal, out var val))
			val = 1f;

		artMeshIndividualLightingMultiplier = val.ClampBetween(0f, 1f);
	}

	private void Update()
	{
		// Any darkening above 0.0001 forces the lighting path even when ScreenColor is off or the
		// mesh ignores lighting.
		float darken100 = Effect_Bloom.GetDarkenValue_Model();
		bool hasDarken = darken100 > 0.0001f;
		// items are handled separately
		bool sceneLightingBlockByItems = itemMode && !ScreenColor.ItemsIncluded();
		
		// Read before anything below writes the color, so the model's own alpha can be put back
		// afterwards.
		float model_alpha = ArtMeshRenderer.Color.a;

		if (rainbowModeEnabled)
		{
			// Hue goes from 0 to 1 over π seconds, about 3.14 s, and then wraps.
			currentColor = Color.HSVToRGB( Time.time / Mathf.PI % 1, 1f, 1f );
			ArtMeshRenderer.Color = currentColor;
		}

		// While the window is open, the state refreshes every frame so that edits show
		// immediately.
		if (ArtMeshDataAdder.WindowActive && ArtMeshDataAdder.CurrentDataType == ArtMeshDataAddType.CustomizeLightingOverlay)
		{
			UpdateIgnoreSceneLightingState();
			checkedIgnoreSceneLightingLastFrame = true;
		}
		else if (checkedIgnoreSceneLightingLastFrame)
		{
			UpdateIgnoreSceneLightingState();
			checkedIgnoreSceneLightingLastFrame = false;
		}

		// && binds tighter than ||, so hasDarken alone enters this branch, and in that case a null
		// ScreenColor falls back to white.
		if (!sceneLightingBlockByItems && !ignoreSceneLighting && !isMultiply && ScreenColor != null && ScreenColor.IsOn() || hasDarken)
		{
			currentSceneLightingColor = ScreenColor != null ? ScreenColor.GetColor() : Color.white;

			// Apply bloom's darkening after the screencolor multiply, before final mix
			// Would do "currentSceneLightingColor *= (1 - darken)"  here but then no stacking effect can work
			currentSceneLightingColor = Color.Lerp(currentSceneLightingColor, Color.black, darken100);

			ArtMeshRenderer.Color =
				currentSceneLightingColor * (1f - tintLightingMix)
				+ currentColor * tintLightingMix;

			// For example, a multiplier of 0.5 takes a red channel of 0.4 to 0.7, halfway to
			// white.
			ArtMeshRenderer.Color = 
				Color.white * (1f - artMeshIndividualLightingMultiplier)
				+ ArtMeshRenderer.Color * artMeshIndividualLightingMultiplier;

			changedColorWithDesktopOverlay = true;
		}
		else if (changedColorWithDesktopOverlay)
		{
			// Runs once, on the first frame the lighting condition no longer holds.
			currentSceneLightingColor = Color.white;
			ArtMeshRenderer.Color = currentColor;
			changedColorWithDesktopOverlay = false;
		}


		// Alpha respect, don't overwrite
		Color artmeshColorWithAlpha = ArtMeshRenderer.Color;
		artmeshColorWithAlpha.a = model_alpha;
		ArtMeshRenderer.Color = artmeshColorWithAlpha;

		// Runs after the alpha restore, so its faded value wins whenever the alpha differs from
		// the target.
		updateAlphaForRecolorHotkey();

		// this has to run after other screen color changes
		updateScreenMultiply();
	}

	private void updateScreenMultiply()
	{
		if (!colorUpdateAvailable)
			return;

		colorUpdateFadeTimer += Time.deltaTime;
		
		// Fade times of 0.01 s or less snap at once. Otherwise, for example, a 2 s fade reaches
		// 0.25 after 0.5 s. Color.Lerp clamps values above 1.
		float progress01 =
			colorUpdateFadeTime <= 0.01f
			? 1f
			: colorUpdateFadeTimer / colorUpdateFadeTime;

		bool updatedSomething = false;

		// Exact comparison: once progress reaches 1 the colors equal their targets, and on the
		// next frame nothing updates, which ends the fade.
		if (ArtMeshRenderer.MultiplyColor != multiplyColorTarget)
		{
			ArtMeshRenderer.MultiplyColor = Color.Lerp(startMultiplyColor, multiplyColorTarget, progress01);
			ArtMeshRenderer.OverwriteFlagForDrawableMultiplyColors = true;
			updatedSomething = true;
		}

		if (ArtMeshRenderer.ScreenColor != screenColorTarget)
		{
			ArtMeshRenderer.ScreenColor = Color.Lerp(startScreenColor, screenColorTarget, progress01);
			ArtMeshRenderer.OverwriteFlagForDrawableScreenColors = true;
			updatedSomething = true;
		}

		// The overwrite flags stay on during the fade so that a cleared target (white or black)
		// actually gets written. Afterwards each flag reflects whether its override is still
		// active.
		if (!updatedSomething)
		{
			colorUpdateAvailable = false;
			colorUpdateFadeTimer = 0f;

			// turn off update features when not in use
			ArtMeshRenderer.OverwriteFlagForDrawableMultiplyColors = multiplyActiveTarget;
			ArtMeshRenderer.OverwriteFlagForDrawableScreenColors = screenActiveTarget;
		}
	}

	private void updateAlphaForRecolorHotkey()
	{
		// The timer keeps growing after the fade ends. Progress simply stays clamped at 1.
		alphaUpdateFadeTimer += Time.deltaTime;
		float progress01 =
			MathExtensions.Clamp01(alphaUpdateFadeTime <= 0.01f
			? 1f
			: alphaUpdateFadeTimer / alphaUpdateFadeTime);

		Color artmeshColor = ArtMeshRenderer.Color;
		// Multiply alpha and tint alpha combine. For example, 0.5 × 0.8 gives a target of 0.4.
		float alphaTargetModClamp = MathExtensions.Clamp01(alphaTarget * currentColor.a);
		if (artmeshColor.a != alphaTargetModClamp)
		{
			artmeshColor.a = Mathf.Lerp(startAlpha, alphaTargetModClamp, progress01);
			ArtMeshRenderer.Color = artmeshColor;
		}
	}

	public static void Reset()
	{
		// Art meshes that Awake after this call are numbered from 0 again.
		artMeshCounter = 0;
		totalUniqueTagCounter = 0;
		allArtmeshIDs.Clear();
		allArtmeshTags.Clear();
	}

	public static int GetArtMeshCounter()
	{
		return artMeshCounter;
	}

	public static int GetTagCounter()
	{
		return totalUniqueTagCounter;
	}

	public static List<string> GetUniqueArtMeshIDs()
	{
		// Returns the shared static list itself, so callers see later additions and Reset.
		return allArtmeshIDs;
	}

	public static List<string> GetUniqueArtMeshTags()
	{
		return allArtmeshTags;
	}

	public bool MatchesNameExact(string[] nameExact)
	{
		// Compares case-insensitively against the lowercased ID, for whole-name matches only.
		return nameExact != null && nameExact.Contains(ArtMeshID, System.StringComparer.OrdinalIgnoreCase);
	}

	public bool MatchesTagExact(string[] tagExact)
	{
		// Returns true on the first requested tag that equals any stored tag, ignoring case.
		if (tagExact == null || tagExact.Length == 0) 
			return false;

		foreach (string artMeshTag in tagExact)
		{
			foreach (var tag in ArtMeshTags)
			{
				if (tag.Equals(artMeshTag, System.StringComparison.OrdinalIgnoreCase))
					return true;
			}
		}

		return false;
	}

	public bool MatchesNameContains(string[] nameContains)
	{
		if (nameContains == null)
			return false;

		foreach (string str in nameContains)
		{
			// string.Contains is ordinal here, which is why the search text is lowercased to match
			// ArtMeshID.
			if (ArtMeshID.Contains(str.ToLowerInvariant()))
			{
				return true;
			}
		}

		return false;
	}

	public bool MatchesTagContains(string[] tagContains)
	{
		if (tagContains == null || tagContains.Length == 0)
			return false;

		foreach (string tagContainsEntry in tagContains)
		{
			// Stored tags are already lowercase, so only the search entry needs lowering.
			// Substring matching means "eye" matches "eyebrow".
			string tagContainsEntryLower = tagContainsEntry.ToLowerInvariant();

			foreach (var tag in ArtMeshTags)
			{
				if (tag.Contains(tagContainsEntryLower))
				{
					return true;
				}
			}
		}

		return false;
	}

	public bool MatchesArtMeshNumberExact(int[] artMeshNumberExact)
	{
		return artMeshNumberExact != null && artMeshNumberExact.Contains(ArtMeshNumber);
	}

	public void SetTintFromAPI(Color32 tintColor, float lightingMixValue, bool rainbowMode, string sessionID)
	{
		rainbowModeEnabled = rainbowMode;
		// The tint's alpha becomes currentColor.a, which scales the alpha target in
		// updateAlphaForRecolorHotkey.
		currentColor = tintColor;
		tintLightingMix = lightingMixValue;
		SetBySessionID = sessionID;
		//Alpha preserved always so users can edit it
		if (!changedColorWithDesktopOverlay)
		{
			// While the lighting path is active, Update mixes the new tint in on the next frame
			// instead.
			ArtMeshRenderer.Color = currentColor;
		}
	}

	public void SessionDisconnected(string sessionID)
	{
		// The reset is white, with no lighting mix, no rainbow and no owning session.
		if (sessionID.Equals(this.SetBySessionID))
			this.SetTintFromAPI(Color.white, 0f, false, "");
	}

	public void SetItemMode(bool itemModeState)
	{
		itemMode = itemModeState;
	}

	/// <summary>
	/// Set or clear Multiply or Screen.
	/// </summary>
	/// <param name="color"></param>
	/// <param name="colorType"></param>
	/// <param name="fadeTime"></param>
	public void SetMultiplyOrScreen(Color? color, PerArtMeshColorTintType colorType, float fadeTime = 0f)
	{
		// Both timers restart, so a call during a running fade begins a new fade from the current
		// renderer values.
		colorUpdateFadeTimer = 0f;
		colorUpdateFadeTime = fadeTime;
		
		colorUpdateAvailable = true;

		alphaUpdateFadeTimer = 0f;
		alphaUpdateFadeTime = fadeTime;

		if (colorType == PerArtMeshColorTintType.Multiply)
		{
			multiplyActiveTarget = color != null;
			alphaActiveTarget = color != null;
			multiplyColorTarget = multiplyActiveTarget ? color.Value : Color.white;
			// Clearing multiply returns the alpha target to 1 (fully opaque before the tint alpha
			// is applied).
			alphaTarget = alphaActiveTarget ? color.Value.a : 1f;
		}
		else if (colorType == PerArtMeshColorTintType.Screen)
		{
			screenActiveTarget = color != null;
			screenColorTarget = screenActiveTarget ? color.Value : Color.black;
		}

		// Captured last, from the live renderer state, so an interrupted fade continues from
		// wherever it had reached.
		startMultiplyColor	= ArtMeshRenderer.MultiplyColor;
		startScreenColor	= ArtMeshRenderer.ScreenColor;
		startAlpha			= ArtMeshRenderer.Color.a;
	}

	/// <summary>
	/// Set the screen / multiply color for all specified parts with an optional fade time during switch
	/// </summary>
	/// <param name="fadeTime">Animation time to fade from one color to the next</param>
	public static void SetMultiplyAndScreenColors(VTubeStudioModel model, float fadeTime = 0f)
	{
		if (model == null)
			return;

		model.ColorMultiplyScreenOverrides ??= new Dictionary<string, Tuple<Color, Color>>();

		if (model.Live2DModel != null && model.Live2DModel.Drawables != null
			&& model.Live2DModel.Drawables.Count() > 0)
		{
			var drawablesDict = model.Live2DModel.Drawables.ToDictionary(x => x.Id, x => x);
			// assign on or off multiply color to all tinted art meshes
			foreach (KeyValuePair<string, CubismDrawable> drawable in drawablesDict)
			{
				var artMesh = drawable.Value.GetComponent<ArtMeshColorTint>();
				if (artMesh != null)
				{
					// Overrides are keyed by drawable Id, with Item1 as multiply and Item2 as
					// screen. Drawables with no entry get both cleared, which fades them back to
					// white and black.
					if (model.ColorMultiplyScreenOverrides.TryGetValue(drawable.Key, out var multiplyScreenOverride))
					{
						artMesh.SetMultiplyOrScreen(multiplyScreenOverride.Item1, PerArtMeshColorTintType.Multiply, fadeTime);
						artMesh.SetMultiplyOrScreen(multiplyScreenOverride.Item2, PerArtMeshColorTintType.Screen, fadeTime);
					}
					else
					{
						artMesh.SetMultiplyOrScreen(null, PerArtMeshColorTintType.Multiply, fadeTime);
						artMesh.SetMultiplyOrScreen(null, PerArtMeshColorTintType.Screen, fadeTime);
					}

				}

			}
		}
	}
}
