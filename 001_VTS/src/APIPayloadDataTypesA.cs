using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// API Messages for Post Processing and Scene Color Overlay
///
/// - PostProcessingUpdateRequest
/// - PostProcessingUpdateResponse
/// - SceneColorOverlayInfoRequest
/// - SceneColorOverlayInfoResponse
/// </summary>

/// <summary>
/// Load / change post processing preset or update values of currently loaded preset.
/// </summary>
[Serializable]
public class PostProcessingUpdateRequest : IAPIMessage
{

    /// <summary>
    /// Const fields are static, so they never appear in a serialized message; the attribute has no
    /// effect on them.
    /// </summary>
    [NonSerialized]
    public const string NAME = "PostProcessingUpdateRequest";


    [Serializable]
    public class PostProcessingAPIUpdate
    {
        // Which key from config to change.
        public string configID = String.Empty;
        // New value from Config
        public string configValue = String.Empty;
    }

    /// <summary>
    /// Activate Post Processing overall?
    /// </summary>
    public bool postProcessingOn = false;

    /// <summary>
    /// Set a pre-defined preset.
    /// </summary>
    public bool setPostProcessingPreset = false;

    /// <summary>
    /// Which preset to load?
    /// </summary>
    public string presetToSet = String.Empty;

    /// <summary>
    /// When a preset is loaded, values not defined by that preset are reset to defaults unless this
    /// is false.
    /// </summary>
    public bool setAllOtherValuesToDefault = true;

    /// <summary>
    /// Seconds over which the post-processing change fades in; default is one second.
    /// </summary>
    public float postProcessingFadeTime = 1.0f;


    /// <summary>
    /// Set values directly or randomize all, weighted by the chaos level.
    /// </summary>
    public bool setPostProcessingValues = false;
    /// <summary>
    /// Marks that the update touches effects listed as restricted.
    /// </summary>
    public bool usingRestrictedEffects = false;
    public bool randomizeAll = false;
    /// <summary>
    /// Weight of randomization when randomizeAll is set; the default 0.5 sits halfway through the
    /// chaos range.
    /// </summary>
    public float randomizeAllChaosLevel = 0.5f;
    /// <summary>
    /// Each entry pairs a config key with its new value as a string; empty list means no direct
    /// value changes.
    /// </summary>
    public List<PostProcessingAPIUpdate> postProcessingValues = new List<PostProcessingAPIUpdate>();
}


/// <summary>
/// Response: Changes to post processing have been made!
/// </summary>
[Serializable]
public class PostProcessingUpdateResponse : IAPIMessage
{

    [NonSerialized]
    public const string NAME = "PostProcessingUpdateResponse";


    // Information on whether global post processing is on or off
    public bool postProcessingActive = false;
    // Information on whether a preset is active and which one.
    public bool presetIsActive = false;
    /// <summary>
    /// Meaningful only while presetIsActive is true; otherwise stays empty.
    /// </summary>
    public string activePreset = string.Empty;

    // How many effects are active?
    public int activeEffectCount = 0;
}




/// <summary>
/// Request the current status of the scene color overlay.
/// </summary>
[Serializable]
public class SceneColorOverlayInfoRequest : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "SceneColorOverlayInfoRequest";
}

[Serializable]
// Response to: "SceneColorOverlayInfoRequest"
public class SceneColorOverlayInfoResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "SceneColorOverlayInfoResponse";

    /// <summary>
    /// Color and on-state of one horizontal third of the captured screen.
    /// </summary>
    [Serializable]
    public class ScreenSliceColor
    {
        public bool active = false;
        public int colorR = 0;
        public int colorG = 0;
        public int colorB = 0;
    }

    // is scene color overlay on?
    public bool active = false;

    /// <summary>
    /// Whether items are tinted by the overlay as well as the model.
    /// </summary>
    public bool itemsIncluded = false;

    // is a special window capture mode active
    public bool isWindowCapture = false;

    public int baseBrightness = 0;
    public int colorBoost = 0;
    public int smoothing = 0;

    /// <summary>
    /// Overlay color currently applied, one int per channel.
    /// </summary>
    public int colorOverlayR = 0;
    public int colorOverlayG = 0;
    public int colorOverlayB = 0;

    /// <summary>
    /// Average color sampled from the capture source, one int per channel.
    /// </summary>
    public int colorAvgR = 0;
    public int colorAvgG = 0;
    public int colorAvgB = 0;

    /// <summary>
    /// Left, middle and right slices stay null unless assigned before serialization.
    /// </summary>
    public ScreenSliceColor leftCapturePart;
    public ScreenSliceColor middleCapturePart;
    public ScreenSliceColor rightCapturePart;
}
