/*
 * Drives microphone lip sync through the uLipSync library and turns its output into face tracking
 * values, a live preview and per-vowel settings. On start it reads five frequency multipliers from
 * the config and loads a saved uLipSync profile from a JSON file, checks it against the
 * component's own profile, and falls back to a bundled default. Audio samples are forwarded to
 * uLipSync. Each frame Update reads its MFCC and phoneme result, refreshes the phoneme calibration
 * entries, and smooths volume and a weighted vowel frequency, while LateUpdate publishes them to
 * the shared special parameters. The preview is drawn only while its config tab is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;

public class Lipsync_uLipSync : LipsyncProvider
{
	public override LipsyncType GetLipsyncSystemType()
	{
		return LipsyncType.ULipSync;
	}

	public void Awake()
	{
		// The path is static, so every instance shares the last computed value; it must be set
		// before Start, which loads and saves through it.
		lipsyncConfigPathFull = Path.Combine(IOHelper.GetConfigFolderPath(), lipsyncConfigFileName);
		mainUIRectTransform = this.MainUI.GetComponent<RectTransform>();
	}

	public void Start()
	{
		// Order matters: the multipliers and profile are loaded before the calibration entries are
		// initialized, so those entries see the imported profile.
		DetectedPhonemeText.text = string.Empty;
		MFCCPreviewOffOverlay.SetBool("uLipSyncOn", false);
		MFCCPreviewOffOverlay.SetFloat("volume", 0f);
		loadFrequencyParams();
		loadProfile();

		foreach (var phonemCal in PhonemeCalibrationList)
		{
			phonemCal.Initialize(this);
		}
	}

	private void loadFrequencyParams()
	{
		// Each value falls back to its default when the key is absent and is clamped to [-3, 3],
		// so a hand-edited 7.5 becomes 3.
		freqMult_A = MathExtensions.ClampBetween(ConfigManager.GetFloat(ConfigManager.C_MIC_FREQ_ULIPSYNC_A, DEFAULT_FREQ_MULT_A), -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);
		freqMult_I = MathExtensions.ClampBetween(ConfigManager.GetFloat(ConfigManager.C_MIC_FREQ_ULIPSYNC_I, DEFAULT_FREQ_MULT_I), -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);
		freqMult_U = MathExtensions.ClampBetween(ConfigManager.GetFloat(ConfigManager.C_MIC_FREQ_ULIPSYNC_U, DEFAULT_FREQ_MULT_U), -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);
		freqMult_E = MathExtensions.ClampBetween(ConfigManager.GetFloat(ConfigManager.C_MIC_FREQ_ULIPSYNC_E, DEFAULT_FREQ_MULT_E), -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);
		freqMult_O = MathExtensions.ClampBetween(ConfigManager.GetFloat(ConfigManager.C_MIC_FREQ_ULIPSYNC_O, DEFAULT_FREQ_MULT_O), -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);

		// SetTextWithoutNotify fills the fields without raising their change events, so loading
		// does not write the values straight back to the config.
		FreqText_A.SetTextWithoutNotify(freqMult_A.ToString("0.00").Trim());
		FreqText_I.SetTextWithoutNotify(freqMult_I.ToString("0.00").Trim());
		FreqText_U.SetTextWithoutNotify(freqMult_U.ToString("0.00").Trim());
		FreqText_E.SetTextWithoutNotify(freqMult_E.ToString("0.00").Trim());
		FreqText_O.SetTextWithoutNotify(freqMult_O.ToString("0.00").Trim());
	}

	/// <summary>
	/// Only a file whose phoneme entries match this component's own profile in count, calibration
	/// sample count and array length is accepted; anything else is replaced by the bundled default,
	/// which is saved at once so the file exists next time.
	/// </summary>
	private void loadProfile()
	{
		uLipSync.Profile profile = ScriptableObject.CreateInstance<uLipSync.Profile>();

		Debug.Log("[AudioLipsync] Trying to load previous uLipSync profile config file: \"" + lipsyncConfigFileName + "\"");
		bool didLoadSomething = false;

		// Holds one name per calibration entry; each valid profile entry removes its name, so a
		// duplicate name fails the Contains check and marks the profile broken.
		List<string> phonemesCheckList = new List<string>();
		foreach (var phonemeCal in PhonemeCalibrationList)
		{
			phonemesCheckList.Add(phonemeCal.RepresentedPhoneme.ToString());
		}

		try
		{
			if (IOHelper.CheckIfFileExists(lipsyncConfigPathFull))
			{
				string data = IOHelper.ReadTextFile(lipsyncConfigPathFull);
				// Files of 20 characters or fewer are ignored and treated like a missing file.
				if (data != null && data.Length > 20)
				{
					profile.ImportFromJSON(data);
					// If the entry count differs, didLoadSomething stays false and the default is
					// used below.
					if (profile != null && profile.mfccs != null && profile.mfccs.Count == lipSync.profile.mfccs.Count)
					{
						bool brokenProfile = false;
						// Shape is taken from the first entry of the live profile, so that profile
						// must have at least one entry with at least one sample.
						int requiredDataCount = lipSync.profile.mfccs[0].mfccCalibrationDataList.Count;
						int requiredArrayLength = lipSync.profile.mfccs[0].mfccCalibrationDataList[0].array.Length;

						foreach (var mfccData in profile.mfccs)
						{
							didLoadSomething = true;

							if (mfccData == null || mfccData.mfccCalibrationDataList == null || mfccData.mfccCalibrationDataList.Count != requiredDataCount || mfccData.name == null || !phonemesCheckList.Contains(mfccData.name))
							{
								brokenProfile = true;		//Just gotta give up at this point.
								continue;
							}
							
							phonemesCheckList.Remove(mfccData.name);

							foreach (var mfccCalData in mfccData.mfccCalibrationDataList)
							{
								if (mfccCalData.array == null || mfccCalData.array.Length != requiredArrayLength)
								{
									brokenProfile = true;
								}
							}
						}

						if (brokenProfile)
						{
							//Loading someone else's profile, will not work right.
							profile = null;
						}
					}
				}
			}
		}
		catch
		{
			Debug.LogError("[AudioLipsync] Exception while trying to load uLipSync profile.");
			profile = null;
		}

		// True when every expected phoneme was found; if entries were read and names remain in the
		// list, the profile is rejected and the leftovers are logged.
		bool missingPhonemes = phonemesCheckList.Count == 0;

		if (didLoadSomething && !missingPhonemes)
		{
			string missing = string.Join(" ", phonemesCheckList);
			Debug.LogError("[AudioLipsync] Missing phonemes in uLipSync profile: " + missing);
			profile = null;
		}

		if (!didLoadSomething)
		{
			profile = null;
		}

		if (profile != null)
		{
			//Doesn't need this, and other people may have had weird things in their paths leading to this being broken.
			profile.jsonPath = string.Empty;

			// These analysis settings are forced to fixed values whatever the file held, keeping
			// the imported data consistent with the shape checked above.
			profile.mfccNum = 12;
			profile.mfccDataCount = 12;
			profile.melFilterBankChannels = 30;

			// The loaded profile is round-tripped through JSON into the existing lipSync.profile,
			// so the component keeps its own profile object and only its fields change.
			string finalData = JsonUtility.ToJson(profile, true);
			lipSync.profile.ImportFromJSON(finalData);
			Debug.Log("[AudioLipsync] Loaded previous uLipSync profile config file.");
		}
		else
		{
			Debug.Log("[AudioLipsync] Could not load previous uLipSync profile: not found or invalid. Will use default.");
			string defaultString = DefaultLipsyncProfileText.text;
			lipSync.profile.ImportFromJSON(defaultString);
			SaveProfile(logSuccess: true);
		}
	}

	#region Profile

	/// <summary>
	/// Serializes the live profile as indented JSON to the shared config path; write errors are
	/// logged and swallowed, so callers never see a failure.
	/// </summary>
	public void SaveProfile(bool logSuccess = true)
	{
		try
		{
			if (logSuccess)
			{
				Debug.Log("[AudioLipsync] Saving uLipSync profile to file: \"" + lipsyncConfigFileName + "\"");
			}

			string jsonText = JsonUtility.ToJson(lipSync.profile, true);
			IOHelper.WriteTextFile(lipsyncConfigPathFull, jsonText);
		}
		catch
		{
			Debug.LogError("[AudioLipsync] Exception while trying to save uLipSync profile.");
		}
	}

	public void ResetClicked()
	{
		Debug.Log("[AudioLipsync] Asking user if uLipSync config should be reset.");
		// The reset runs only in the callback, after the user answers the dialog.
		SingletonMonoBehaviour<YesNo>.Instance().Ask(decidedResetLipsyncConfig, L.GetString("reset_are_you_sure_q"));
	}

	private void decidedResetLipsyncConfig(YesNoResult resetDecision)
	{
		if (resetDecision == YesNoResult.Yes)
		{
			Debug.Log("[AudioLipsync] User selected that uLipSync config should be reset. Resetting uLipSync config.");
			string defaultString = DefaultLipsyncProfileText.text;
			lipSync.profile.ImportFromJSON(defaultString);

			// Assigning text, unlike SetTextWithoutNotify, raises the input field's change event.
			FreqText_A.text = DEFAULT_FREQ_MULT_A.ToString("0.00").Trim();
			FreqText_I.text = DEFAULT_FREQ_MULT_I.ToString("0.00").Trim();
			FreqText_U.text = DEFAULT_FREQ_MULT_U.ToString("0.00").Trim();
			FreqText_E.text = DEFAULT_FREQ_MULT_E.ToString("0.00").Trim();
			FreqText_O.text = DEFAULT_FREQ_MULT_O.ToString("0.00").Trim();

			SaveProfile(logSuccess: true);
			updateUI();

			// Calibration entries are refreshed and told of the reset after the first save, then
			// the profile is saved and redrawn again so the file and preview reflect their state
			// afterwards.
			foreach (var phonemCal in PhonemeCalibrationList)
			{
				phonemCal.UpdateDetectedPhonemeStrength(currentLipsyncInfo, writeToUi: true);
				phonemCal.WasReset();
			}

			SaveProfile(logSuccess: false);
			updateUI();

			Debug.Log("[AudioLipsync] Done resetting uLipSync config.");
		}
		else
		{
			Debug.Log("[AudioLipsync] User canceled uLipSync config reset.");
		}
	}

	#endregion

	private float freqMult_A = DEFAULT_FREQ_MULT_A;
	private float freqMult_I = DEFAULT_FREQ_MULT_I;
	private float freqMult_U = DEFAULT_FREQ_MULT_U;
	private float freqMult_E = DEFAULT_FREQ_MULT_E;
	private float freqMult_O = DEFAULT_FREQ_MULT_O;
	/// <summary>
	/// Bound for every frequency multiplier; loaded and typed values are clamped to [-3, 3].
	/// </summary>
	private const float MIN_MAX_FREQ_MULT = 3f;

	public const float DEFAULT_FREQ_MULT_A = -0.9f;
	public const float DEFAULT_FREQ_MULT_I = -0.7f;
	public const float DEFAULT_FREQ_MULT_U = -0.6f;
	public const float DEFAULT_FREQ_MULT_E = 1.0f;
	public const float DEFAULT_FREQ_MULT_O = 0.9f;

	public TMP_InputField FreqText_A;
	public TMP_InputField FreqText_I;
	public TMP_InputField FreqText_U;
	public TMP_InputField FreqText_E;
	public TMP_InputField FreqText_O;

	public GameObject MainUI;
	public AutoSetup ModelAutoSetup;
	public CanvasGroup LiveDataFadeOutGroup;

	/// <summary>
	/// Seconds left before the live data overlay is removed; alpha stays at 1 until fewer than 1
	/// second remains, so from 3.58 it is fully visible for about 2.58 seconds of UI frames with
	/// the mic on, then fades over the last second.
	/// </summary>
	private static float liveDataViewFadeOut = 3.58f;

	public TextAsset DefaultLipsyncProfileText;

	public uLipSync.uLipSync lipSync;
	public RawImage MFCCPreviewArea;
	public TextMeshProUGUI DetectedPhonemeText;
	public TextMeshProUGUI VolumeParamText;
	public TextMeshProUGUI FrequencyParamText;
	public UnityEngine.Camera FrontUICamera;
	public ConfigWindowTab ContainingConfigTab;
	public Animator MFCCPreviewOffOverlay;

	static private bool micOnState = false;
	/// <summary>
	/// Rolling MFCC history used only for the preview texture; static, so shared by all instances.
	/// </summary>
	static private uLipSync.MfccData mfccPreviewData = new uLipSync.MfccData("LipsyncPreview");
	private Texture2D mfccPreviewTexture = null;
	private NativeArray<float> mfccNativeArray;
	private uLipSync.LipSyncInfo currentLipsyncInfo;

	/// <summary>
	/// Smoothed volume; calculateParams sets its target each frame and reads the eased value.
	/// </summary>
	private FadeFloat smoothedVolume = new FadeFloat(0.01f, 0f);
	static private float normalizedVolumeSmooth = 0f;
	static private float normalizedFrequencySmooth = 0f;

	static private string lipsyncConfigPathFull = string.Empty;
	public const string lipsyncConfigFileName = "vts_lipsync_ulipsync.json";

	//Some internal values below this.
	private StringBuilder recognizedPhonemeStringBuilder = new StringBuilder();	//StringBuilder to avoid GC allocs.

	[SerializeField]
	private SerializableDictionary<string, float> phonemeTestDict;

	public List<PhonemeCalibration> PhonemeCalibrationList;
	private float phonemeA, phonemeI, phonemeU, phonemeE, phonemeO, phonemeS;

	private static RectTransform mainUIRectTransform;

	/// <summary>
	/// Parses and clamps the typed value and saves it to the config on every call; only when
	/// editing is finished is the field rewritten in canonical form, so typing a partial value like
	/// "-" is not overwritten mid-edit.
	/// </summary>
	private float frequencyTextInput(string valueToSaveString, string configKey, TMP_InputField input, bool inputDone)
	{
		float newMultiplier = parseFreqMultiplier(valueToSaveString);
		ConfigManager.SetFloat(configKey, newMultiplier);

		if (inputDone)
		{
			string multiplierString = newMultiplier.ToString("0.00").Trim();
			input.SetTextWithoutNotify(multiplierString);
		}

		return newMultiplier;
	}

	private float parseFreqMultiplier(string multiplierValueString)
	{
		float multiplierValue;
		// Empty, whitespace or unparsable input yields 0, which is then saved as the multiplier;
		// "5" yields 3 and "abc" yields 0.00 in the field once editing ends.
		if (multiplierValueString == null || StringHelper.IsNullOrEmptyOrWhitespace(multiplierValueString) || !float.TryParse(multiplierValueString, out multiplierValue))
		{
			return 0f;
		}

		return MathExtensions.ClampBetween(multiplierValue, -MIN_MAX_FREQ_MULT, MIN_MAX_FREQ_MULT);
	}

	//On Input End
	public void FrequencyMultiplierTextChangeDone_A(string newMultiplierValue)
	{
		freqMult_A = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_A, FreqText_A, true);
	}

	public void FrequencyMultiplierTextChangeDone_I(string newMultiplierValue)
	{
		freqMult_I = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_I, FreqText_I, true);
	}

	public void FrequencyMultiplierTextChangeDone_U(string newMultiplierValue)
	{
		freqMult_U = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_U, FreqText_U, true);
	}

	public void FrequencyMultiplierTextChangeDone_E(string newMultiplierValue)
	{
		freqMult_E = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_E, FreqText_E, true);
	}

	public void FrequencyMultiplierTextChangeDone_O(string newMultiplierValue)
	{
		freqMult_O = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_O, FreqText_O, true);
	}

	//On Text Changed
	public void FrequencyMultiplierTextChanged_A(string newMultiplierValue)
	{
		freqMult_A = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_A, FreqText_A, false);
	}

	public void FrequencyMultiplierTextChanged_I(string newMultiplierValue)
	{
		freqMult_I = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_I, FreqText_I, false);
	}

	public void FrequencyMultiplierTextChanged_U(string newMultiplierValue)
	{
		freqMult_U = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_U, FreqText_U, false);
	}

	public void FrequencyMultiplierTextChanged_E(string newMultiplierValue)
	{
		freqMult_E = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_E, FreqText_E, false);
	}

	public void FrequencyMultiplierTextChanged_O(string newMultiplierValue)
	{
		freqMult_O = frequencyTextInput(newMultiplierValue, ConfigManager.C_MIC_FREQ_ULIPSYNC_O, FreqText_O, false);
	}

	public void AutoSetupClicked()
	{
		Debug.Log("[AudioLipsync] Requested uLipSync parameter auto setup.");
		this.ModelAutoSetup.LipSyncAutoSetupClicked(LipsyncType.ULipSync);
	}

	private bool shouldUpdateUI()
	{
		// All three checks must hold: config window open, this tab selected, and the main UI rect
		// visible from the front UI camera.
		return ConfigWindowController.IsConfigWindowVisible()
			&& this.ContainingConfigTab.IsSelected()
			&& RectTransformExtensions.IsVisibleFrom(mainUIRectTransform, FrontUICamera);
	}

	private void Update() {
        // No work is done while another provider is active or before uLipSync has produced a
        // result; LateUpdate repeats this check so both stop together.
        if (!this.ThisLipsyncProviderActive || lipSync.result.phonemeRatios == null)
        {
            return;
        }

        this.mfccNativeArray = lipSync.mfcc;
        this.currentLipsyncInfo = lipSync.result;      

		if (!this.mfccNativeArray.IsCreated)
		{
			return;
		}

		// Evaluated once per frame so the calibration entries and the preview agree on whether to
		// draw.
		bool shouldUpdateUI = this.shouldUpdateUI();

		foreach (var phonemCal in PhonemeCalibrationList)
		{
			phonemCal.UpdateDetectedPhonemeStrength(currentLipsyncInfo, writeToUi: shouldUpdateUI);
		}

        // Runs every frame regardless of visibility, because LateUpdate publishes its results.
        this.calculateParams();

		if (shouldUpdateUI)
		{
			updateUI();
		}
    }

    private void updateUI()
    {
        // Copies the current MFCC frame into a managed array, adds it to the preview history and
        // trims the history with a limit of 32 before rendering.
        float[] newArray = new float[mfccNativeArray.Length];
        mfccNativeArray.CopyTo(newArray);
        mfccPreviewData.AddCalibrationData(newArray);
        mfccPreviewData.RemoveOldCalibrationData(32);

        // The texture helper may reuse the existing texture or return a new one; a replaced
        // texture is destroyed so textures do not accumulate.
        Texture2D newTex = uLipSync.TextureCreator.CreateMfccTexture(mfccPreviewTexture, mfccPreviewData, -50, 30);

        if (newTex != mfccPreviewTexture)
        {
            if (mfccPreviewTexture != null)
            {
                Destroy(mfccPreviewTexture);
            }

            mfccPreviewTexture = newTex;
            MFCCPreviewArea.texture = mfccPreviewTexture;
        }

        MFCCPreviewOffOverlay.SetFloat("volume", normalizedVolumeSmooth);
        MFCCPreviewOffOverlay.SetFloat("frequency", normalizedFrequencySmooth);
        VolumeParamText.text = normalizedVolumeSmooth.ToString("0.00");
        // Frequency is shown mapped from [-1, 1] to [0, 1], so 0 reads as 0.50.
        FrequencyParamText.text = MathExtensions.MapAndClamp(normalizedFrequencySmooth, -1f, 1f, 0f, 1f).ToString("0.00");

        // With the mic off a single space is appended, so the text scrolls blank instead of
        // freezing on the last phoneme.
        string spaceOrPhoneme = LipsyncProvider.MicActive ? currentLipsyncInfo.phoneme : " ";
        int maxStringLength = 64;

        if (!string.IsNullOrEmpty(spaceOrPhoneme))
        {
            // Only the first character of the phoneme name is shown.
            char phonemeChar = spaceOrPhoneme[0];

            float walkieTalkieCutOffValue = 0.1f;					//Let's us prevent phonemes from printing when silent. Just makes it cleaner.
            if (normalizedVolumeSmooth <= walkieTalkieCutOffValue || !LipsyncProvider.MicActive)
            {
                phonemeChar = ' ';
            }

            recognizedPhonemeStringBuilder.Append(phonemeChar);
            // Keeps the last 64 characters by dropping the oldest from the front; the copy is
            // reversed so the newest phoneme appears first.
            while (recognizedPhonemeStringBuilder.Length > maxStringLength)
            {
                recognizedPhonemeStringBuilder.Remove(0, 1);
            }

            char[] charArray = recognizedPhonemeStringBuilder.ToString().ToCharArray();
            Array.Reverse(charArray);
            string reversedPhonemeString = new string(charArray);
            
            DetectedPhonemeText.text = reversedPhonemeString;
        }


        if (micOnState && LiveDataFadeOutGroup != null)
        {
            // Counts down only on frames where the UI is drawn and the mic is on; the group is
            // destroyed once at zero and the null check keeps later frames from touching it.
            liveDataViewFadeOut -= Time.deltaTime;
            LiveDataFadeOutGroup.alpha = MathExtensions.Clamp01(liveDataViewFadeOut);
            if (liveDataViewFadeOut <= 0f)
            {
                //No longer needed.
                Destroy(LiveDataFadeOutGroup.gameObject);
                LiveDataFadeOutGroup = null;
            }
        }
    }

	public override void SetActive(bool newActiveState)
	{
		// Clears the phoneme history and resets the overlay so a reactivated provider starts
		// blank; the overlay's on state follows the global mic flag.
		this.ThisLipsyncProviderActive = newActiveState;

		this.MainUI.SetActive(newActiveState);
		this.DetectedPhonemeText.text = string.Empty;
        recognizedPhonemeStringBuilder.Clear();

        MFCCPreviewOffOverlay.SetBool("uLipSyncOn", LipsyncProvider.MicActive);   
        MFCCPreviewOffOverlay.SetFloat("volume", 0f);
        MFCCPreviewOffOverlay.SetFloat("frequency", 0f);

		foreach (var phonemCal in PhonemeCalibrationList)
		{
			phonemCal.MicUpdatedOrTurnedOnOff(LipsyncProvider.MicActive);
		}
	}

	//Used by the microphone to start/stop capture.
	public override void MicTurnedOnOff(bool on, string micName = null)
	{
        MFCCPreviewOffOverlay.SetBool("uLipSyncOn", on);                             //Trigger shimmer animation.
        MFCCPreviewOffOverlay.SetFloat("volume", 0f);
        MFCCPreviewOffOverlay.SetFloat("frequency", 0f);
		DetectedPhonemeText.text = string.Empty;
		recognizedPhonemeStringBuilder.Clear();

        // Static flag that gates the live data fade-out countdown in updateUI.
        micOnState = on;

		foreach (var phonemCal in PhonemeCalibrationList)
		{
			phonemCal.MicUpdatedOrTurnedOnOff(on);
		}
	}

	/// <summary>
	/// Raw interleaved samples go straight to uLipSync; results are read back in Update.
	/// </summary>
	public override void ProcessAudioSamples(float[] data, int channels)
	{
		lipSync.OnDataReceived(data, channels);
	}

	private void calculateParams()
	{
		// A normalized volume below 72 percent of the configured volume offset is zeroed; for an
		// offset of 0.5 anything under 0.36 counts as silence.
		float newTargetVolume = LipsyncHelper.GetNormalizedVolume(lipSync.result.rawVolume, volumeMultiplier: 1f, volumeCutoff: 0.01f);
		float minimumScaledVolume = MicrophoneConfigItem.VolumeOffset * 0.72f;
		if (newTargetVolume < minimumScaledVolume)
		{
			newTargetVolume = 0;
		}

		// Indices 0 to 5 are read as A, I, U, E, O and silence, so the list needs at least six
		// entries in that order; the volume passed is the value from the previous frame, since it
		// is updated further down.
		float aValue = PhonemeCalibrationList[0].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);
		float iValue = PhonemeCalibrationList[1].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);
		float uValue = PhonemeCalibrationList[2].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);
		float eValue = PhonemeCalibrationList[3].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);
		float oValue = PhonemeCalibrationList[4].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);
		float sValue = PhonemeCalibrationList[5].GetCurrentDetectionValue(allowBelowZero: true, normalizedVolumeSmooth);

		float newFreq = 0f;

		// Frequency is a weighted sum of vowel detections, silence excluded; with only A at 1 and
		// the default -0.9, newFreq is -0.9.
		newFreq += aValue * freqMult_A;
		newFreq += iValue * freqMult_I;
		newFreq += uValue * freqMult_U;
		newFreq += eValue * freqMult_E;
		newFreq += oValue * freqMult_O;
			   
		smoothedVolume.Target = LipsyncProvider.MicActive ? newTargetVolume : 0f;
		smoothedVolume.Update();

		// Gain 0 to 5 maps to a factor 0 to 2.5, so gain 2 gives 1.0 and the smoothed volume
		// passes through unchanged before clamping to [0, 1].
		normalizedVolumeSmooth = MathExtensions.Clamp01(smoothedVolume.Value * MathExtensions.MapAndClamp(MicrophoneConfigItem.VolumeGain, 0, 5, 0, 2.5f));
		normalizedFrequencySmooth = newFreq;

		// Scaling by volume makes frequency fade to 0 in silence; from the example above at volume
		// 0.5, -0.9 times 0.5 times 1.01 gives about -0.45, shown and published as about 0.27.
		normalizedFrequencySmooth *= normalizedVolumeSmooth * 1.01f;
		normalizedFrequencySmooth = MathExtensions.ClampBetween(normalizedFrequencySmooth, -1f, 1f);

		phonemeA = aValue;
		phonemeI = iValue;
		phonemeU = uValue;
		phonemeE = eValue;
		phonemeO = oValue;
		phonemeS = sValue;
	}

	//Using LateUpdate() for this update call. Seems to avoid some visible skipping of lipsync data after calculateParams() gets called every Update().
	private void LateUpdate()
	{
		if (!this.ThisLipsyncProviderActive || lipSync.result.phonemeRatios == null)
		{
			return;		//Same as Update().
		}

		// TryAddValue is called for volume, frequency and each of the six phoneme values;
		// frequency is mapped from [-1, 1] to [0, 1] here, matching the preview text.
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolume, normalizedVolumeSmooth);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequency, MathExtensions.MapAndClamp(normalizedFrequencySmooth, -1f, 1f, 0f, 1f));

		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceA, phonemeA);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceI, phonemeI);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceU, phonemeU);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceE, phonemeE);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceO, phonemeO);
		LipsyncProvider.SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceSilence, phonemeS);
	}
}
