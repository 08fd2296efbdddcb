/*
 * Answers an API request for the list of post-processing effects. It validates and normalizes an
 * optional effect-ID filter, then walks the controller's current per-effect config lists and
 * builds one API entry for each matching effect. It then adds before/after-filter counts, the
 * preset names and the active preset before sending the response to the session. Preset names are
 * served from a static cache that is re-read only while PostProcessingPresetUpdateRequired is set,
 * and a repeating timer started in InitializeInternal sets that flag again. InitializeInternal
 * must run before ExecuteInternal because it stores the controller and UI card that
 * ExecuteInternal uses, and the static ID helpers are shared with the update executor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using System.Linq;

public class Executor_PostProcessingListRequest : IAPIRequestExecutor<PostProcessingListRequest> {

    /// <summary>
    /// Static so that every instance shares it: it is cleared when preset names are fetched and set
    /// again by the repeating timer, so names are re-read at most once per timer period.
    /// </summary>
    public static bool PostProcessingPresetUpdateRequired = true;
    /// <summary>
    /// Last fetched preset names, returned as a copy while PostProcessingPresetUpdateRequired is
    /// false.
    /// </summary>
    private static List<string> postProcessingPresetCache = new List<string>();

    private const int FILTER_MAX_COUNT = 512;
    private const int FILTER_MAX_STRING_LEN = 64;

    private const int POST_PROCESSING_PRESET_CACHE_VALID_TIME_SECONDS = 60;

    private PostProcessingController postProcessingController;
    private PostProcessingUICard postProcessingUI;

    protected override void ExecuteInternal(APIBaseMessage<PostProcessingListRequest> payload) {

        APIBaseMessage<PostProcessingListResponse> returnPayload = VTubeStudioAPI.GetBasicResponse<PostProcessingListResponse>(payload.websocketSessionID, payload.requestID, "PostProcessingListResponse");
        returnPayload.data = new PostProcessingListResponse();

        PostProcessingEffectState state = postProcessingController.API_GetEffectState();
        returnPayload.data.postProcessingSupported = PlatformHelper.SupportsPostProcessing;
        returnPayload.data.postProcessingActive = postProcessingController.GetActive();

        bool restrictedSanityCheck = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS;
        returnPayload.data.restrictedEffectsAllowed = restrictedSanityCheck;

        returnPayload.data.postProcessingEffects = new List<PostProcessingListResponse.PostProcessingEffect_API>();
        List<ConfigItemList> configs = state.CurrentConfigs;

        bool filterOk = true;
        List<string> useEffectIDs = new List<string>();

        if(payload.data.effectIDFilter != null && payload.data.effectIDFilter.Count > 0) {
            foreach(string filterKey in payload.data.effectIDFilter) {
                // The list size does not change inside the loop, so a filter with more than 512
                // entries fails on its first pass before anything is added.
                if(payload.data.effectIDFilter.Count > FILTER_MAX_COUNT) {
                    filterOk = false;
                    break;
                }

                // Null keys are skipped quietly and keys that normalize to nothing are dropped,
                // but a single key over 64 characters rejects the whole request.
                if(filterKey != null) {
                    if(filterKey.Length <= FILTER_MAX_STRING_LEN) {
                        string normalized = LowercaseNoSpecialChars(filterKey);
                        if(!string.IsNullOrEmpty(normalized)) {
                            useEffectIDs.Add(normalized);
                        }
                    } else {
                        filterOk = false;
                        break;
                    }
                }
            }
        }

        if(!filterOk) {
            VTubeStudioAPI.SendError(payload, ErrorID.PostProcessingListReqestInvalidFilter, "Filter array too long or broken.");
            return;
        }


        int createdEffectObjects = 0;
        int createdConfigObjects = 0;

        int totalBeforeFilterEffects = (configs == null ? 0 : configs.Count);
        // The effect count of zero also covers a null configs list, so Sum is never called on
        // null.
        int totalBeforeFilterConfigs = (totalBeforeFilterEffects == 0 ? 0 : configs.Sum((configsForOneEffect) => configsForOneEffect.GetConfigItemCount()));

        if (configs != null) {
            foreach (ConfigItemList config in configs) {
                // When the client does not ask for the effects array, the loop stops at once: the
                // array stays empty and the after-filter counts are 0, while the before-filter
                // counts are still reported.
                if(!payload.data.fillPostProcessingEffectsArray) {
                    break;
                }

                string enumStyleId = GetAPIEnum(config.ID);
                // Filter entries went through LowercaseNoSpecialChars, so they are compared
                // against this lowercased enum form with its dashes removed.
                string lower = StringHelper.TrimAndLower(enumStyleId.Replace("-", ""));

                // An empty filter list means no filtering, so every effect is included.
                if(useEffectIDs.Count <= 0 || useEffectIDs.Contains(lower)) {

                    PostProcessingListResponse.PostProcessingEffect_API ppEffect = new PostProcessingListResponse.PostProcessingEffect_API();

                    ppEffect.effectIsActive = config.EntityConfiguredByThisConfigList.GetActive() > 0f;
                    ppEffect.configEntries = config.SerializeList_API();
                    ppEffect.internalID = config.ID;
                    ppEffect.enumID = enumStyleId;

                    ppEffect.effectIsRestricted = config.IsRestricted;
                    // The non-greedy pattern removes every <...> tag from the name, and an empty
                    // or whitespace result falls back to the placeholder text.
                    ppEffect.explanation = config.Name == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(config.Name, @"<.*?>", string.Empty);
                    if(ppEffect.explanation == null || StringHelper.IsNullOrEmptyOrWhitespace(ppEffect.explanation)) {
                        ppEffect.explanation = "Localization not found.";
                    }

                    returnPayload.data.postProcessingEffects.Add(ppEffect);
                    createdEffectObjects++;
                    createdConfigObjects += ppEffect.configEntries.Count;
                }
            }
        }

        returnPayload.data.effectCountBeforeFilter = totalBeforeFilterEffects;
        returnPayload.data.configCountBeforeFilter = totalBeforeFilterConfigs;
        returnPayload.data.effectCountAfterFilter = createdEffectObjects;
        returnPayload.data.configCountAfterFilter = createdConfigObjects;

        returnPayload.data.activeEffectCount = postProcessingController.GetNumEffectsOn();

        // This is true only when the controller currently allows config changes and the platform
        // supports post-processing.
        returnPayload.data.canSendPostProcessingUpdateRequestRightNow = postProcessingController.CanChangePostProcessingConfigsRightNow() && returnPayload.data.postProcessingSupported;

        if(payload.data.fillPostProcessingPresetsArray) {
            returnPayload.data.postProcessingPresets = null;

            try {
                // The flag is cleared before the fetch. If GetAllPresetNames throws, the catch
                // empties the cache and later requests get an empty list until the timer sets the
                // flag again.
                if(PostProcessingPresetUpdateRequired) {
                    PostProcessingPresetUpdateRequired = false;
                    returnPayload.data.postProcessingPresets = postProcessingUI.GetAllPresetNames(true);
                    postProcessingPresetCache.Clear();
                    if(returnPayload.data.postProcessingPresets != null) {
                        postProcessingPresetCache = returnPayload.data.postProcessingPresets.ToList();
                    }
                } else {
                    returnPayload.data.postProcessingPresets = postProcessingPresetCache.ToList();
                }
            } catch {
                postProcessingPresetCache.Clear();
                returnPayload.data.postProcessingPresets = null;
            }
        }
        
        // This runs even when presets were not requested, so the response always carries a list
        // and presetCount is then 0.
        if(returnPayload.data.postProcessingPresets == null) {
            returnPayload.data.postProcessingPresets = new List<string>();
        }

        returnPayload.data.presetCount = returnPayload.data.postProcessingPresets.Count;
        returnPayload.data.presetIsActive = true;

        returnPayload.data.activePreset = postProcessingUI.GetCurrentPreset();
        // A null or whitespace preset name is reported as no active preset, with an empty string.
        if(returnPayload.data.activePreset == null || returnPayload.data.activePreset.IsNullOrEmptyOrWhitespace()) {
            returnPayload.data.presetIsActive = false;
            returnPayload.data.activePreset = string.Empty;
        }

        VTubeStudioAPI.sendToSession(returnPayload);
    }

    /// <summary>
    /// Splits on '-' into groups and each group on '_'. Every piece goes through
    /// FirstLetterUppercase and the pieces are concatenated, with "_" appended after each '-'
    /// group. For "vignette-center_x" the result is the converted "vignette", then "_", then the
    /// converted "center" and "x" joined with nothing between them. The trailing "_" is then
    /// removed, and null, empty or whitespace input gives an empty string.
    /// </summary>
    public static string GetAPIEnum(string input) {
        if(input == null || input.IsNullOrEmptyOrWhitespace()) {
            return string.Empty;
        }

        string result = "";
        string[] parts = input.Split('-');
        foreach(string part in parts) {
            string[] subparts = part.Split('_');
            foreach(string subpart in subparts) {
                result += subpart.FirstLetterUppercase();
            }
            result += "_";
        }

        int length = result.Length;
        if(length > 0) {
            return result.Remove(length - 1);
        } else {
            return string.Empty;
        }
    }

    /// <summary>
    /// Produces the lookup key that both executors use: '-', '_', ' ', '.' and ',' are removed
    /// before TrimAndLower. For example "Vignette-Center_X" becomes "VignetteCenterX" before
    /// TrimAndLower runs, so different spellings map to one key.
    /// </summary>
    public static string LowercaseNoSpecialChars(string input) {
        if(input == null || input.IsNullOrEmptyOrWhitespace()) {
            return string.Empty;
        }
        return input.Replace("-", "").Replace("_", "").Replace(" ", "").Replace(".", "").Replace(",", "").TrimAndLower();
    }

    protected override bool InitializeInternal() {
        postProcessingController = PostProcessingController.Instance();
        postProcessingUI = PostProcessingUICard.Instance();

        // Unity's InvokeRepeating finds the method by its string name, with the first call after
        // 10 seconds and then every 60 seconds, so renaming invalidatePostProcessingPresetCache
        // would stop the cache refresh without any compile error.
        InvokeRepeating("invalidatePostProcessingPresetCache", 10f, POST_PROCESSING_PRESET_CACHE_VALID_TIME_SECONDS);

        // Initialization reports failure if either singleton is missing.
        return postProcessingController != null && postProcessingUI != null;
    }

    private void invalidatePostProcessingPresetCache() {
        PostProcessingPresetUpdateRequired = true;
    }

    protected override string GetExecutorRequestName() {
        return "PostProcessingListRequest";
    }
}
