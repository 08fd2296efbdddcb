/*
 * Keeps the multiplayer nickname in static fields shared by every instance. It reads the saved
 * value on start, validates each edit, and raises NicknameChangedEvent with the name and whether
 * it is valid. Other code reads the result through IsNicknameValid and GetNickname. Only finished
 * edits are written back to the config.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class NicknameInput : MonoBehaviour {


    public GameObject InvalidNicknameIndicator = null;
    public TMP_InputField NicknameInputField = null;
    public UnityEvent<string, bool> NicknameChangedEvent;

    static string currentNickname = string.Empty;
    static bool currentNicknameValid = false;


    void Start() {
        if (!PlatformHelper.SupportsSteam) return;

        currentNickname = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_NICKNAME, string.Empty);
        currentNickname = (currentNickname == null) ? string.Empty : currentNickname.Trim();

        // The delayed call goes by method name, so renaming setFromLastNickname would silently
        // stop it.
        Invoke("setFromLastNickname", 0.65f);
    }

    /// <summary>
    /// Callers pass trimmed text, so a name made only of spaces arrives empty and fails; a valid
    /// name has 1 to 14 characters.
    /// </summary>
    private static bool checkValidNickname(string nickname) {
        if (nickname == null) return false;
        if (nickname.Length <= 0) return false;
        if (nickname.Length > 14) return false;
        return true;

    }

    private void setFromLastNickname() {
        if (checkValidNickname(currentNickname)) {
            currentNicknameValid = true;
        } else {
            currentNickname = string.Empty;
            currentNicknameValid = false;
        }

        Debug.Log("[VNet] Saved VNet user nickname is \"" + currentNickname + "\". Nickname is" + (currentNicknameValid ? " " : " not ") + "valid.");


        NicknameInputField.SetTextWithoutNotify(currentNickname);
        // SetTextWithoutNotify suppresses the field's change callback, so this call updates the
        // indicator and the listeners itself.
        NicknameTextChanged(currentNickname);
    }

    public void NicknameTextChanged(string typedNickname) {
        currentNickname = typedNickname == null ? string.Empty : typedNickname.Trim();
        currentNicknameValid = checkValidNickname(currentNickname);

        InvalidNicknameIndicator.SetActive(!currentNicknameValid);

        NicknameChangedEvent?.Invoke(currentNickname, currentNicknameValid);
    }




    /// <summary>
    /// Saves the trimmed name even when it is invalid and writes the trimmed text back into the
    /// field; for example "  Kai  " is stored and shown as "Kai".
    /// </summary>
    public void NicknameTextChangeDone(string typedNickname) {
        currentNickname = typedNickname == null ? string.Empty : typedNickname.Trim();
        currentNicknameValid = checkValidNickname(currentNickname);

        InvalidNicknameIndicator.SetActive(!currentNicknameValid);
        NicknameInputField.SetTextWithoutNotify(currentNickname);

        ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_NICKNAME, currentNickname);
        Debug.Log("[VNet] User changed nickname. New nickname: \"" + currentNickname + "\". New nickname valid: " + (currentNicknameValid ? "yes" : "no") + ".");

        NicknameChangedEvent?.Invoke(currentNickname, currentNicknameValid);
    }




    public static bool IsNicknameValid() {
        return currentNicknameValid;
    }

    public static string GetNickname() {
        return currentNickname;
    }

}
