// Stand-in for the MinMaxSlider UI package, the project's link to its selection window: a notified
// change of a slider set up for a window item is reported to that MultiSelectionWindow.
public partial class MinMaxSlider
{
    partial void ValuesChanged()
    {
        if (multiSelectionItemID == null)
        {
            return;
        }
        var window = GetComponentInParent<MultiSelectionWindow>();
        if (window == null)
        {
            window = FindFirstObjectByType<MultiSelectionWindow>();
        }
        if (window != null)
        {
            window.ItemValueRangeWasChangedCallback(multiSelectionItemID.ToString(), this, values.minValue, values.maxValue);
        }
    }
}
