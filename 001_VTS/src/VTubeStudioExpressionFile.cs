/*
 * Serializable expression file built from the editor's parameter list. The constructor keeps only
 * parameters that are switched on. For each one it writes the ID and blend mode name and converts
 * the current value according to the blend mode. A null or empty list yields an empty Parameters
 * array. Type and IsModelCustomizationExpression keep their field defaults unless set afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class VTubeStudioExpressionFile
{
    [Serializable]
    public class VTubeStudioSerializableExpressionParameter
    {
        [SerializeField]
        public string Id;

        [SerializeField]
        public float Value;

        /// <summary>
        /// This is only a default; the constructor overwrites it with the enum name for each entry
        /// it creates.
        /// </summary>
        [SerializeField]
        public string Blend = "Add";
    }

    [SerializeField]
    public bool IsModelCustomizationExpression = false;

    [SerializeField]
    public VTubeStudioSerializableExpressionParameter[] Parameters;

    [SerializeField]
    public string Type = "Live2D Expression";

    public VTubeStudioExpressionFile(List<ExpEditorData_ExpressionParameterData> expressionParameters)
    {
        if (expressionParameters == null || expressionParameters.Count == 0)
        {
            Parameters = Array.Empty<VTubeStudioSerializableExpressionParameter>();
            return;
        }

        var enabledCount = expressionParameters.Count((ExpEditorData_ExpressionParameterData param) => param.IsOn);
        var index = 0;

        // The array is sized by the same IsOn filter the loop uses, so index fills it exactly.
        Parameters = new VTubeStudioSerializableExpressionParameter[enabledCount];

        foreach (var item in expressionParameters.Where((ExpEditorData_ExpressionParameterData param) => param.IsOn))
        {
            Parameters[index] = new VTubeStudioSerializableExpressionParameter();
            Parameters[index].Id = item.ParamID;
                var blend = item.BlendMode;
            Parameters[index].Blend = blend.ToString();

            // it should be saved converted, so it matches how VTS saves their expression files
            if (blend == Live2DExpressionParamBlendMode.Add || blend == Live2DExpressionParamBlendMode.Overwrite)
            {
                // Add and Overwrite store the offset from the Live2D default: a current value of
                // 0.8 with a default of 0.3 stores 0.5.
                Parameters[index].Value = (item.CurrentValue - item.Live2DParameter.DefaultValue);
            }
            else if (blend == Live2DExpressionParamBlendMode.Multiply)
            {
                // Multiply and VTS_Add both store the current value unchanged.
                Parameters[index].Value = item.CurrentValue;
            }
            else if (blend == Live2DExpressionParamBlendMode.VTS_Add)
            {
                Parameters[index].Value = item.CurrentValue;
            }
            index++;
        }
    }
}
