/*
 * Serializable snapshot of one hand: its side, tracking flags, ID, score and 21 landmark
 * positions.
 */
using System;
using UnityEngine;

[Serializable]
public class HandData
{
    public HandSide Side;
    public bool Tracked;
    public bool Stable;
    public int HandID;
    public float HandScore;
    
    public Vector3[] Points = new Vector3[21];

    public HandData() { Side = HandSide.Unknown; }

    public HandData(HandData other)
    {
        Side = other.Side;
        Tracked = other.Tracked;
        HandID = other.HandID;
        HandScore = other.HandScore;
        // Points is cloned so the copy's landmarks can change independently.
        Points = (Vector3[])other.Points.Clone();
    }

    [Serializable]
    public enum HandSide
    {
        Unknown = -1,
        Left = 0,
        Right = 1
    }
}
