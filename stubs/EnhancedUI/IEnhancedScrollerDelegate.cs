// Stand-in for EnhancedScroller's IEnhancedScrollerDelegate (EnhancedUI.EnhancedScroller): what the
// scroller asks its owner for: the cell count, each cell's size and each shown cell's view.
namespace EnhancedUI.EnhancedScroller
{
    public partial interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
