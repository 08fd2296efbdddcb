/*
 * A serializable ParameterOverride that lets post-processing settings hold and override a
 * maskChannelMode value.
 */
using RetroLookPro.Enums;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
public sealed class maskChannelModeParameter : ParameterOverride<maskChannelMode>
{
}
