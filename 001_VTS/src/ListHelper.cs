using System.Collections.Generic;
using System.Linq;

public static class ListHelper
{
    public static bool AddIfNotContained<T>(this List<T> list, T item)
    {
        if (list.Contains(item))
        {
            return false;
        }
        list.Add(item);
        return true;
    }

    public static bool AddIfNotContainedAndNotNull<T>(this List<T> list, T item)
    {
        return item != null && AddIfNotContained(list, item);
    }

    public static void AddIfNotNull<T>(this List<T> list, params T[] items)
    {
        if (items == null)
        {
            return;
        }
        foreach (T item in items)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }
    }

    public static void AddIfNotNullOrEmptyOrWhitespace(this List<string> list, string item)
    {
        if (!string.IsNullOrWhiteSpace(item))
        {
            list.Add(item);
        }
    }

    public static void AddRangeIfNotNullOrEmptyOrWhitespace(this List<string> list, IEnumerable<string> items)
    {
        if (items == null)
        {
            return;
        }
        foreach (string item in items)
        {
            AddIfNotNullOrEmptyOrWhitespace(list, item);
        }
    }

    /// <summary>
    /// Removes the item and tells whether it was in the list; with destroyObject, a removed
    /// component's game object (or a removed engine object) is destroyed too.
    /// </summary>
    public static bool RemoveIfContained<T>(this List<T> list, T item, bool destroyObject = false)
    {
        if (list == null || !list.Remove(item))
        {
            return false;
        }
        if (destroyObject && item is UnityEngine.Component component)
        {
            UnityEngine.Object.Destroy(component.gameObject);
        }
        else if (destroyObject && item is UnityEngine.Object engineObject)
        {
            UnityEngine.Object.Destroy(engineObject);
        }
        return true;
    }

    public static void TrimListToMax<T>(ref List<T> list, int max)
    {
        list ??= new List<T>();
        if (list.Count > max)
        {
            list.RemoveRange(max, list.Count - max);
        }
    }

    /// <summary>
    /// Makes the list exactly count long: nulls become empty strings, missing entries are added
    /// as empty strings.
    /// </summary>
    public static void FillStringListAndOverwriteNullOrEmptyWithEmptyStrings(ref List<string> list, int count)
    {
        list ??= new List<string>();
        TrimListToMax(ref list, count);
        for (int i = 0; i < list.Count; i++)
        {
            if (string.IsNullOrEmpty(list[i]))
            {
                list[i] = string.Empty;
            }
        }
        while (list.Count < count)
        {
            list.Add(string.Empty);
        }
    }

    /// <summary>
    /// Same items, each as often, in any order.
    /// </summary>
    public static bool EnumListsContainSameElementsIgnoreOrder<T>(this List<T> a, List<T> b) where T : System.Enum
    {
        if (a == null || b == null)
        {
            return a == b;
        }
        return a.Count == b.Count && a.OrderBy(x => x).SequenceEqual(b.OrderBy(x => x));
    }

    public static T RandomItem<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default;
        }
        return list[RandomHelper.RandomIntInclusive(0, list.Count - 1)];
    }
}
