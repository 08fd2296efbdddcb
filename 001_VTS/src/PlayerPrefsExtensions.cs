using UnityEngine;

/// <summary>
/// PlayerPrefs values it has no type for: a bool is an int (1 = true), a Vector3 three floats
/// under key_x, key_y, key_z.
/// </summary>
public static class PlayerPrefsExtensions
{
    public static bool GetBool(string key, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetVector3(string key, Vector3 value)
    {
        PlayerPrefs.SetFloat(key + "_x", value.x);
        PlayerPrefs.SetFloat(key + "_y", value.y);
        PlayerPrefs.SetFloat(key + "_z", value.z);
    }

    public static Vector3 GetVector3(string key, Vector3 defaultValue)
    {
        return new Vector3(
            PlayerPrefs.GetFloat(key + "_x", defaultValue.x),
            PlayerPrefs.GetFloat(key + "_y", defaultValue.y),
            PlayerPrefs.GetFloat(key + "_z", defaultValue.z));
    }
}
