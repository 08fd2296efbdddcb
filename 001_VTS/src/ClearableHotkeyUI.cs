using TMPro;
using UnityEngine;

/// <summary>
/// One key slot of the hotkey recording window: shows the recorded key's name and can be cleared.
/// </summary>
public class ClearableHotkeyUI : MonoBehaviour
{
    public TMP_Text KeyText;

    private RestrictedRawKey? key;

    public void SetTextFromKey(RestrictedRawKey newKey)
    {
        key = newKey;
        KeyText.text = newKey.ToString();
    }

    public void ClearText()
    {
        key = null;
        KeyText.text = string.Empty;
    }

    public RestrictedRawKey? GetKey()
    {
        return key;
    }

    public bool HasValidKey()
    {
        return key.HasValue && key.Value != RestrictedRawKey.None;
    }

    public bool HasThisKey(RestrictedRawKey keyToCheck)
    {
        return key.HasValue && key.Value == keyToCheck;
    }
}
