using System;

/// <summary>
/// The client is requesting a list of available/active post processing effects
/// </summary>
[Serializable]
public class PostProcessingListRequest : IAPIMessage
{
    /// <summary>
    /// The effects and presets arrays each have their own flag, so a request can ask for either
    /// one, both, or neither.
    /// </summary>
    [NonSerialized]
    public const string NAME = "PostProcessingListRequest";

    /// <summary>
    /// Should we fill <see cref="PostProcessingListResponse.postProcessingEffects"/> array with <see cref="PostProcessingListResponse.PostProcessingEffect_API"/>'s of existing effects?
    /// </summary>
    public bool fillPostProcessingEffectsArray = true;

    /// <summary>
    /// Should we fill <see cref="PostProcessingListResponse.postProcessingPresets"/> instead?
    /// </summary>
    public bool fillPostProcessingPresetsArray = false;

    /// <summary>
    /// If this array is null or contains no strings, all possible post processing effects will be returned.
    /// You can include a list of post processing effect IDs with the format "Effects.{id}" where {id} is its effect ID e.g. "MotionBlur", "EdgeCorrection", "HSVFilter", "DropShadow", "ChromaticAberration", "Vignette", "AntiAliasing", "DepthOfField", "LensDistortion", "PixelStretch", "NoisePlusStretch".
    /// For instance, if you want to find out the data associated with the MotionBlur effect, you put in a list with a single value "Effects.MotionBlur"
    /// </summary>
    public System.Collections.Generic.List<string> effectIDFilter;
}
