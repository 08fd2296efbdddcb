using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;

/// <summary>
/// Cell data for a section header: owns the list of its section's items and the state for its
/// filter highlight, icon and translation status.
/// </summary>
[System.Serializable]
public class ExpEditorData_HeaderCellData : ExpEditorData
{
    public bool Expanded = true;

    public float ExpandTarget = 1.0f;
    public float ExpandState = 1.0f;

    private const int BASE_HEIGHT_HEADER_CELL = 140;

    public VTubeStudioModel Model;
    public string FolderID;
    public string FolderName;
    public string FolderNameOriginal;
    public string DisplayedText;

    public List<ExpEditorData> SectionItems = new List<ExpEditorData>(); // ExpEditorData_ExpressionParameterData and ExpEditorData_SpacerCellData

    public Texture2D HeaderIconTexture;

    public bool IsForcedHiddenByUserConfig;
    public float ExtraHeight;

    public override float GetViewHeight()
    {
        // ExtraHeight is clamped to 0..200, so the header is 140 to 340 units tall; for example,
        // an ExtraHeight of 250 gives 340.
        return BASE_HEIGHT_HEADER_CELL + ExtraHeight.ClampBetween(0.0f, 200.0f);
    }

    protected override void applyFilter()
    {
        if (currentFilter.IsNullOrEmptyOrWhitespace())
        {
            // reset this guy back to original name marking
            DisplayedText = FolderName;
            currentlyFilteredOut = false;
            return;
        }

        string segment1, segment2, segment3;
        // The match is case-insensitive and splits the name into the text before, inside and after
        // the match, so only the matched part gets wrapped in a mark tag.
        bool matchFound = FolderName.TryContainsMatchInsensitive(currentFilter, out segment1, out segment2, out segment3);

        if (matchFound)
        {
            DisplayedText = segment1 + "<mark=#" + Colors.Color.MarkerHighlight_OnWhite_AsStringTMP + ">" + segment2 + "</mark>" + segment3;
        }
        else
        {
            DisplayedText = FolderName;
        }

        // A header whose own name does not match is flagged as filtered out even when its items
        // still match; StillContainsItems answers that separately.
        currentlyFilteredOut = !matchFound;
    }

    /// <summary>
    /// True only when at least one item in the section is not filtered out; an empty section gives
    /// false.
    /// </summary>
    public bool StillContainsItems()
    {
        if (SectionItems.IsEmpty()) return false;

        foreach (ExpEditorData data in SectionItems)
        {
            if (!data.IsFilteredOut()) return true;
        }
        return false;
    }

    // The showAll setting does not have ANY effect on this!
    public override bool FolderThisItemIsInMatches()
    {
        // NOTE: We don't want to hide the entire header cell, because then it would not be possible for the user to unhide the params
        return true;
    }

    // The showAll setting does not have ANY effect on this!
    public override bool FolderThisItemIsInIsOpen()
    {
        return true;
    }

    /// <summary>
    /// Hiding by user config only applies while showAll is off.
    /// </summary>
    public bool FilteredBecauseOfUserSettings()
    {
        return IsForcedHiddenByUserConfig && !showAll;
    }

    public bool HasNoItems()
    {
        return SectionItems == null || SectionItems.Count <= 0;
    }

    /// <summary>
    /// True only when the section is non-empty and every item is an expression parameter that is
    /// either physics or hidden by user config; any other item type makes it false.
    /// </summary>
    public bool OnlyHasPhysicsOrHiddenItems()
    {
        if (SectionItems == null || SectionItems.Count <= 0)
        {
            return false;
        }

        foreach (var item in SectionItems)
        {
            var expParam = item as ExpEditorData_ExpressionParameterData;

            if (expParam != null)
            {
                if (expParam.IsPhysicsParam || expParam.IsForcedHiddenByUserConfig)
                {
                    continue;
                }
                else
                {
                    return false; // one of the items is not hidden nor physics
                }
            }
            else
            {
                return false; // no expression parameter found
            }
        }

        // if we're here, all the items are either PhysicsSettings or are hidden
        return true;
    }
}
