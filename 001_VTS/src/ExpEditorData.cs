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

    // Ratio of which localizations are configured for this row (a section: for the params in it)
    private int loc_TotalLangs;
    private int loc_LangsSetUp;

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

    /// <param name="totalLangsConfigured">includes defaults</param>
    public void SetLocalizationButtonDetails(int langsSetUp, int totalLangsConfigured)
    {
        loc_TotalLangs = totalLangsConfigured;
        loc_LangsSetUp = langsSetUp;
    }

    public UIStatus GetLocalizationStatusIndicatorState()
    {
        // With no languages configured the status is Off, which also covers langsSetUp being
        // nonzero.
        if (loc_TotalLangs == 0)
        {
            return UIStatus.Off;
        }

        if (loc_TotalLangs == loc_LangsSetUp)
        {
            return UIStatus.Success;
        }

        // Only reached when some but not all languages are set up, or when none are set up.
        if (loc_LangsSetUp == 0)
        {
            return UIStatus.Failed;
        }

        return UIStatus.Pending;
    }

    public bool GetLocalizationStatusIndicatorVisible()
    {
        return loc_TotalLangs > 0;
    }
}
