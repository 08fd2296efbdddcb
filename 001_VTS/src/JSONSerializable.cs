using UnityEngine;

/// <summary>
/// JSON text for the app's data classes, by the engine's serialization rules.
/// </summary>
public class JSONSerializable<T>
{
    public static string JSONSerialize(T obj, bool prettyPrint = false)
    {
        return JsonUtility.ToJson(obj, prettyPrint);
    }

    public static T JSONDeserialize(string json)
    {
        return JsonUtility.FromJson<T>(json);
    }
}
