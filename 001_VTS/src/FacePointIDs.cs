/// <summary>
/// Index constants for facial landmark points.
/// </summary>
public static class FacePointIDs
{
    #pragma warning disable CS1591
    /// <summary>
    /// The contour uses indices 0 to 16, 17 points in ascending order; all groups below share one
    /// index range that ends at 65.
    /// </summary>
    public const int FACE_CONTOUR_1 = 0;
    public const int FACE_CONTOUR_2 = 1;
    public const int FACE_CONTOUR_3 = 2;
    public const int FACE_CONTOUR_4 = 3;
    public const int FACE_CONTOUR_5 = 4;
    public const int FACE_CONTOUR_6 = 5;
    public const int FACE_CONTOUR_7 = 6;
    public const int FACE_CONTOUR_8 = 7;
    public const int FACE_CONTOUR_9 = 8;
    public const int FACE_CONTOUR_10 = 9;
    public const int FACE_CONTOUR_11 = 10;
    public const int FACE_CONTOUR_12 = 11;
    public const int FACE_CONTOUR_13 = 12;
    public const int FACE_CONTOUR_14 = 13;
    public const int FACE_CONTOUR_15 = 14;
    public const int FACE_CONTOUR_16 = 15;
    public const int FACE_CONTOUR_17 = 16;
    /// <summary>
    /// The brows fill 17 to 26. The left brow ascends from 17 to 21, and the right brow runs
    /// backward, so BROW_RIGHT_1 is 26 and BROW_RIGHT_5 is 22.
    /// </summary>
    public const int BROW_LEFT_1 = 17;
    public const int BROW_LEFT_2 = 18;
    public const int BROW_LEFT_3 = 19;
    public const int BROW_LEFT_4 = 20;
    public const int BROW_LEFT_5 = 21;
    public const int BROW_RIGHT_1 = 26;
    public const int BROW_RIGHT_2 = 25;
    public const int BROW_RIGHT_3 = 24;
    public const int BROW_RIGHT_4 = 23;
    public const int BROW_RIGHT_5 = 22;
    /// <summary>
    /// The nose ridge is 27 to 30, then the nose bottom is 31 to 35, both ascending.
    /// </summary>
    public const int NOSE_RIDGE_1 = 27;
    public const int NOSE_RIDGE_2 = 28;
    public const int NOSE_RIDGE_3 = 29;
    public const int NOSE_RIDGE_4 = 30;
    public const int NOSE_BOTTOM_1 = 31;
    public const int NOSE_BOTTOM_2 = 32;
    public const int NOSE_BOTTOM_3 = 33;
    public const int NOSE_BOTTOM_4 = 34;
    public const int NOSE_BOTTOM_5 = 35;
    /// <summary>
    /// The left eye uses 36 to 41 and the right eye 42 to 47, but the names don't follow index
    /// order: EYE_LEFT_BOTTOM_1 is 41 while BOTTOM_2 is 40, and EYE_RIGHT_OUT is 45.
    /// </summary>
    public const int EYE_LEFT_OUT = 36;
    public const int EYE_LEFT_IN = 39;
    public const int EYE_LEFT_TOP_1 = 37;
    public const int EYE_LEFT_TOP_2 = 38;
    public const int EYE_LEFT_BOTTOM_1 = 41;
    public const int EYE_LEFT_BOTTOM_2 = 40;
    public const int EYE_RIGHT_OUT = 45;
    public const int EYE_RIGHT_IN = 42;
    public const int EYE_RIGHT_TOP_1 = 44;
    public const int EYE_RIGHT_TOP_2 = 43;
    public const int EYE_RIGHT_BOTTOM_1 = 46;
    public const int EYE_RIGHT_BOTTOM_2 = 47;
    /// <summary>
    /// The mouth corners are 58 and 62, taken from inside the 48 to 65 mouth range. The outer top
    /// is 48 to 52, the outer bottom runs back from 57 to 53, the inner top is 59 to 61, and the
    /// inner bottom runs back from 65 to 63.
    /// </summary>
    public const int MOUTH_LEFT = 58;
    public const int MOUTH_RIGHT = 62;
    public const int MOUTH_OUT_TOP_1 = 48;
    public const int MOUTH_OUT_TOP_2 = 49;
    public const int MOUTH_OUT_TOP_3 = 50;
    public const int MOUTH_OUT_TOP_4 = 51;
    public const int MOUTH_OUT_TOP_5 = 52;
    public const int MOUTH_OUT_BOTTOM_1 = 57;
    public const int MOUTH_OUT_BOTTOM_2 = 56;
    public const int MOUTH_OUT_BOTTOM_3 = 55;
    public const int MOUTH_OUT_BOTTOM_4 = 54;
    public const int MOUTH_OUT_BOTTOM_5 = 53;
    public const int MOUTH_IN_TOP_1 = 59;
    public const int MOUTH_IN_TOP_2 = 60;
    public const int MOUTH_IN_TOP_3 = 61;
    public const int MOUTH_IN_BOTTOM_1 = 65;
    public const int MOUTH_IN_BOTTOM_2 = 64;
    public const int MOUTH_IN_BOTTOM_3 = 63;
    #pragma warning restore CS1591
}
