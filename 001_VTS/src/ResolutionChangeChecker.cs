/*
 * Detects screen size changes by polling. Each check compares Screen.width and height with the
 * values stored by the previous check or by InitWithCurrentResolution.
 */
using UnityEngine;

public class ResolutionChangeChecker
{
    /// <summary>
    /// int.MinValue makes the first check report a change if InitWithCurrentResolution was never
    /// called.
    /// </summary>
    private int currentResWidth = int.MinValue;
    private int currentResHeight = int.MinValue;

    private bool changedSinceLastUpdate = false;

    public void InitWithCurrentResolution()
    {
        currentResWidth = Screen.width;
        currentResHeight = Screen.height;
        changedSinceLastUpdate = false;
    }

    public bool updateResAndCheckIfChangedSinceLastCheck()
    {
        int newWidth = Screen.width;
        int newHeight = Screen.height;

        changedSinceLastUpdate = (newWidth != currentResWidth) || (newHeight != currentResHeight);

        currentResWidth = newWidth;
        currentResHeight = newHeight;

        return changedSinceLastUpdate;
    }
}
