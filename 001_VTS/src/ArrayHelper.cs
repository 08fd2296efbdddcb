using System.Collections.Generic;

public static class ArrayHelper
{
    public static string ConvertToString(this char[] chars)
    {
        return new string(chars);
    }

    /// <summary>
    /// Compares two ID/value lists as dictionaries: same IDs with the same values, in any order.
    /// Two null or empty lists are equal.
    /// </summary>
    public static bool FakeDictionaryEquals(List<StringStringTuple> a, List<StringStringTuple> b)
    {
        Dictionary<string, string> dictA = toDictionary(a);
        Dictionary<string, string> dictB = toDictionary(b);
        if (dictA.Count != dictB.Count)
        {
            return false;
        }
        foreach (KeyValuePair<string, string> entry in dictA)
        {
            if (!dictB.TryGetValue(entry.Key, out string value) || value != entry.Value)
            {
                return false;
            }
        }
        return true;
    }

    private static Dictionary<string, string> toDictionary(List<StringStringTuple> list)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (list != null)
        {
            foreach (StringStringTuple tuple in list)
            {
                if (tuple != null && tuple.ID != null)
                {
                    result[tuple.ID] = tuple.Value;
                }
            }
        }
        return result;
    }
}
