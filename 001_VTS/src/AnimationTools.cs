using System.Collections.Generic;
using Live2D.Cubism.Core;

/// <summary>
/// Helpers for Live2D animations of a model.
/// </summary>
public static class AnimationTools
{
    /// <summary>
    /// The model's parameters that the animation has a curve for (part opacity curves are not parameters).
    /// </summary>
    public static HashSet<CubismParameter> GetAllParams(Live2DAnimation animation, VTubeStudioModel vtsModel)
    {
        HashSet<CubismParameter> parameters = new HashSet<CubismParameter>();
        if (animation == null || animation.data == null || vtsModel == null || vtsModel.NamedParams == null)
        {
            return parameters;
        }

        for (int i = 0; i < animation.data.ParameterIds.Length; i++)
        {
            bool isPartCurve = i < animation.data.IsPartOpacityCurve.Length && animation.data.IsPartOpacityCurve[i];
            if (!isPartCurve && vtsModel.NamedParams.TryGetValue(animation.data.ParameterIds[i], out CubismParameter parameter))
            {
                parameters.Add(parameter);
            }
        }

        return parameters;
    }
}
