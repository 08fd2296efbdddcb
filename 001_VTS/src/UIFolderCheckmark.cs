using UnityEngine;
using UnityEngine.UI;

public class UIFolderCheckmark : MonoBehaviour
{
    public RawImage MainFolderImage; // Image of the main folder object. Stores the folder border color.
    public RawImage FolderCheckmarkImage; // Image of the checkmark if the folder is checked.
    public RawImage FolderCrossImage; // Image of the cross if the folder is unchecked.

    public bool ShowCheckmark;
    public bool ShowCross;

    private bool checkmarkState = true; // The state of this UI folder element. True when the checkmark is shown. Default is on.

    /// <summary>
    /// The checkmark and cross appear only when their Show flags allow it. With both flags off the
    /// state is still stored, but nothing is displayed.
    /// </summary>
    public void SetCheckmark(bool newCheckmarkState)
    {
        checkmarkState = newCheckmarkState;
        FolderCheckmarkImage.gameObject.SetActive(newCheckmarkState && ShowCheckmark);
        FolderCrossImage.gameObject.SetActive(!newCheckmarkState && ShowCross);
    }

    public bool GetCheckmarkState()
    {
        return checkmarkState;
    }
}
