using System;
using System.Linq;

public class Live2DItemAction
{
    public bool Valid;
    public bool Generic;

    public string RawItemActionEntry;
    public string ItemName;
    public string HotkeyName;

    public int ItemGenericID;

    /// <summary>
    /// Split takes an array of separators, so the single divider is wrapped here. Only the first
    /// divider splits, so a hotkey name may itself contain "|".
    /// </summary>
    private readonly string[] DIVIDERS = new string[] { DIVIDER };
    const string DIVIDER = "|";

    /// <summary>
    /// Create a new Live2DItemID from a raw string from the JSON. It gets split into its parts and this object has the different values. Parts that
    /// do not exist are null.
    /// </summary>
    public Live2DItemAction(string rawItemEntry)
    {
        RawItemActionEntry = rawItemEntry;

        // no value
        if (RawItemActionEntry == null || RawItemActionEntry.IsNullOrEmptyOrWhitespace())
        {
            Valid = false;
            return;
        }

        // single number means generic id
        if (int.TryParse(RawItemActionEntry, out ItemGenericID))
        {
            Generic = true;
            Valid = true;
            return;
        }

        // split
        string[] splitParts = RawItemActionEntry.Split(DIVIDERS, 2, StringSplitOptions.RemoveEmptyEntries);

        // the item split did not return the correct number of entries
        if (splitParts == null || splitParts.Length != 2)
        {
            Valid = false;
            return;
        }

        // create
        ItemName = splitParts[0];
        HotkeyName = splitParts[1];
        Valid = true;
    }

    public Live2DItemAction(string itemName, string hotkeyName)
    {
        // The raw entry is built before the null check, so a null name leaves it as an empty
        // string while the object is invalid.
        RawItemActionEntry = CreateLive2DItemActionRawActionEntry(itemName, hotkeyName);
        // null value = invalid
        if (itemName == null || hotkeyName == null)
        {
            Valid = false;
            return;
        }

        ItemName = itemName;
        HotkeyName = hotkeyName;
        Generic = false;
        Valid = true;
    }

    public Live2DItemAction(int genericID)
    {
        RawItemActionEntry = genericID.ToString();
        Valid = true;
        Generic = true;
        ItemGenericID = genericID;

        // Generic ids are accepted only from 1 to 1023; the raw entry and id are still stored when
        // out of range.
        if (genericID <= 0 || genericID >= 1024)
        {
            Valid = false;
        }
    }

    /// <summary>
    /// Create a new raw entry to use inside hotkeys.json. Does not do a lot of checking as it's supposed to be used by the hotkey JSON setter.
    /// </summary>
    public static string CreateLive2DItemActionRawActionEntry(string itemName, string hotkeyName)
    {
        // Either name being null gives an empty string rather than a half-built entry.
        if (itemName != null && hotkeyName != null)
        {
            return itemName + DIVIDER + hotkeyName;
        }
        return string.Empty;
    }

    /// <summary>
    /// Get if this Live2DItemID is valid.
    /// </summary>
    /// <returns></returns>
    public bool IsValid()
    {
        return Valid;
    }

    /// <summary>
    /// Get if this Live2DItemID is of type generic.
    /// </summary>
    /// <returns></returns>
    public bool IsGeneric()
    {
        return Generic;
    }

    /// <summary>
    /// Get a string that you can save inside the hotkeys SingleHotkeyJSON.
    /// Only works if valid! Returns empty string otherwise.
    /// </summary>
    /// <returns></returns>
    public string GetRawEntry()
    {
        if (Valid)
        {
            if (Generic)
            {
                return ItemGenericID.ToString();
            }
            else
            {
                return CreateLive2DItemActionRawActionEntry(ItemName, HotkeyName);
            }
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetTextToShowOnUI()
    {
        if (Valid)
        {
            if (Generic)
            {
                return (L.GetString("hotkey_live2d_item_list_item_hotkey_id") + " " + ItemGenericID.ToString()).SizePercent(87);
            }
            else
            {
                // Each name is cut to at most 32 characters so the two-line label stays short.
                string itemNameSubstring = new string(ItemName.Take(32).ToArray());
                string hotkeyNameSubstring = new string(HotkeyName.Take(32).ToArray());
                string line2Spacing = "     - "; // spacing before hotkey name on second line, (to achieve "hotkey on second line aligned to right side)
                return (itemNameSubstring + "\n" + line2Spacing + hotkeyNameSubstring).SizePercent(83);
            }
        }
        else
        {
            return string.Empty;
        }
    }
}
