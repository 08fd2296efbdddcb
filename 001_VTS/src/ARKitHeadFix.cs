/*
 * Lets the user pick one of three head-fix modes, stores the choice in config and routes each
 * tracking frame to one of two fix components. Awake loads the localized labels and the saved
 * mode. SelectBlinkFixTypeClicked opens a selection window whose answer comes back through
 * OnItemSelectionEventOver, and Execute dispatches once per frame. The mode and its display name
 * are static, so every instance shares them and whichever instance last loads or saves sets them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ARKitHeadFix : MonoBehaviour
{
    private const string DEBUG_TAG = "[iOS Blink Fix]";

    public const ARKitHeadFixType INIT_HEAD_FIX_TYPE = ARKitHeadFixType.X;

    /// <summary>
    /// Runs before Awake sets typePrefix. Because withSuffix is false the prefix is not read here,
    /// so the initial X yields "-".
    /// </summary>
    private static string currentTypeName = getHeadFixNameFromType(INIT_HEAD_FIX_TYPE, false);
    private static ARKitHeadFixType currentType = INIT_HEAD_FIX_TYPE;

    private static string typePrefix;
    private static string offString;

    public TextMeshProUGUI HeadFixTypeText;
    public ItemSelectionWindow ItemSelection;

    public ARKitHeadFix_V2 HeadFixA;
    public ARKitHeadFix_V3 HeadFixB;

    string headFixTypeSelectedEventID = ItemSelectionWindow.EventID("ARKitHeadFixTypeSelected");

    private void Awake()
    {
        // These labels must be loaded before updateUI runs, since the suffixed name shown in the
        // text field starts with typePrefix.
        typePrefix = L.GetString("hotkey_action_simple") + " (";
        offString = L.GetString("m_status_off");

        // The name of INIT_HEAD_FIX_TYPE is passed as the default string, and text that fails to
        // parse also ends at X. Enum.TryParse accepts numeric text as well, so a stored "7" would
        // parse to a value with no named member. The name then shows as "-" and Execute runs no
        // fix.
        if (System.Enum.TryParse(ConfigManager.GetString(ConfigManager.C_IOS_BLINK_FIX_TYPE, INIT_HEAD_FIX_TYPE.ToString()), out ARKitHeadFixType tmpType))
        {
            currentType = tmpType;
        }
        else
        {
            currentType = INIT_HEAD_FIX_TYPE;
        }

        updateUI();
        logCurrentType();
    }

    private void updateUI()
    {
        currentTypeName = getHeadFixNameFromType(currentType, false);
        HeadFixTypeText.text = getHeadFixNameFromType(currentType, true);
    }

    private void saveCurrentType()
    {
        ConfigManager.SetString(ConfigManager.C_IOS_BLINK_FIX_TYPE, currentType.ToString());
        logCurrentType();
    }

    private static void logCurrentType()
    {
        Debug.Log(DEBUG_TAG + " Using head blink fix type: " + (currentType == ARKitHeadFixType.X ? "Off" : currentType.ToString()));
    }

    private static string getHeadFixNameFromType(ARKitHeadFixType headFixType, bool withSuffix)
    {
        string displayName;
        // For A with withSuffix true the result is typePrefix + "A)", and typePrefix already ends
        // in " (". Without the suffix the result is just "A".
        switch (headFixType)
        {
            case ARKitHeadFixType.X:
                displayName = (withSuffix ? typePrefix : "") + ("-") + (withSuffix ? ")" : "");
                break;
            case ARKitHeadFixType.A:
                displayName = (withSuffix ? typePrefix : "") + ("A") + (withSuffix ? ")" : "");
                break;
            case ARKitHeadFixType.B:
                displayName = (withSuffix ? typePrefix : "") + ("B") + (withSuffix ? ")" : "");
                break;
            default:
                displayName = "-";
                break;
        }
        return displayName;
    }

    public bool IsHeadFixActive()
    {
        return currentType != ARKitHeadFixType.X;
    }

    public ARKitHeadFixType CurrentHeadFixType()
    {
        return currentType;
    }

    public static string GetCurrentFixTypeName()
    {
        return currentTypeName;
    }

    public void SelectBlinkFixTypeClicked()
    {
        if (PlatformHelper.IsIphone)
        {
            List<ItemSelectionWindowEntry> selectableItemTitles = new List<ItemSelectionWindowEntry>();
            // Entries are listed as Off, A, B. Their indexes 0, 1 and 2 come back as selectedID
            // and are cast straight to ARKitHeadFixType, so this order must match the numeric
            // values of X, A and B.
            selectableItemTitles.Add(new ItemSelectionWindowEntry { title = offString, selectable = true });
            selectableItemTitles.Add(new ItemSelectionWindowEntry { title = "A", selectable = true });
            selectableItemTitles.Add(new ItemSelectionWindowEntry { title = "B", selectable = true });

            string title = L.GetString("ios_blink_fix_hl");
            ItemSelection.ShowForResult(headFixTypeSelectedEventID, title, selectableItemTitles, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true);
        }
    }
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        // Only the event ID built when the object is created is handled here. A cancelled
        // selection (success false) leaves the mode unchanged.
        if (eventID.Equals(headFixTypeSelectedEventID))
        {
            if (success)
            {
                currentType = (ARKitHeadFixType)selectedID;
                updateUI();
                saveCurrentType();
            }
        }
    }

    public void ResetButtonClicked()
    {
        // Saving the reset value means the next Awake also loads X.
        currentType = INIT_HEAD_FIX_TYPE;
        updateUI();
        saveCurrentType();
    }

    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters)
    {
        if (faceTrackingData == null || faceParameters == null)
        {
            return;
        }

        // Mode X is shown as off and IsHeadFixActive reports it inactive, yet it still runs
        // HeadFixA, only with argument 3 instead of 6. If the component for the chosen mode is
        // missing, that frame is passed through with no fix.
        if (currentType == ARKitHeadFixType.X)
        {
            if (HeadFixA != null)
            {
                HeadFixA.Execute(faceTrackingData, faceParameters, 3);
            }
        }
        else if (currentType == ARKitHeadFixType.A)
        {
            if (HeadFixA != null)
            {
                HeadFixA.Execute(faceTrackingData, faceParameters, 6);
            }
        }
        else if (currentType == ARKitHeadFixType.B)
        {
            if (HeadFixB != null)
            {
                HeadFixB.Execute(faceTrackingData, faceParameters);
            }
        }
    }
}
