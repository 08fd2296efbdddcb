using System;
using System.Collections.Generic;
using UnityEngine;

namespace Colors
{
    /// <summary>
    /// Art mesh colour overrides from their saved form: art mesh ID with "RRGGBBAA|RRGGBBAA" (multiply, then
    /// screen); entries that don't parse are skipped.
    /// </summary>
    public static class ArtMeshColorOverrides
    {
        public static Dictionary<string, Tuple<UnityEngine.Color, UnityEngine.Color>> ColorMultiplyScreenOverridesFromDict(List<StringStringTuple> savedColors)
        {
            var overrides = new Dictionary<string, Tuple<UnityEngine.Color, UnityEngine.Color>>();
            foreach (StringStringTuple entry in savedColors)
            {
                string[] parts = entry.Value == null ? new string[0] : entry.Value.Split('|');
                if (parts.Length == 2
                    && ColorUtility.TryParseHtmlString("#" + parts[0], out UnityEngine.Color multiply)
                    && ColorUtility.TryParseHtmlString("#" + parts[1], out UnityEngine.Color screen))
                {
                    overrides[entry.ID] = new Tuple<UnityEngine.Color, UnityEngine.Color>(multiply, screen);
                }
            }
            return overrides;
        }
    }
}
