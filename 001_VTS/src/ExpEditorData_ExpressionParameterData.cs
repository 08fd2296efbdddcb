using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Live2D.Cubism.Core;

/// <summary>
/// Cell data for one model parameter in the expression editor: whether it is part of the expression, its value and
/// blend mode (with the last value used in each mode), and how it shows under the current filter.
/// </summary>
[System.Serializable]
public class ExpEditorData_ExpressionParameterData : ExpEditorData
{
    public const float COLLAPSED_HEIGHT = 110f;
    public const float EXPANDED_HEIGHT = 250f;

    public VTubeStudioModel Model;
    public CubismParameter Live2DParameter;
    public EnhancedScroller.Tween.TweenType OpenCloseTweenType;

    public string ParamName;
    public string ParamNameOriginal;
    public string ParamID;
    public string DisplayedParamName;
    public string DisplayedParamID;

    public bool IsOn;
    public bool WasInitiallyOn;
    public bool BringToTopWhenShowingActiveAtTop;
    public bool IsPhysicsParam;
    public bool IsForcedHiddenByUserConfig;

    public float CurrentValue;
    public Live2DExpressionParamBlendMode BlendMode;
    public Dictionary<Live2DExpressionParamBlendMode, float> ValueCachePerBlendMode = new Dictionary<Live2DExpressionParamBlendMode, float>();

    public ExpEditorData_HeaderCellData Section;
    public ExpEditorData_SpacerCellData SpacerAfterItem;

    public float CollapsedSize
    {
        get { return COLLAPSED_HEIGHT; }
    }

    public float ExpandedSize
    {
        get { return EXPANDED_HEIGHT; }
    }

    public float SizeDifferenceExpandedCollapsed
    {
        get { return ExpandedSize - CollapsedSize; }
    }

    public override float GetViewHeight()
    {
        return IsOn ? ExpandedSize : CollapsedSize;
    }

    public bool IsInFolder()
    {
        return Section != null;
    }

    public override bool FolderThisItemIsInMatches()
    {
        return Section == null || !Section.IsFilteredOut();
    }

    public override bool FolderThisItemIsInIsOpen()
    {
        return Section == null || Section.Expanded;
    }

    /// <summary>
    /// Physics parameters and parameters the user hid show only while showAll is on.
    /// </summary>
    public bool FilteredBecauseOfPhysicsOrUserSettings()
    {
        return (IsPhysicsParam || IsForcedHiddenByUserConfig) && !showAll;
    }

    public bool ShouldShowParameterID()
    {
        return !string.Equals(ParamName, ParamID);
    }

    public override void SetActiveAtTop(bool activeAtTop)
    {
        base.SetActiveAtTop(activeAtTop);
        BringToTopWhenShowingActiveAtTop = activeAtTop && IsOn;
    }

    /// <summary>
    /// The name or the ID may match the filter (case-insensitive); the matched part is marked.
    /// </summary>
    protected override void applyFilter()
    {
        DisplayedParamName = ParamName;
        DisplayedParamID = ParamID;
        if (currentFilter.IsNullOrEmptyOrWhitespace())
        {
            currentlyFilteredOut = FilteredBecauseOfPhysicsOrUserSettings();
            return;
        }

        string mark = "<mark=#" + Colors.Color.MarkerHighlight_OnWhite_AsStringTMP + ">";
        bool nameMatches = (ParamName ?? string.Empty).TryContainsMatchInsensitive(currentFilter, out string n1, out string n2, out string n3);
        bool idMatches = (ParamID ?? string.Empty).TryContainsMatchInsensitive(currentFilter, out string i1, out string i2, out string i3);
        if (nameMatches)
        {
            DisplayedParamName = n1 + mark + n2 + "</mark>" + n3;
        }

        if (idMatches)
        {
            DisplayedParamID = i1 + mark + i2 + "</mark>" + i3;
        }

        currentlyFilteredOut = !(nameMatches || idMatches) || FilteredBecauseOfPhysicsOrUserSettings();
    }

    public float GetDefaultForCurrentBlendMode()
    {
        switch (BlendMode)
        {
            case Live2DExpressionParamBlendMode.Multiply:
                return 1f;
            case Live2DExpressionParamBlendMode.VTS_Add:
                return 0f;
            default:
                return Live2DParameter.DefaultValue;
        }
    }

    /// <summary>
    /// Add and Overwrite use the parameter's range; Multiply 0 to 2; VTS_Add plus/minus the larger end of the range.
    /// </summary>
    public float GetMinOrMaxForCurrentBlendMode(MinOrMax minOrMax)
    {
        switch (BlendMode)
        {
            case Live2DExpressionParamBlendMode.Multiply:
                return minOrMax == MinOrMax.Min ? 0f : 2f;
            case Live2DExpressionParamBlendMode.VTS_Add:
                float range = UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(Live2DParameter.MinimumValue), UnityEngine.Mathf.Abs(Live2DParameter.MaximumValue));
                return minOrMax == MinOrMax.Min ? -range : range;
            default:
                return minOrMax == MinOrMax.Min ? Live2DParameter.MinimumValue : Live2DParameter.MaximumValue;
        }
    }

    /// <summary>
    /// Shows the edited value on the model as the saved expression would set it.
    /// </summary>
    public void ApplyValueToLive2DParameterIfOn()
    {
        if (!IsOn || Model == null || Live2DParameter == null)
        {
            return;
        }

        float value;
        switch (BlendMode)
        {
            case Live2DExpressionParamBlendMode.Multiply:
                value = Live2DParameter.DefaultValue * CurrentValue;
                break;
            case Live2DExpressionParamBlendMode.VTS_Add:
                value = Live2DParameter.DefaultValue + CurrentValue;
                break;
            default:
                value = CurrentValue;
                break;
        }

        Model.SetLive2DParam(Live2DParameter, value.ClampBetween(Live2DParameter.MinimumValue, Live2DParameter.MaximumValue));
    }
}
