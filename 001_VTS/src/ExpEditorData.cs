/// <summary>
/// One row of the expression editor's list (parameter, section header, spacer or the decoration at the end):
/// its height, whether the current filter hides it, and whether its localization button shows.
/// </summary>
[System.Serializable]
public abstract class ExpEditorData
{
    public ExpEditorDataType DataType;

    protected string currentFilter = string.Empty;
    protected bool currentlyFilteredOut;
    protected bool showAll;
    protected bool activeAtTop;
    private bool localizationButtonVisible;

    public abstract float GetViewHeight();

    protected abstract void applyFilter();

    public abstract bool FolderThisItemIsInMatches();

    public abstract bool FolderThisItemIsInIsOpen();

    public void SetFilter(string filter, bool showAll)
    {
        currentFilter = filter ?? string.Empty;
        this.showAll = showAll;
        applyFilter();
    }

    public void ReApplyCurrentFilter()
    {
        applyFilter();
    }

    public bool IsFilteredOut()
    {
        return currentlyFilteredOut;
    }

    public virtual void SetActiveAtTop(bool activeAtTop)
    {
        this.activeAtTop = activeAtTop;
    }

    public void SetLocalizationButtonVisible(bool visible)
    {
        localizationButtonVisible = visible;
    }

    public bool GetLocalizationButtonVisible()
    {
        return localizationButtonVisible;
    }
}
