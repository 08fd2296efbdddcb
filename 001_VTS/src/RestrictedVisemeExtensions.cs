/*
 * Maps each RestrictedViseme value to the OVRLipSync visemes it groups together, using a static
 * table built once, and returns the stored list for a mapped value or a shared empty list
 * otherwise.
 */
using Live2D.Cubism.Core;
using System.Collections.Generic;
using static OVRLipSync;

public static class RestrictedVisemeExtensions
{
    private static readonly Dictionary<RestrictedViseme, List<Viseme>> visemeMap =
        new Dictionary<RestrictedViseme, List<Viseme>>()
        {
            { RestrictedViseme.silence, new List<Viseme>() { Viseme.sil} },
            { RestrictedViseme.mouthClosed, new List<Viseme>() { Viseme.CH, Viseme.DD, Viseme.FF, Viseme.kk, Viseme.PP, Viseme.SS, Viseme.TH, Viseme.nn } },
            { RestrictedViseme.openLarge, new List<Viseme>() { Viseme.aa, Viseme.RR} },
            { RestrictedViseme.eyesPartiallyClosed, new List<Viseme>() { Viseme.ih} },
            { RestrictedViseme.eyesThinPouting, new List<Viseme>() { Viseme.ou} },
            { RestrictedViseme.eyesOpenWide, new List<Viseme>() { Viseme.E} },
            { RestrictedViseme.eyesOpenSlightly, new List<Viseme>() { Viseme.oh} },

        };

    /// <summary>
    /// Shared by every unmapped value, so callers get an empty list rather than null.
    /// </summary>
    private static readonly List<Viseme> emptyVisemeList = new List<Viseme>();

    public static List<Viseme> ToActualVisemeList(this RestrictedViseme restrictedViseme)
    {
        if(visemeMap.TryGetValue(restrictedViseme, out List<Viseme> visemeList))
        {
            // The stored list itself is returned, not a copy, so a caller's changes to it persist
            // in the map for later calls.
            return visemeList;
        }
        
        return emptyVisemeList;
    }
}
