/*
 * Holds two global visual-effect settings, quality and experimental effects, as static properties.
 * Start loads them from ConfigManager only where post-processing is supported, then clamps and
 * writes them back. ShowGeneralPostProcessingConfig hides the config window and opens a two-item
 * selection window. MultiSelectWindowEvent applies and saves each change as it arrives and
 * restores the config window when the selection window closes.
 */
using UnityEngine;

public class GeneralPostProcessingConfig : SingletonMonoBehaviour<GeneralPostProcessingConfig>, IMultiSelectionWindowResultReceiver
{
	/// <summary>
	/// Quality range 0..10; the maximum also serves as the default quality.
	/// </summary>
	public static readonly MinMaxInt DEFAULT_EFFECT_QUALITY = new MinMaxInt(0, 10);

	public static readonly bool DEFAULT_USE_EXPERIMENTAL = false;

	private const string CONFIG_NAME_EFFECT_QUALITY = "EffectQuality";

	private const string CONFIG_NAME_EXPERIMENTAL_EFFECTS = "ExperimentalEffects";

	private static bool generalPostProcessingConfigWindowActive = false;

	public Effect_ModelGlitch ModelGlitchVisualEffect;

	private MultiSelectionWindowRequest vfxConfigRequest;

	/// <summary>
	/// Starts at 10, matching the maximum of DEFAULT_EFFECT_QUALITY; Start sets it again before
	/// loading.
	/// </summary>
	public static int EFFECT_QUALITY { get; private set; } = 10;


	public static bool USE_EXPERIMENTAL_EFFECTS { get; private set; } = false;


	private void Awake()
	{
		SingletonMonoBehaviour<GeneralPostProcessingConfig>.InitializeSingleton(this);
	}

	private void Start()
	{
		// Defaults are set first, so platforms without post-processing keep quality 10 and
		// experimental effects off.
		EFFECT_QUALITY = DEFAULT_EFFECT_QUALITY.Max;
		USE_EXPERIMENTAL_EFFECTS = false;
		if (PlatformHelper.SupportsPostProcessing)
		{
			EFFECT_QUALITY = ConfigManager.GetInt(ConfigManager.C_GENERAL_VFX_QUALITY, DEFAULT_EFFECT_QUALITY.Max);
			USE_EXPERIMENTAL_EFFECTS = ConfigManager.GetBool(ConfigManager.C_GENERAL_VFX_USE_EXPERIMENTAL, DEFAULT_USE_EXPERIMENTAL);
		}
		sanitizeAndSaveConfig();
	}

	private void sanitizeAndSaveConfig()
	{
		// Worked example: a stored quality of 15 becomes 10 and −3 becomes 0. Only the platform
		// check decides whether the values are written back.
		EFFECT_QUALITY = EFFECT_QUALITY.ClampBetween(DEFAULT_EFFECT_QUALITY.Min, DEFAULT_EFFECT_QUALITY.Max);
		if (PlatformHelper.SupportsPostProcessing)
		{
			ConfigManager.SetInt(ConfigManager.C_GENERAL_VFX_QUALITY, EFFECT_QUALITY);
			ConfigManager.SetBool(ConfigManager.C_GENERAL_VFX_USE_EXPERIMENTAL, USE_EXPERIMENTAL_EFFECTS);
		}
	}

	public void ShowGeneralPostProcessingConfig()
	{
		Debug.Log("[VisualEffects] Showing general visual effects config.");
		if (!PlatformHelper.SupportsPostProcessing)
		{
			Debug.Log("[VisualEffects] No visual effects config available on this platform.");
			return;
		}
		ConfigWindowController.Instance().Hide();
		vfxConfigRequest = new MultiSelectionWindowRequest();
		vfxConfigRequest.AllowedItems = -1;
		vfxConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
		vfxConfigRequest.ShowAnimationGraph = false;
		vfxConfigRequest.ShowHelp = false;
		vfxConfigRequest.OkButtonTextOverride = L.GetString("done_b_1");
		vfxConfigRequest.HideCancelButton = true;
		vfxConfigRequest.ExplanationString = L.GetString("eff_general_config_m_a");
		vfxConfigRequest.HelpString = null;
		// The GenericData strings on these items are the keys MultiSelectWindowEvent compares to
		// tell the two items apart.
		vfxConfigRequest.AddNewItemWithIDFromBuilder().SetFirstLine(L.GetString("eff_general_quality_a")).SetSecondLine(null)
			.SetHelpLine(L.GetString("eff_general_quality_b"))
			.SetGenericData("EffectQuality")
			.SetCurrentlyOn(true)
			.SetInitiallyOn(true)
			.SetCurrentValue(EFFECT_QUALITY)
			.SetInitialValue(EFFECT_QUALITY)
			.SetMinValue(DEFAULT_EFFECT_QUALITY.Min)
			.SetMaxValue(DEFAULT_EFFECT_QUALITY.Max)
			.SetDefaultValue(DEFAULT_EFFECT_QUALITY.Max)
			.SetOnlyIntegers(true)
			.SetRequestType(MultiSelectionRequestUIEntryType.Value)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);
		vfxConfigRequest.AddNewItemWithIDFromBuilder().SetFirstLine(L.GetString("eff_general_experimental_a")).SetSecondLine(null)
			.SetHelpLine(null)
			.SetGenericData("ExperimentalEffects")
			.SetCurrentlyOn(USE_EXPERIMENTAL_EFFECTS)
			.SetInitiallyOn(USE_EXPERIMENTAL_EFFECTS)
			.SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);
		// Read through GeneralPostProcessingWindowShown until either done event clears it.
		generalPostProcessingConfigWindowActive = true;
		MultiSelectionWindow.GetInstance().ShowForResult(vfxConfigRequest);
	}

	public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
	{
		// Events are ignored when no request exists or the ID belongs to no item in it.
		if (vfxConfigRequest != null && vfxConfigRequest.TryGetData(id, out var result))
		{
			switch (interaction.InteractionType)
			{
			// Success and cancel do the same thing. Changes were already saved as each item
			// changed, so cancelling does not revert them.
			case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
				vfxConfigRequest.Dispose();
				generalPostProcessingConfigWindowActive = false;
				SingletonMonoBehaviour<PostProcessingUICard>.Instance().DoneWith_GeneralConfig();
				ConfigWindowController.Instance().Show();
				break;
			case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
				vfxConfigRequest.Dispose();
				generalPostProcessingConfigWindowActive = false;
				SingletonMonoBehaviour<PostProcessingUICard>.Instance().DoneWith_GeneralConfig();
				ConfigWindowController.Instance().Show();
				break;
			case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
				if (((string)result.GenericData).Equals("ExperimentalEffects"))
				{
					// Saved at once, and the glitch effect is updated right away. The warning
					// appears only when the option is switched on.
					USE_EXPERIMENTAL_EFFECTS = result.CurrentlyOn;
					sanitizeAndSaveConfig();
					if (ModelGlitchVisualEffect != null)
					{
						ModelGlitchVisualEffect.UpdateEntity();
						if (USE_EXPERIMENTAL_EFFECTS)
						{
							ModelGlitchVisualEffect.ShowWarning();
						}
					}
				}
				break;
			case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
				if (((string)result.GenericData).Equals("EffectQuality") && PlatformHelper.IsDesktop)
				{
					// Quality changes apply only on desktop. The cast truncates toward zero, so
					// 7.9 becomes 7 before clamping.
					EFFECT_QUALITY = (int)result.CurrentValue;
					sanitizeAndSaveConfig();
				}
				break;
			case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
				// Only the experimental item reacts to its help button in this handler.
				if (((string)result.GenericData).Equals("ExperimentalEffects") && ModelGlitchVisualEffect != null)
				{
					ModelGlitchVisualEffect.ShowWarning();
				}
				break;
			}
		}
	}

	public static bool GeneralPostProcessingWindowShown()
	{
		return generalPostProcessingConfigWindowActive;
	}
}
