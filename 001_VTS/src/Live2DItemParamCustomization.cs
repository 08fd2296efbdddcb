/// <summary>
/// Specifies a set of configurable customizations for Live2D items.
/// </summary>
[System.Serializable]
public enum Live2DItemParamCustomization
{
#pragma warning disable CS1591
    /// <summary>
    /// Each member carries Unity's Preserve attribute, which keeps managed code stripping from
    /// removing it. Values are implicit, starting with this member at 0.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    Tracking_ReturnToDefaultWhenNotPinned,
    [UnityEngine.Scripting.Preserve]
    Hotkeys_AllowNormalTriggers,
    [UnityEngine.Scripting.Preserve]
    Physics_WorldSpacePhysics,
    /// <summary>
    /// The angle multiplier and smoothing entries each come as an X, Y, Z triple, while the two
    /// Shift entries cover only X and Y.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    ParamAngleX_Live2D_Multiplier,
    [UnityEngine.Scripting.Preserve]
    ParamAngleY_Live2D_Multiplier,
    [UnityEngine.Scripting.Preserve]
    ParamAngleZ_Live2D_Multiplier,
    [UnityEngine.Scripting.Preserve]
    ParamAngleX_Live2D_Smoothing,
    [UnityEngine.Scripting.Preserve]
    ParamAngleY_Live2D_Smoothing,
    [UnityEngine.Scripting.Preserve]
    ParamAngleZ_Live2D_Smoothing,
    [UnityEngine.Scripting.Preserve]
    Shift_HeadAngleX,
    [UnityEngine.Scripting.Preserve]
    Shift_HeadAngleY,
#pragma warning restore CS1591
}
