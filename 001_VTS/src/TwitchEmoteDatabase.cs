/*
 * Registers itself as a singleton and offers editor-only inspector views of the image cache held
 * by CachedImageNormalOrAnimated. Through inspector buttons from EditorCools, it can copy each
 * cached sprite's texture into a serialized dictionary for viewing, or clear the cache. Outside
 * the editor, the update and button methods return at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;          // For webrequests
using EditorCools;


public class TwitchEmoteDatabase : SingletonMonoBehaviour<TwitchEmoteDatabase>
{
    [SerializeField]
    private int currentCacheSize;

    private void Awake()
    {
        currentCacheSize = 0;
        InitializeSingleton(this);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Copies the cache's current size into the serialized field so it shows in the inspector, and
    /// only does so in the editor.
    /// </summary>
    private void updateInfo()
    {
        if(!Application.isEditor) { return; }

        currentCacheSize = CachedImageNormalOrAnimated.GetCurrentCacheSize();
    }

    [SerializeField]
    private SerializableDictionary<string, Texture2D> cacheDebug = new SerializableDictionary<string, Texture2D>();
    /// <summary>
    /// Clears the debug dictionary and refills it with each cache key's main sprite texture.
    /// Entries without a sprite or texture are skipped.
    /// </summary>
    [Button]
    private void updateCacheUI()
    {
        if(!Application.isEditor) { return; }

        Dictionary<string, CachedImageNormalOrAnimated> fullCache = CachedImageNormalOrAnimated.GetFullCache_EDITOR_ONLY_DO_NOT_LEAK_OBJECTS();

        cacheDebug.Clear();

        if (fullCache != null)
        {
            foreach (KeyValuePair<string, CachedImageNormalOrAnimated> entry in fullCache)
            {
                if (entry.Key != null && entry.Value != null && entry.Value.mainSprite != null && entry.Value.mainSprite.texture != null)
                {
                    cacheDebug.Add(entry.Key, entry.Value.mainSprite.texture);
                }
            }
        }
    }

    [Button]
    private void clearCache()
    {
        if(!Application.isEditor) { return; }

        // Runs only in the editor and delegates the clearing entirely to
        // CachedImageNormalOrAnimated.
        CachedImageNormalOrAnimated.ClearCache();
    }
}
