/*
 * Fixed-height list entry of 556.92 units that never filters itself out and always reports its
 * folder as matching and open, so it stays shown under any filter.
 */
using UnityEngine;

[System.Serializable]
public class ExpEditorData_RatCellData : ExpEditorData
{
    public bool AnimationStarted;

    public int AnimationHash;
    public float AnimationTime;

    public override float GetViewHeight()
    {
        return 556.92f;
    }

    protected override void applyFilter()
    {
        currentlyFilteredOut = false;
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
