using System;
using UnityEngine;

/// <summary>
/// The Server is returning some info about the list of available/active post processing effects
/// </summary>
[Serializable]
public class PostProcessingListResponse : IAPIMessage
{
    /// <summary>
    /// The before and after filter counts let a client see how much its effectIDFilter removed.
    /// </summary>
    [NonSerialized]
    public const string NAME = "PostProcessingListResponse";

    [Serializable]
    public class PostProcessingEffect_API
    {
        public bool effectIsActive;
        public bool effectIsRestricted;

        /// <summary>
        /// Each entry uses the field group that matches its type string. The other groups keep
        /// their defaults.
        /// </summary>
        public System.Collections.Generic.List<PostProcessingConfigEntry_API> configEntries;

        public string internalID = string.Empty;
        public string enumID = string.Empty;
        public string explanation = string.Empty;
    }

    /// <summary>
    /// One entry type covers the float, int, bool, color, string and scene item kinds. The string
    /// fields default to empty rather than null.
    /// </summary>
    [Serializable]
    public class PostProcessingConfigEntry_API
    {
        // if true, this entry will determine if the other 
        // entries of the same enumID will be considered 
        // or not, based on if THIS entry is active or not
        public bool activationConfig;

        // float entry
        public float floatValue;
        /// <summary>
        /// These are meaningful only for float entries.
        /// </summary>
        public float floatMin;
        public float floatMax;
        public float floatDefault;

        // int entry
        public int intValue;
        /// <summary>
        /// These are meaningful only for int entries.
        /// </summary>
        public int intMin;
        public int intMax;
        public int intDefault;

        // color entry
        public bool colorHasAlpha;

        // bool entry
        public bool boolValue;
        public bool boolDefault;

        public string internalID = string.Empty;
        public string enumID = string.Empty;
        public string explanation = string.Empty;
        public string type = string.Empty;
        /// <summary>
        /// Colors are carried as strings.
        /// </summary>
        public string colorValue = string.Empty;
        public string colorDefault = string.Empty;
        public string stringValue = string.Empty;
        public string stringDefault = string.Empty;
        /// <summary>
        /// Scene item values are carried as strings.
        /// </summary>
        public string sceneItemValue = string.Empty;
        public string sceneItemDefault = string.Empty;
    }


    public bool postProcessingSupported;
    public bool postProcessingActive;
    /// <summary>
    /// When this is false, an update request sent now should not be expected to apply.
    /// </summary>
    public bool canSendPostProcessingUpdateRequestRightNow;
    public bool restrictedEffectsAllowed;

    public System.Collections.Generic.List<PostProcessingEffect_API> postProcessingEffects;
    /// <summary>
    /// This is filled only when fillPostProcessingPresetsArray was set.
    /// </summary>
    public System.Collections.Generic.List<string> postProcessingPresets;

    // Preset stuff
    public bool presetIsActive;
    /// <summary>
    /// activePreset is meaningful only when presetIsActive is true.
    /// </summary>
    public string activePreset = string.Empty;
    public int presetCount;
    public int activeEffectCount;

    // What was count before filtering was applied (if any filter was applied)
    public int effectCountBeforeFilter;
    /// <summary>
    /// This equals the count after filtering when no filter was given.
    /// </summary>
    public int configCountBeforeFilter;

    public int effectCountAfterFilter;
    public int configCountAfterFilter;
}
