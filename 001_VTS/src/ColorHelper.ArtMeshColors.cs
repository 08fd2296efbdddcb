using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ColorHelper's reading of saved ArtMesh colour presets (apart, as it needs the model file's types).
/// </summary>
public static partial class ColorHelper
{
    /// <summary>
    /// The ArtMesh colour overrides saved as ArtMesh ID → "RRGGBBAA|RRGGBBAA" (multiply, then screen);
    /// entries that don't parse are left out.
    /// </summary>
    public static Dictionary<string, Tuple<Color, Color>> ColorMultiplyScreenOverridesFromDict(List<StringStringTuple> savedColors)
    {
        Dictionary<string, Tuple<Color, Color>> overrides = new Dictionary<string, Tuple<Color, Color>>();
        if (savedColors == null)
        {
            return overrides;
        }
        foreach (StringStringTuple entry in savedColors)
        {
            string[] parts = entry?.Value?.Split('|');
            if (entry?.ID == null || parts == null || parts.Length != 2
                || !ColorUtility.TryParseHtmlString("#" + parts[0], out Color multiply)
                || !ColorUtility.TryParseHtmlString("#" + parts[1], out Color screen))
            {
                continue;
            }
            overrides[entry.ID] = Tuple.Create(multiply, screen);
        }
        return overrides;
    }
}
