/*
 * Handles a multiplayer password field. It checks typed text against length and character rules,
 * builds a host and a client HashedPassword from it, and saves both hash/salt pairs to
 * PlayerPrefs. On Start, when Steam is supported, the four saved strings are read, and half a
 * second later setFromLastHashAndSalt either rebuilds both hashes from them or clears the field.
 * Each password change raises PasswordChangedEvent with the plain text and its validity.
 * GetPasswordForUserType returns the hash that matches the participant type.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MultiplayerPasswordInput : MonoBehaviour
{
    public Animator BadPasswordIndiactor;
    public GameObject BadPasswordIndiactorEmpty;
    public TMPro.TMP_InputField PasswordInput;
    public TMPro.TextMeshProUGUI PasswordRequirementText;
    public Animator PasswordAnimator;
    public UnityEvent<string, bool> PasswordChangedEvent;

    /// <summary>
    /// Minimum length checked by IsValidPassword and shown in the requirement text.
    /// </summary>
    private const int minPassLength = 8;
    private const string MP_PREFS_HASH_H = "config_pref_last_mp_hash_h";
    private const string MP_PREFS_SALT_H = "config_pref_last_mp_salt_h";
    private const string MP_PREFS_HASH_C = "config_pref_last_mp_hash_c";
    private const string MP_PREFS_SALT_C = "config_pref_last_mp_salt_c";
    /// <summary>
    /// Set to true only by text that passes IsValidPassword or by a saved set whose four strings
    /// all pass; HidePasswordIfValid reads it.
    /// </summary>
    private bool currentPassValid = false;
    private string lastHash_Host;
    private string lastSalt_Host;
    private string lastHash_Client;
    private string lastSalt_Client;
    private string currentPass = string.Empty;

    [SerializeField] private HashedPassword hashedPasswordServer;
    [SerializeField] private HashedPassword hashedPasswordClient;


    private void Start()
    {
        // Without Steam support nothing is loaded, no restore is scheduled and the requirement
        // text is left unchanged.
        if (!PlatformHelper.SupportsSteam) { return; }

        lastHash_Host = PlayerPrefs.GetString(MP_PREFS_HASH_H, string.Empty);
        lastSalt_Host = PlayerPrefs.GetString(MP_PREFS_SALT_H, string.Empty);
        lastHash_Client = PlayerPrefs.GetString(MP_PREFS_HASH_C, string.Empty);
        lastSalt_Client = PlayerPrefs.GetString(MP_PREFS_SALT_C, string.Empty);

        Invoke(nameof(setFromLastHashAndSalt), 0.5f);

        var reqStr = string.Format(L.GetString("coll_mp_password_req_v1"), StringHelper.Bold($"{minPassLength}"));
        PasswordRequirementText.text = reqStr;
    }

    private void setFromLastHashAndSalt()
    {
        // All four strings must pass. If any one is missing or malformed, the field is cleared,
        // and through PasswordTextChanged("") all four prefs are blanked.
        bool validToSet = checkValidHash(lastHash_Host) && checkValidHash(lastSalt_Host) && checkValidHash(lastHash_Client) && checkValidHash(lastSalt_Client);
        if (!validToSet)
        {
            ClearPassword();
            return;
        }

        // A restored password has no plain text, only rebuilt hashes, so listeners receive an
        // empty string together with valid = true.
        currentPass = string.Empty;

        currentPassValid = true;

        BadPasswordIndiactor.SetBool("visible", false);
        BadPasswordIndiactorEmpty.SetActive(false);

        expand(false);

        // The stored hex strings are turned back into bytes to rebuild both hash objects.
        hashedPasswordServer = new HashedPassword(ByteHelper.ByteArrayFromHexString(lastHash_Host), ByteHelper.ByteArrayFromHexString(lastSalt_Host));
        hashedPasswordClient = new HashedPassword(ByteHelper.ByteArrayFromHexString(lastHash_Client), ByteHelper.ByteArrayFromHexString(lastSalt_Client));

        PlayerPrefs.SetString(MP_PREFS_HASH_H, hashedPasswordServer.GetHashSaltCombinationStrings().Item1);
        PlayerPrefs.SetString(MP_PREFS_SALT_H, hashedPasswordServer.GetHashSaltCombinationStrings().Item2);
        PlayerPrefs.SetString(MP_PREFS_HASH_C, hashedPasswordClient.GetHashSaltCombinationStrings().Item1);
        PlayerPrefs.SetString(MP_PREFS_SALT_C, hashedPasswordClient.GetHashSaltCombinationStrings().Item2);
        PlayerPrefs.Save();

        PasswordChangedEvent?.Invoke(currentPass, currentPassValid);
    }

    private bool checkValidHash(string hash)
    {
        // 64 characters, that is 32 bytes written as two hex digits each.
        const int validHashLength = 32 * 2;
        const string validHashString = "0123456789abcdefABCDEF";

        if (hash == null) { return false; }

        // Trimming happens before the length check, so a 64-hex-digit value with spaces around it
        // still passes.
        hash = StringHelper.TrimAndLower(hash);
        if (StringHelper.IsNullOrEmptyOrWhitespace(hash)) { return false; }
        if (hash.Length != validHashLength) { return false; }

        return hash.All(validHashString.Contains);
    }

    private void expand(bool expand)
    {
        PasswordAnimator.SetBool("expanded", expand);
    }

    public void PasswordTextChanged(string typedPassword)
    {
        bool isValid = false;
        bool isEmpty = false;

        // Only null or "" counts as empty; whitespace-only text is not empty here and fails
        // IsValidPassword instead.
        if (typedPassword == null || typedPassword.Length == 0)
        {
            isEmpty = true;
        }
        else if (IsValidPassword(typedPassword))
        {
            isValid = true;
        }

        // If empty, the animated error is hidden but the empty indicator is shown. If invalid,
        // both are shown. If valid, both are hidden.
        if (isEmpty)
        {
            BadPasswordIndiactor.SetBool("visible", false);
            BadPasswordIndiactorEmpty.SetActive(true);
        } 
        else if (!isValid)
        {
            BadPasswordIndiactor.SetBool("visible", true);
            BadPasswordIndiactorEmpty.SetActive(true);
        }
        else
        {
            BadPasswordIndiactor.SetBool("visible", false);
            BadPasswordIndiactorEmpty.SetActive(false);
        }

        currentPass = typedPassword;
        currentPassValid = isValid;
        // Both hashes are rebuilt on every change, even for empty or invalid text; only the saved
        // prefs are blanked in those cases.
        hashedPasswordServer = new HashedPassword(currentPass, HashedPasswordType.LocalDynamicallySalted);
        hashedPasswordClient = new HashedPassword(currentPass, HashedPasswordType.SendOverNetworkStaticSalted);

        bool validToSet = isValid && !isEmpty;

        // Empty strings are saved for rejected text, and checkValidHash fails them on the next
        // start, so nothing is restored.
        PlayerPrefs.SetString(MP_PREFS_HASH_H, validToSet ? hashedPasswordServer.GetHashSaltCombinationStrings().Item1 : string.Empty);
        PlayerPrefs.SetString(MP_PREFS_SALT_H, validToSet ? hashedPasswordServer.GetHashSaltCombinationStrings().Item2 : string.Empty);
        PlayerPrefs.SetString(MP_PREFS_HASH_C, validToSet ? hashedPasswordClient.GetHashSaltCombinationStrings().Item1 : string.Empty);
        PlayerPrefs.SetString(MP_PREFS_SALT_C, validToSet ? hashedPasswordClient.GetHashSaltCombinationStrings().Item2 : string.Empty);
        PlayerPrefs.Save();

        PasswordChangedEvent?.Invoke(currentPass, currentPassValid);
    }

    public bool IsPasswordValid()
    {
        return currentPassValid;
    }

    public HashedPassword GetPasswordForUserType(CollabParticipantType passwordType)
    {
        switch (passwordType)
        {
            case CollabParticipantType.Client: return hashedPasswordClient;
            // Any type other than Client gets the host hash.
            default: return hashedPasswordServer;
        }
    }

    public void ClearPassword()
    {
        // Resets the visible field, runs the change handler directly with "", then expands the
        // input.
        PasswordInput.text = string.Empty;
        PasswordTextChanged(string.Empty);
        expand(true);
    }

    /// <summary>
    /// Can only collapse the input; it never expands it.
    /// </summary>
    public void HidePasswordIfValid()
    {
        if (!currentPassValid)
        {
            return;
        }

        expand(false);
    }

    public static bool IsValidPassword(string passToCheck)
    {
        if (passToCheck == null || passToCheck.Length == 0)
        {
            return false;
        }

        // Also rejects whitespace-only text and anything shorter than minPassLength; "Abcdef1" (7
        // characters) stops here.
        if (passToCheck == null || StringHelper.IsNullOrEmptyOrWhitespace(passToCheck) || passToCheck.Length < minPassLength)
        {
            return false;
        }

        // "Password1" passes, "password1" fails for lack of an upper-case letter, and "Password"
        // passes this check but fails the digit check below.
        if (!passToCheck.Any(char.IsUpper) || !passToCheck.Any(char.IsLower))
        {
            return false;
        }

        if (!passToCheck.Any(char.IsDigit))
        {
            return false;
        }

        return true;
    }
}
