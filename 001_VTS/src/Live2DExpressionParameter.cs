/*
 * Holds one expression parameter's target value and blend mode, copying the parameter's ID and
 * range when constructed.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;


public class Live2DExpressionParameter
{
	public CubismParameter Parameter;
	public string ParameterID;

	public float Min = -1;
	public float Max = 1;

	public float TargetValue;

	public Live2DExpressionParamBlendMode BlendMode;

	private bool isValid = false;

	public Live2DExpressionParameter(CubismParameter parameter, float targetValue, Live2DExpressionParamBlendMode blendMode)
	{
		// A null parameter leaves the defaults (range -1 to 1) and isValid false, so callers
		// should check IsValid.
		if (parameter == null)
		{
			Debug.LogError("[Live2DExpression] Tried to create Live2DExpressionParameter with NULL values.");
			return;
		}

		Parameter = parameter;
		ParameterID = parameter.Id;
		TargetValue = targetValue;

		Min = parameter.MinimumValue;
		Max = parameter.MaximumValue;

		BlendMode = blendMode;

		isValid = Parameter != null && ParameterID != null;
	}

	public bool IsValid()
    {
		return isValid;
    }
}
