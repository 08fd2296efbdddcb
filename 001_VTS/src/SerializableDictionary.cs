using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary the inspector can show.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
