/*
 * Describes one drawn face outline as a run of consecutive landmark indices, with an optional
 * closing segment and fill color; a fill needs both a loop and a color.
 */
using System;
using UnityEngine;

[Serializable]
public class MXLandmarkFaceLine {

    public int PolygonID = 0;
    
    public readonly string Name;
    public readonly int Start;
    public readonly int End;
    public readonly bool Loops;
    public readonly int LineCount;

    public readonly Color FillColor;
    public readonly bool Fill;

    public MXLandmarkFaceLine(string Name, int Start, int End, bool Loops, Color? FillColor) {
        this.Name = Name;
        this.Start = Start;
        this.End = End;
        this.Loops = Loops;
        // Counts the segments between neighbouring landmarks. For example, Start 33 and End 41
        // give 8, and a looping line adds the End-to-Start segment for 9. End must exceed Start or
        // the constructor throws.
        LineCount = End - Start;

        Fill = Loops && FillColor != null && FillColor.HasValue;
        this.FillColor = Fill ? FillColor.Value : Colors.Color.TransparentWhite;

        if (LineCount <= 0) throw new Exception("[MXLandmarkFaceLine] Invalid line segment.");

        if (Loops) LineCount++;

    }

}
