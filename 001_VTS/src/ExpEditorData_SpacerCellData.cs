/*
 * Gap entry whose height is its Space value, ten by default, and which can keep one expression
 * parameter entry it belongs to through the setter and getter pair.
 */
using UnityEngine;

[System.Serializable]
public class ExpEditorData_SpacerCellData : ExpEditorData
{
    public float Space = 10f;

    public ExpEditorData_HeaderCellData Section;

    private ExpEditorData_ExpressionParameterData parameterThisSpacerBelongsTo;

    public override float GetViewHeight()
    {
        return Space;
    }

    protected override void applyFilter()
    {
        // Every filter pass marks a spacer filtered out, even when the filter text is empty.
        currentlyFilteredOut = true;
    }

    public void SetParamThisBelongsTo(ExpEditorData_ExpressionParameterData expressionDataItem)
    {
        parameterThisSpacerBelongsTo = expressionDataItem;
    }

    public ExpEditorData_ExpressionParameterData GetParamThisBelongsTo()
    {
        return parameterThisSpacerBelongsTo;
    }

    public override bool FolderThisItemIsInMatches()
    {
        return true;
    }

    public override bool FolderThisItemIsInIsOpen()
    {
        return true;
    }
}
