/*
 * Applies an API request that changes post-processing. It checks readiness and fade time, then
 * loads either a preset file from the effects folder or individual config values by key, and can
 * also randomize all values. It then turns post-processing on or off and replies with the
 * resulting state. Every config item of every effect is wrapped in a ConfigItemInfo and kept in a
 * static dictionary keyed by normalized ID, which is built once the controller reports more than
 * ten effect config lists. Setting values works in two phases: TrySetValue stages each requested
 * value, and only after the whole list passes does CommitValue write the staged values to the
 * config targets. Reset clears the staging flags, and SetAllRandom reuses the same staging.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Executor_PostProcessingUpdateRequest : IAPIRequestExecutor<PostProcessingUpdateRequest> {

    /// <summary>
    /// Fade time is accepted between 0 and 2 seconds, with a small tolerance that is clamped away
    /// later.
    /// </summary>
    private static readonly MinMax FADE_TIME_LIMITS = new MinMax(0f, 2f);
    private const int MAX_UPDATE_VALUES_LIST_SIZE = 1024;
    private const int MAX_STRING_LEN_PER_KEY_VALUE = 128;

    /// <summary>
    /// These are static and shared by all instances and by the static SetAllRandom, which needs
    /// InitializeInternal to have set them.
    /// </summary>
    private static PostProcessingController postProcessingController = null;
    private static PostProcessingUICard postProcessingUI = null;
    private static PostProcessingEffects postProcessingEffects = null;

    private static PostProcessingEffectState effectState = null;
    /// <summary>
    /// Once true it stays true, so the readiness check and dictionary rebuild in ExecuteInternal
    /// run only until it first succeeds.
    /// </summary>
    private static bool postProcessingReady = false;

    /// <summary>
    /// Maps each normalized config ID to its staging wrapper. It is null until it is built, and it
    /// covers every item of every effect list.
    /// </summary>
    private static Dictionary<string, ConfigItemInfo> allConfigItems = null;

    /// <summary>
    /// Unity start hook: on desktop it builds the dictionary early from whatever config lists exist
    /// at that moment.
    /// </summary>
    private void Start() {
        if(PlatformHelper.IsDesktop) {
            InitializeInternal();
            effectState = postProcessingController.API_GetEffectState();
            initConfigs();
        }
    }

    /// <summary>
    /// Builds the dictionary only when it is null or empty. Dictionary.Add throws if two config IDs
    /// normalize to the same key, for example "a-b" and "a_b".
    /// </summary>
    private void initConfigs() {
        if(effectState != null) {
            if(allConfigItems == null || allConfigItems.Count <= 0) {
                allConfigItems = new Dictionary<string, ConfigItemInfo>();
                foreach(ConfigItemList configItemGroup in effectState.CurrentConfigs) {
                    if(configItemGroup != null) {
                        foreach(BaseConfigItem configItem in configItemGroup.ConfigItems) {
                            if(configItem != null && configItem.ID != null) {
                                ConfigItemInfo configItemInfo = new ConfigItemInfo(configItem, configItemGroup);
                                allConfigItems.Add(configItemInfo.ConfigIDNormalized, configItemInfo);
                            }
                        }
                    }
                }
            }
        }
    }

    protected override void ExecuteInternal(APIBaseMessage<PostProcessingUpdateRequest> payload) {
        
        APIBaseMessage<PostProcessingUpdateResponse> returnPayload = VTubeStudioAPI.GetBasicResponse<PostProcessingUpdateResponse>(payload.websocketSessionID, payload.requestID, "PostProcessingUpdateResponse");
        returnPayload.data = new PostProcessingUpdateResponse();

        effectState = postProcessingController.API_GetEffectState();
        if(!postProcessingReady) {
            // Readiness needs more than ten effect config lists. On the first ready pass the
            // dictionary is set to null so initConfigs rebuilds it from the full set, replacing
            // any partial build from Start.
            postProcessingReady = (effectState != null && effectState.CurrentConfigs != null && effectState.CurrentConfigs.Count > 10);
            if(postProcessingReady) {
                allConfigItems = null;
                initConfigs();
            }
        }

        if(!postProcessingController.CanChangePostProcessingConfigsRightNow() || !PlatformHelper.SupportsPostProcessing || !postProcessingReady) {
            VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateReqestCannotUpdateRightNow, "Cannot update post-processing state right now. Check if any windows or popups related to post-processing are open in VTube Studio.");
            return;
        }

        float fadeTime = payload.data.postProcessingFadeTime;
        // The 0.001 tolerance on each side lets values just outside the range pass, and the clamp
        // then pulls them back, so 2.0005 becomes 2. The fade time is written to the shared
        // constant before the later checks run, so it changes even if the request then fails.
        if(!fadeTime.IsValidNumberBetween(FADE_TIME_LIMITS.Min - 0.001f, FADE_TIME_LIMITS.Max + 0.001f)) {
            VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestFadeTimeInvalid, "Fade time for post-processing must be between " + FADE_TIME_LIMITS.Min + " and " + FADE_TIME_LIMITS.Max + ".");
            return;
        }

        fadeTime = fadeTime.ClampBetween(0f, 2f);
        PostProcessingConstants.FADE_TIME = fadeTime;

        bool loadPreset = payload.data.setPostProcessingPreset;
        bool loadValues = payload.data.setPostProcessingValues;
        // Both flags true is rejected, while both false is allowed and only the on/off, randomize
        // and fade parts apply.
        if(loadPreset == loadValues && loadPreset == true) { //can't load preset and values at the same time
            VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestLoadingPresetAndValues, "You tried loading a preset and raw config values at the same time. This is not supported.");
            return;
        }

        string presetName = payload.data.presetToSet;
        // The result starts as failure so that a path that fails the folder or existence check is
        // reported as a load error.
        PostProcessingPresetLoadResult loadPresetResult = PostProcessingPresetLoadResult.FailedToLoadFileSoUnloaded;
        if(loadPreset) {
            // A null, whitespace or over-128-character name is not an error: it clears the active
            // preset and counts as loaded.
            if(presetName != null && !presetName.IsNullOrEmptyOrWhitespace() && presetName.Length <= MAX_STRING_LEN_PER_KEY_VALUE) {
                // The file name is the preset name plus ".effects.json". The combined path must
                // pass IsSubfolderAnyDepth against the effects folder and the file must exist
                // before LoadPresetWithName is called.
                string presetFilePath = System.IO.Path.Combine(IOHelper.GetPostProcessingFolderPath(), presetName) + ".effects.json";
                if(IOHelper.IsSubfolderAnyDepth(IOHelper.GetPostProcessingFolderPath(), presetFilePath) && System.IO.File.Exists(presetFilePath)) {
                    loadPresetResult = postProcessingUI.LoadPresetWithName(presetName, false);
                }
            } else {
                postProcessingUI.PresetNoLongerActive();
                loadPresetResult = PostProcessingPresetLoadResult.Loaded;
            }

            if(loadPresetResult == PostProcessingPresetLoadResult.FailedToLoadFileSoUnloaded) {
                VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestPresetFileLoadFailed, "Failed to load the post-processing preset you requested. Make sure the preset file exists in the Effects folder and contains valid JSON.");
                return;
            }
        }

        // Staging flags from the previous request are cleared. The readiness check above
        // guarantees the dictionary has been built.
        foreach(KeyValuePair<string, ConfigItemInfo> configItemInfo in allConfigItems) {
            configItemInfo.Value.Reset();
        }

        bool errorFoundInRawValues = false;
        bool restrictedSanityCheck = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS;

        if(loadValues) {
            if(payload.data.postProcessingValues == null) {
                // A missing list is treated as empty, so with setAllOtherValuesToDefault the
                // commit below can still reset every item.
                payload.data.postProcessingValues = new List<PostProcessingUpdateRequest.PostProcessingAPIUpdate>();
            }

            // The list must have fewer than 1024 entries, so 1023 is the most accepted.
            if(payload.data.postProcessingValues.Count >= MAX_UPDATE_VALUES_LIST_SIZE) {
                VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestValueListInvalid, "You post-processing config key-value list is invalid or contains errors: list or individual keys/values are too long.");
                return;
            }

            foreach(PostProcessingUpdateRequest.PostProcessingAPIUpdate configKeyValue in payload.data.postProcessingValues) {
                string key = configKeyValue.configID;
                string value = configKeyValue.configValue;
                if(key == null) {
                    key = "";
                }
                if(value == null) {
                    value = "";
                }

                bool isDuplicateMessage = false;
                bool isRestrictedMessage = false;

                if(key.Length <= MAX_STRING_LEN_PER_KEY_VALUE && value.Length <= MAX_STRING_LEN_PER_KEY_VALUE) {
                    string normalized = Executor_PostProcessingListRequest.LowercaseNoSpecialChars(key);

                    ConfigItemInfo configItemInfo = null;
                    // Lookup uses the same normalization as the list executor, so
                    // "Vignette-Center_X" and "vignettecenterx" find the same item, and an unknown
                    // key is an error.
                    if(allConfigItems.TryGetValue(normalized, out configItemInfo) && configItemInfo != null) {
                        // ValueReady is only true after an earlier successful TrySetValue in this
                        // request, because any failure returns at once. A second entry for the
                        // same key is therefore reported as a duplicate.
                        if(!configItemInfo.ValueReady) {
                            // A restricted effect can be set only when the global experimental
                            // setting is on and the request sets usingRestrictedEffects.
                            bool actuallyAllowedQuery = restrictedSanityCheck && payload.data.usingRestrictedEffects;
                            if((!configItemInfo.IsRestrictedEffect || (configItemInfo.IsRestrictedEffect && actuallyAllowedQuery == true))) {
                                errorFoundInRawValues = !configItemInfo.TrySetValue(value);
                            } else {
                                isRestrictedMessage = true;
                                errorFoundInRawValues = true;
                            }
                        } else {
                            isDuplicateMessage = true;
                            errorFoundInRawValues = true;
                        }
                    } else {
                        errorFoundInRawValues = true;
                    }
                } else {
                    errorFoundInRawValues = true;
                }

                // The first bad entry ends the request with a specific error. Nothing has been
                // committed yet, because commits happen only after the loop.
                if(errorFoundInRawValues) {
                    if(isRestrictedMessage) {
                        VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestTriedToLoadRestrictedEffect, "You tried to set a config for a restricted effect but the user has not allowed restricted effects or you haven't set the usingRestrictedEffects flag in your request: key=" + key + ", value=" + value);
                    } else if(isDuplicateMessage) {
                        VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestValueListContainsDuplicates, "You post-processing config key-value list contains duplicates: key=" + key + ", value=" + value);
                    } else { 
                        VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestValueListInvalid, "You post-processing config key-value list is invalid or contains errors: key=" + key + ", value=" + value);
                    }

                    return;
                }
            }

            if(errorFoundInRawValues) {
                VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingUpdateRequestValueListInvalid, "Unspecified error in post-processing key-value list.");
                return;
            }

            // Every item is committed. With setAllOtherValuesToDefault each target is reset to its
            // default first, then staged items overwrite it, so unlisted configs end at their
            // defaults.
            foreach(KeyValuePair<string, ConfigItemInfo> configItemInfo in allConfigItems) {
                configItemInfo.Value.CommitValue(payload.data.setAllOtherValuesToDefault);
            }

            // Raw values replace preset values, so the preset is no longer marked active.
            postProcessingUI.PresetNoLongerActive();
        }

        // An invalid chaos level falls back to 0.5, and Randomize clamps and scales it further.
        float randomChaosLevel = payload.data.randomizeAllChaosLevel.IsValidNumber() ? payload.data.randomizeAllChaosLevel : 0.5f;
        bool usingRestricted = payload.data.usingRestrictedEffects;

        if(payload.data.randomizeAll) {
            SetAllRandom(usingRestricted, randomChaosLevel, false);
        }

        // Turning on goes through the UI only when post-processing is inactive, and the effects
        // are told to re-read the config in both branches. Turning off also clears the active
        // preset.
        if(payload.data.postProcessingOn) {
            if(!postProcessingController.GetActive()) {
                postProcessingUI.SetValuesOnUI(true);
            }
            postProcessingEffects.PostProcessingConfigUpdated();
        } else {
            postProcessingUI.SetValuesOnUI(false);
            postProcessingUI.PresetNoLongerActive();
            postProcessingEffects.PostProcessingConfigUpdated();
        }

        returnPayload.data.postProcessingActive = postProcessingController.GetActive();
        // The effect count is clamped to 0..9999999 before it goes into the response.
        returnPayload.data.activeEffectCount = postProcessingController.GetNumEffectsOn().ClampBetween(0, 9999999);

        returnPayload.data.activePreset = postProcessingUI.GetCurrentPreset();
        returnPayload.data.presetIsActive = true;
        // A null or whitespace preset is reported as no active preset, with an empty string.
        if(returnPayload.data.activePreset == null || returnPayload.data.activePreset == null || returnPayload.data.activePreset.IsNullOrEmptyOrWhitespace()) {
            returnPayload.data.activePreset = string.Empty;
            returnPayload.data.presetIsActive = false;
        }

        VTubeStudioAPI.sendToSession(returnPayload);
    }

    /// <summary>
    /// Randomizes and commits every allowed item, resetting each target to its default first. If no
    /// effect ends up on, one non-restricted active-state float item is picked and set between 0.15
    /// and 0.98 so that something is visible. Staging flags are cleared afterwards, and the
    /// allConfigItems dictionary must already exist.
    /// </summary>
    public static void SetAllRandom(bool restrictedSanityCheck, float randomChaosLevel, bool turnOnAfterwards) {
        bool reallyAllowedToTouchRestrictedEffects = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS && restrictedSanityCheck;
        foreach(KeyValuePair<string, ConfigItemInfo> configItemInfo in allConfigItems) {
            // A restricted item is touched only when both the global experimental setting and the
            // caller's flag allow it.
            if(!configItemInfo.Value.IsRestrictedEffect || (configItemInfo.Value.IsRestrictedEffect && reallyAllowedToTouchRestrictedEffects == true)) {
                configItemInfo.Value.Randomize(randomChaosLevel);
                configItemInfo.Value.CommitValue(true);
            }
        }

        if(!(postProcessingController.GetNumEffectsOn() > 0)) {
            ConfigItemInfo randomOne = allConfigItems.Values.Where(eff => eff != null && !eff.IsRestrictedEffect && eff.IsActiveStateConfig && eff.ConfigType == ConfigItemType.Float).ToList().RandomItem();
            randomOne.FloatValueToSet = RandomHelper.RandomFloatInclusive(0.15f, 0.98f);
            randomOne.CommitValue(true);
        }

        foreach(KeyValuePair<string, ConfigItemInfo> configItemInfo in allConfigItems) {
            configItemInfo.Value.Reset();
        }

        if(turnOnAfterwards) {
            if(!postProcessingController.GetActive()) {
                postProcessingUI.SetValuesOnUI(true);
            }
            postProcessingUI.PresetNoLongerActive();
            postProcessingEffects.PostProcessingConfigUpdated();
        }
    }

    protected override bool InitializeInternal() {
        postProcessingController = PostProcessingController.Instance();
        postProcessingUI = PostProcessingUICard.Instance();
        postProcessingEffects = PostProcessingEffects.Instance();

        return postProcessingController != null && postProcessingUI != null && postProcessingEffects != null;
    }

    protected override string GetExecutorRequestName() {
        return "PostProcessingUpdateRequest";
    }

    /// <summary>
    /// Wraps one config item together with its effect list. It holds a typed reference matching the
    /// item's data type, a staged value for each type, and the ValueReady and ShouldBeSet flags
    /// that CommitValue checks.
    /// </summary>
    [Serializable]
    public class ConfigItemInfo {

        public readonly string ConfigID;
        public readonly string ConfigID_API;
        public readonly string ConfigIDNormalized;
        public readonly ConfigItemType ConfigType;
        public readonly BaseConfigItem ConfigItem_Base;
        public readonly ConfigItemList Effect;

        /// <summary>
        /// ValueReady means a value was staged successfully, and ShouldBeSet means staging was
        /// attempted. CommitValue writes only when both are true.
        /// </summary>
        public bool ValueReady;
        public bool ShouldBeSet;
        public bool IsActiveStateConfig;
        public bool IsRestrictedEffect;

        public string Name = string.Empty;

        public string EffectID = string.Empty;

        public BaseConfigItem_Float ConfigItem_Float;
        public BaseConfigItem_Int ConfigItem_Int;
        public BaseConfigItem_Color ConfigItem_Color;
        public BaseConfigItem_Bool ConfigItem_Bool;
        public BaseConfigItem_String ConfigItem_String;
        public BaseConfigItem_SceneItem ConfigItem_SceneItem;

        public float FloatValueToSet;
        public Color ColorValueToSet = UnityEngine.Color.cyan;
        public int IntValueToSet;
        public bool BoolValueToSet;
        public string StringValueToSet = string.Empty;
        public string SceneItemValueToSet = string.Empty;

        /// <summary>
        /// Only the typed field matching DataType is filled and the others stay null. The cast
        /// throws InvalidCastException if DataType does not match the object's actual class.
        /// </summary>
        public ConfigItemInfo(BaseConfigItem configItem, ConfigItemList configItemList) {
            this.ConfigItem_Base = configItem;
            this.ConfigType = configItem.DataType;
            this.ConfigID = configItem.ID;
            this.ConfigID_API = Executor_PostProcessingListRequest.GetAPIEnum(configItem.ID);
            this.ConfigIDNormalized = Executor_PostProcessingListRequest.LowercaseNoSpecialChars(configItem.ID);
            this.IsActiveStateConfig = configItem.IsActiveStateConfig;
            this.IsRestrictedEffect = configItemList.IsRestricted;

            this.EffectID = configItemList.ID;
            this.Effect = configItemList;

            Name = configItem.ID;

            switch(configItem.DataType) {
                default:
                    break;
                case ConfigItemType.Float:
                    this.ConfigItem_Float = (BaseConfigItem_Float)(object)configItem;
                    break;
                case ConfigItemType.Int:
                    this.ConfigItem_Int = (BaseConfigItem_Int)(object)configItem;
                    break;
                case ConfigItemType.Color:
                    this.ConfigItem_Color = (BaseConfigItem_Color)(object)configItem;
                    break;
                case ConfigItemType.Bool:
                    this.ConfigItem_Bool = (BaseConfigItem_Bool)(object)configItem;
                    break;
                case ConfigItemType.String:
                    this.ConfigItem_String = (BaseConfigItem_String)(object)configItem;
                    break;
                case ConfigItemType.SceneItem:
                    this.ConfigItem_SceneItem = (BaseConfigItem_SceneItem)(object)configItem;
                    break;
            }
        }

        public void Reset() {
            this.ValueReady = false;
            this.ShouldBeSet = false;
        }

        /// <summary>
        /// Parses the string according to the item type and stages it. ShouldBeSet becomes true
        /// even on failure, while ValueReady and the return value reflect success. Bool uses
        /// bool.TryParse. Color prefixes "#" so the client sends hex without it. Float and int
        /// values are clamped to the item's Min..Max, so with Min 0 and Max 1 the string "1.7"
        /// stages 1.
        /// </summary>
        public bool TrySetValue(string value) {

            ValueReady = false;

            if(value == null) { value = string.Empty; }

            bool success = false;
            if(ConfigItem_Base != null) {

                switch(ConfigType) {
                    case ConfigItemType.Bool:
                        bool boolParsed;
                        if(value != null && value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE && bool.TryParse(value, out boolParsed)) {
                            this.BoolValueToSet = boolParsed;
                            success = true;
                        }
                        break;
                    case ConfigItemType.Color:
                        Color col;
                        if(value != null && value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE && ColorUtility.TryParseHtmlString("#" + value, out col)) {
                            this.ColorValueToSet = col;
                            success = true;
                        }
                        break;
                    case ConfigItemType.Float:
                        float floatParsed;
                        if(value != null && 
                           value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE && 
                           float.TryParse(value, out floatParsed) &&
                           floatParsed.IsValidNumber()) {
                            this.FloatValueToSet = floatParsed.ClampBetween(this.ConfigItem_Float.Min, this.ConfigItem_Float.Max);
                            success = true;
                        }
                        break;
                    case ConfigItemType.Int:
                        int intParsed;
                        if(value != null && value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE && int.TryParse(value, out intParsed)) {
                            this.IntValueToSet = intParsed.ClampBetween(ConfigItem_Int.Min, ConfigItem_Int.Max);
                            success = true;
                        }
                        break;
                    case ConfigItemType.String:
                        if(value != null && value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE) {
                            this.StringValueToSet = value;
                            success = true;
                        }
                        break;
                    case ConfigItemType.SceneItem:
                        // A scene item value containing "..", "/", "\" or ":" is refused.
                        if(value != null && value.Length <= Executor_PostProcessingUpdateRequest.MAX_STRING_LEN_PER_KEY_VALUE
                            && !value.Contains("..") && !value.Contains("/") && !value.Contains("\\") && !value.Contains(":")) {
                            this.SceneItemValueToSet = value;
                            success = true;
                        }
                        break;
                    default:
                        success = false;
                        break;
                }
            }

            this.ValueReady = success;
            this.ShouldBeSet = true;
            return ValueReady;
        }

        /// <summary>
        /// When requested, the reset to default happens before the staging check, so an item that
        /// was not staged still ends at its default. A restricted item is not written while the
        /// global experimental setting is off.
        /// </summary>
        public void CommitValue(bool resetToDefaultIfShouldNotBeSet) {

            if(resetToDefaultIfShouldNotBeSet) {
                ConfigItem_Base.ResetTargetToDefault();
            }

            if(!ValueReady || !ShouldBeSet) {
                return;
            }

            bool restrictedSanityCheck = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS;

            if(IsRestrictedEffect && !restrictedSanityCheck) { return; }

            switch(ConfigType) {
                case ConfigItemType.Bool:
                    this.ConfigItem_Bool.Target = this.BoolValueToSet;
                    break;
                case ConfigItemType.Color:
                    this.ConfigItem_Color.Target = this.ColorValueToSet;
                    break;
                case ConfigItemType.Float:
                    this.ConfigItem_Float.Target = this.FloatValueToSet;
                    break;
                case ConfigItemType.String:
                    this.ConfigItem_String.Target = this.StringValueToSet;
                    break;
                case ConfigItemType.SceneItem:
                    this.ConfigItem_SceneItem.Target = this.SceneItemValueToSet;
                    break;
                // Int items set both the int target and its float mirror.
                case ConfigItemType.Int:
                    this.ConfigItem_Int.Target = this.IntValueToSet;
                    this.ConfigItem_Int.Target_Float = this.IntValueToSet;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stages a random value: bool is a coin flip, color is random, and int is uniform in
        /// Min..Max. String and scene item fall through to the default case, which fails, so
        /// CommitValue never writes them after a randomize. The chaos level is clamped to 0..1 and
        /// scaled by 0.983, and an invalid value becomes 0.5.
        /// </summary>
        public bool Randomize(float chaosLevel) {

            ValueReady = false;
            chaosLevel = chaosLevel.IsValidNumber() ? chaosLevel.Clamp01() * 0.983f : 0.5f;

            bool success = false;
            if(ConfigItem_Base != null) {

                switch(ConfigType) {
                    case ConfigItemType.Bool:
                        this.BoolValueToSet = RandomHelper.RandomBool();
                        success = true;
                        break;
                    case ConfigItemType.Color:
                        this.ColorValueToSet = ColorHelper.GetRandom(true, true, false);
                        success = true;
                        break;
                    case ConfigItemType.Float:
                        this.FloatValueToSet = RandomHelper.RandomFloatInclusive(ConfigItem_Float.Min, ConfigItem_Float.Max);
                        if(IsActiveStateConfig) {
                            // Chaos is mapped from 0..1 onto 0.1..2.1, times 0.15, then clamped to
                            // 0.02..3. For chaos 0.5 (0.4915 after scaling) that gives about 1.08
                            // × 0.15 ≈ 0.16, and the lowfps, ascii and vignette effects then
                            // adjust it further.
                            float probability = (0.15f * chaosLevel.MapAndClamp(0f, 1f, 0.1f, 2.1f)).ClampBetween(0.02f, 3f);
                            if(EffectID.Equals("lowfps")) {
                                FloatValueToSet /= 2f;
                                probability = 0.001f + (probability / 3f);
                            } else if(EffectID == "ascii") {
                                probability = 0.020f + (probability / 3f);
                            } else if(EffectID == "vignette") {
                                probability = 0.010f + (probability / 1.4f);
                            }

                            // If the roll fails the active-state value becomes 0. Results at or
                            // below 0.01 snap to 0 and those up to 0.15 are raised to 0.15, so
                            // small nonzero strengths are avoided.
                            FloatValueToSet = (RandomHelper.RollRandom(probability)) ? FloatValueToSet : 0f;
                            if(FloatValueToSet <= 0.01f) {
                                FloatValueToSet = 0f;
                            } else if(FloatValueToSet <= 0.15f) {
                                FloatValueToSet = 0.15f;
                            }
                        } else {
                            // These three configs get their own random ranges in place of Min..Max
                            // before blending.
                            if(ConfigID.Equals("line_scanner-scan_line_wait_between_scans_secs")) {
                                FloatValueToSet = RandomHelper.RandomFloatInclusive(0.3f, 9.7f);
                            } else if(ConfigID.Equals("vignette-center_x")) {
                                FloatValueToSet = RandomHelper.RandomFloatInclusive(-0.8f, 0.8f);
                            } else if(ConfigID.Equals("vignette-center_y")) {
                                FloatValueToSet = RandomHelper.RandomFloatInclusive(-0.8f, 0.8f);
                            }

                            // Blends toward the default: chaos 0 gives a ratio of 0.5, which is
                            // the midpoint of the default and the random value, and chaos 0.9 or
                            // more gives a ratio near 0.0001, which is almost fully random.
                            float defaultRatio = chaosLevel.MapAndClamp(0f, 0.9f, 0.5f, 0.0001f);
                            FloatValueToSet = (defaultRatio * ConfigItem_Float.Default) + ((1f - defaultRatio) * FloatValueToSet);
                        }

                        success = true;
                        break;
                    case ConfigItemType.Int:
                        this.IntValueToSet = RandomHelper.RandomIntInclusive(ConfigItem_Int.Min, ConfigItem_Int.Max);
                        success = true;
                        break;
                    default:
                        success = false;
                        break;
                }
            }

            this.ValueReady = success;
            this.ShouldBeSet = true;
            return ValueReady;
        }
    }
}
