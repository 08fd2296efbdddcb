/*
 * Holds static lookup tables for a 21-landmark hand skeleton: the bone pairs of the palm and of
 * each finger, the fingertip indices, and a drawing thickness for each landmark. Landmark 0 joins
 * the palm to 1, 5 and 17. Each finger chain runs from its base to its tip in increasing IDs and
 * ends at 4, 8, 12, 16 or 20.
 */
using System;
using System.Collections.Generic;

public class HandConnections
{
    public static readonly List<(int, int)> HAND_PALM_CONNECTIONS = new List<(int, int)>()
    {
        (0,1),(0,5),(9,13),(13,17),(5,9),(0,17)
    };

    public static readonly List<(int, int)> HAND_THUMB_CONNECTIONS = new List<(int, int)>()
    {
        (1, 2),(2, 3),(3, 4)
    };

    public static readonly List<(int, int)> HAND_INDEX_FINGER_CONNECTIONS = new List<(int, int)>()
    {
        (5, 6),(6, 7),(7, 8)
    };

    public static readonly List<(int, int)> HAND_MIDDLE_FINGER_CONNECTIONS = new List<(int, int)>()
    {
        (9, 10),(10, 11),(11, 12)
    };

    public static readonly List<(int, int)> HAND_RING_FINGER_CONNECTIONS = new List<(int, int)>()
    {
        (13, 14),(14, 15),(15, 16)
    };

    public static readonly List<(int, int)> HAND_PINKY_FINGER_CONNECTIONS = new List<(int, int)>()
    {
        (17, 18),(18, 19),(19, 20)
    };
    
    /// <summary>
    /// Repeats the palm and finger lists in the same order as one table for connection lookups.
    /// </summary>
    public static readonly List<(int, int)> ALL_CONNECTIONS = new List<(int, int)>()
    {
        (0,1),(0,5),(9,13),(13,17),(5,9),(0,17),
        (1, 2),(2, 3),(3, 4),
        (5, 6),(6, 7),(7, 8),
        (9, 10),(10, 11),(11, 12),
        (13, 14),(14, 15),(15, 16),
        (17, 18),(18, 19),(19, 20)
    };

    public static readonly List<int> FINGER_TIPS = new List<int>()
    {
        4, 8, 12, 16, 20
    };
    
    private const float THICKNESS_5 = 1.8f;
    private const float THICKNESS_4 = 1.6f;
    private const float THICKNESS_3 = 1.4f;
    private const float THICKNESS_2 = 1.2f;
    private const float THICKNESS_1 = 1.0f;
    private const float THICKNESS_0 = 0.9f;
    /// <summary>
    /// Per landmark, thickness rises from 1.0 at a finger's base to 1.6 at its tip; landmark 0 uses
    /// 1.0.
    /// </summary>
    public static readonly Dictionary<int, float> FINGER_LINE_THICKNESS = new Dictionary<int, float>()
    {
        {0, THICKNESS_1},
        {1, THICKNESS_1},{2, THICKNESS_2},{3, THICKNESS_3},{4, THICKNESS_4},
        {5, THICKNESS_1},{6, THICKNESS_2},{7, THICKNESS_3},{8, THICKNESS_4},
        {9, THICKNESS_1},{10, THICKNESS_2},{11, THICKNESS_3},{12, THICKNESS_4},
        {13, THICKNESS_1},{14, THICKNESS_2},{15, THICKNESS_3},{16, THICKNESS_4},
        {17, THICKNESS_1},{18, THICKNESS_2},{19, THICKNESS_3},{20, THICKNESS_4}
    };

    public static float GetThickness(int id)
    {
        // An ID outside 0 to 20 throws KeyNotFoundException from the dictionary indexer.
        return FINGER_LINE_THICKNESS[id];
    }    
    public static bool IsConnected(int a, int b)
    {
        // Pairs are matched in stored order only, so (0,1) is connected but (1,0) is not.
        return ALL_CONNECTIONS.Contains((a, b));
    }    
    public static bool IsFingerTip(int id)
    {
        return FINGER_TIPS.Contains(id);
    }
}
