using System;
using System.Collections.Generic;

/// <summary>
/// Landmark indices of the 478-point MediaPipe face mesh (468 face points, then 5 points per iris) that the
/// converter and the preview use. "LTR" points run left to right across the mouth.
/// </summary>
public static class MediapipeFaceMeshInfo
{
    public const int EYE_IN_POINT_RIGHT = 133;
    public const int EYE_IN_POINT_LEFT = 362;

    public const int LIP_IN_TOP_LTR_1 = 82;
    public const int LIP_IN_TOP_LTR_2 = 13;
    public const int LIP_IN_TOP_LTR_3 = 312;
    public const int LIP_IN_BOT_LTR_1 = 87;
    public const int LIP_IN_BOT_LTR_2 = 14;
    public const int LIP_IN_BOT_LTR_3 = 317;

    public const int LIP_TOP_LTR_1 = 37;
    public const int LIP_TOP_LTR_2 = 0;
    public const int LIP_TOP_LTR_3 = 267;
    public const int LIP_BOT_LTR_1 = 84;
    public const int LIP_BOT_LTR_2 = 17;
    public const int LIP_BOT_LTR_3 = 314;

    public static readonly List<int> RightIris = new List<int> { 468, 469, 470, 471, 472 };
    public static readonly List<int> LeftIris = new List<int> { 473, 474, 475, 476, 477 };

    /// <summary>
    /// Outline of the right eye as edges between landmarks.
    /// </summary>
    public static readonly List<Tuple<int, int>> RightEye = edges(33, 7, 163, 144, 145, 153, 154, 155, 133, 173, 157, 158, 159, 160, 161, 246, 33);

    /// <summary>
    /// Triangles (three indices each) between the outer and the inner lip line.
    /// </summary>
    public static readonly List<int> LipTriangles = new List<int>
    {
        37, 0, 13, 37, 13, 82, 0, 267, 312, 0, 312, 13,
        84, 17, 14, 84, 14, 87, 17, 314, 317, 17, 317, 14
    };

    /// <summary>
    /// Triangles of the preview mesh.
    /// </summary>
    public static readonly List<int> Triangles = new List<int>(LipTriangles);

    private static List<Tuple<int, int>> edges(params int[] path)
    {
        List<Tuple<int, int>> result = new List<Tuple<int, int>>();
        for (int i = 0; i + 1 < path.Length; i++)
        {
            result.Add(Tuple.Create(path[i], path[i + 1]));
        }
        return result;
    }
}
