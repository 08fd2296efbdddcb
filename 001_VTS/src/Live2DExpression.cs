/*
 * Describes one expression loaded from an exp3 JSON and resolves its parameter entries against a
 * loaded model. SyncParamsWithModel maps each JSON parameter ID to a model parameter, reads its
 * blend mode, turns the JSON value into a stored value whose meaning depends on that mode, and
 * keeps the entries that pass validation. The other fields are state and settings stored on the
 * expression.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using UnityEngine;

public class Live2DExpression
{
    public const string LOG_TAG = "[Live2DExpression]";

    public string name;
    public string lastSetByAPI = string.Empty;
    public string fullFilePathIncludingName;

    public CubismExp3Json expressionJson;
    public Dictionary<CubismParameter, Live2DExpressionParameter> expressionData;

    public VTubeStudioModel model;
    
    public float fadeSpeed = 0.25f;

    public bool active;
    public bool saveable;
    public bool isModelCustomizationExpression;

    public Live2DExpression(string name, CubismExp3Json expressionJson)
    {
        this.name = name;
        this.expressionJson = expressionJson;

        this.active = false;
    }

    /// <summary>
    /// Rebuilds expressionData from scratch on each call. With null JSON or a null model, the error
    /// is logged and the earlier data is kept.
    /// </summary>
    public void SyncParamsWithModel(VTubeStudioModel vtsModel)
    {
        if (expressionJson == null || vtsModel == null)
        {
            Debug.LogError($"{LOG_TAG} Expression data or model null.");
            return;
        }

        expressionData = new Dictionary<CubismParameter, Live2DExpressionParameter>();

        foreach (var parameter in expressionJson.Parameters)
        {
            var blendMode = GetExpParamBlendMode(parameter.Blend);

            CubismParameter param;
            // JSON IDs that are not on the model are skipped silently.
            if (vtsModel.NamedParams.TryGetValue(parameter.Id, out param))
            {
                float value = 0f;

                if (blendMode == Live2DExpressionParamBlendMode.Add
                    || blendMode == Live2DExpressionParamBlendMode.Overwrite)
                {
                    // Add and Overwrite store an absolute target: default plus offset, clamped to
                    // the range. Example: default 0, range -1..1 and value 1.5 store 1.
                    value = param.DefaultValue + parameter.Value;
                    value = value.ClampBetween(param.MinimumValue, param.MaximumValue);
                }
                else if (blendMode == Live2DExpressionParamBlendMode.Multiply)
                {
                    // Multiply stores the raw factor, limited to ±100.
                    value = parameter.Value.ClampBetween(-100f, 100f);
                }
                else if (blendMode == Live2DExpressionParamBlendMode.VTS_Add)
                {
                    // VTS_Add uses a symmetric bound from the larger magnitude. Example: range
                    // -30..10 limits the value to ±30.
                    var vtsParamMax = Mathf.Max(
                        Mathf.Abs(param.MinimumValue), 
                        Mathf.Abs(param.MaximumValue));

                    value = parameter.Value.ClampBetween(-vtsParamMax, vtsParamMax);
                }

                var expParam = new Live2DExpressionParameter(param, value, blendMode);
                // Entries failing IsValid are dropped. A JSON that lists one ID twice makes
                // Dictionary.Add throw.
                if (expParam != null && expParam.IsValid())
                {
                    expressionData.Add(param, expParam);
                }
            }
        }
    }

    private Live2DExpressionParamBlendMode GetExpParamBlendMode(string blendModeString)
    {
        // A missing blend string becomes empty and so falls to the default case, Add.
        if (blendModeString == null)
            blendModeString = string.Empty;

        // Matching ignores case, and several spellings map to Multiply. Unknown strings become
        // Add.
        blendModeString = blendModeString.ToLowerInvariant();
        switch (blendModeString)
        {
            case "add": return Live2DExpressionParamBlendMode.Add;
            case "overwrite": return Live2DExpressionParamBlendMode.Overwrite;
            case "multiply": return Live2DExpressionParamBlendMode.Multiply;
            case "mult": return Live2DExpressionParamBlendMode.Multiply;
            case "vts_mult": return Live2DExpressionParamBlendMode.Multiply;
            case "vts_multiply": return Live2DExpressionParamBlendMode.Multiply;
            case "vts_add": return Live2DExpressionParamBlendMode.VTS_Add;
            default: return Live2DExpressionParamBlendMode.Add;
        }
    }
}
