using UnityEngine;

/// <summary>
/// Base of the app's one-per-scene components. A subclass registers itself in Awake; Instance()
/// also finds a live object that hasn't run its Awake yet.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance()
    {
        if (instance == null)
        {
            instance = FindFirstObjectByType<T>();
        }
        return instance;
    }

    public static void InitializeSingleton(T newInstance)
    {
        if (instance != null && instance != newInstance)
        {
            Debug.LogWarning($"[Singleton] Replacing existing instance of {typeof(T).Name}.");
        }
        instance = newInstance;
    }

    protected void InitializeSingleton()
    {
        InitializeSingleton(this as T);
    }
}
