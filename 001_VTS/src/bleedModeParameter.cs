/*
 * A serializable ParameterOverride that lets post-processing settings hold and override a
 * BleedMode value.
 */
using System;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
public sealed class bleedModeParameter : ParameterOverride<BleedMode>
{
}
