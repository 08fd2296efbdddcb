/*
 * Offers a single yes/no confirmation dialog on top of the shared ItemSelectionWindow. Ask stores
 * the caller's callback and opens the window under a fixed event ID. When OnItemSelectionEventOver
 * receives that ID, the callback gets Yes on success and No otherwise, and is then cleared. Ask
 * refuses while the window is already open, so only one question is pending at a time.
 */
using UnityEngine;

public class YesNo : SingletonMonoBehaviour<YesNo>
{
    private const string LOG_TAG = "[YesNoDialog]";

    private const string defaultTextID_Yes = "general_yes";
    private const string defaultTextID_No = "general_no";

    private ItemSelectionWindow selectionWindow;
    private System.Action<YesNoResult> currentResultCallback;

    /// <summary>
    /// This fixed event ID tells this dialog's results apart from other uses of the selection
    /// window.
    /// </summary>
    private string yesNoSelectionEventID = ItemSelectionWindow.EventID("YesNoWindow_Selected");
    private string defaultText_Text = "Are you sure?";
    
    void Awake()
    {
        InitializeSingleton(this);
    }

	void Start()
    {
        // Localized default question, used when Ask is given no text.
        defaultText_Text = L.GetString("general_are_you_sure_q");
        selectionWindow = ItemSelectionWindow.Instance();
	}

    public bool Ask(System.Action<YesNoResult> resultCallback, string askText = null, string yesTextID = null, string noTextID = null, string helpText = null, string helpLink = null, ItemSelectionWindow.ItemSelectionGenericToggleInfo toggleInfo = null)
    {
        if (resultCallback == null)
        {
            Debug.LogError("[YesNoDialog] Invalid result callback: cannot be null.");
            return false;
        }

        if (selectionWindow.window.On)
        {
            Debug.LogError("[YesNoDialog] Cannot open selection window because it is already on.");
            return false;
        }
        
        if (askText == null)
            askText = defaultText_Text;

        if (yesTextID == null)
            yesTextID = defaultTextID_Yes;
        
        if (noTextID == null)
            noTextID = defaultTextID_No;
        
        currentResultCallback = resultCallback;
        
        selectionWindow.ShowForResult(yesNoSelectionEventID, askText, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true, false, helpText, helpLink, false, yesTextID, noTextID, toggleInfo);

        return true;
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        // Events with other IDs, or arriving with no pending callback, are ignored.
        if (currentResultCallback != null && eventID.Equals(yesNoSelectionEventID))
        {
            if (success)
            {
                currentResultCallback?.Invoke(YesNoResult.Yes);
            }
            else
            {
                currentResultCallback?.Invoke(YesNoResult.No);
            }

            // The callback is cleared after one answer, so a repeated event with the same ID
            // invokes nothing.
            currentResultCallback = null;
        }
    }
}
