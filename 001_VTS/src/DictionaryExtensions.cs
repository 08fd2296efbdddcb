using System;
using System.Collections.Generic;
using System.Linq;

public static class DictionaryExtensions
{
    /// <summary>
    /// Removes every entry the predicate matches and returns how many were removed.
    /// </summary>
    public static int RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Func<TKey, TValue, bool> match)
    {
        List<TKey> keysToRemove = dictionary.Where(kv => match(kv.Key, kv.Value)).Select(kv => kv.Key).ToList();
        foreach (TKey key in keysToRemove)
        {
            dictionary.Remove(key);
        }
        return keysToRemove.Count;
    }
}
