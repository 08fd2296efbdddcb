/// <summary>
/// Scroller cell that only sets its minimum layout height from the bound data's view height, kept
/// between 1 and 300 by ClampBetween.
/// </summary>
public class SpacerView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
	const int SPACER_MIN_HEIGHT = 1;
	const int SPACER_MAX_HEIGHT = 300;

    public UnityEngine.UI.LayoutElement ItemLayoutElement;

    ExpEditorData_SpacerCellData data;

    public void SetData(ExpEditorData_SpacerCellData data, int dataIndex)
    {
        this.data = data;
        this.dataIndex = dataIndex;

        ItemLayoutElement.minHeight = data.GetViewHeight().ClampBetween(SPACER_MIN_HEIGHT, SPACER_MAX_HEIGHT);
    }
}
