// Stand-in for OpenSee's OpenSeeData (the OpenSeeFace tracker's receiver): one face packet of the tracker.
// Declared outside the OpenSee namespace, where the project's code names it.
using System;
using UnityEngine;

public partial class OpenSeeData
{
    public const int POINTS = 68;
    public const int POINTS_3D = 70;
    public const int PACKET_SIZE = 8 + 4 + 2 * 4 + 2 * 4 + 1 + 4 + 4 * 4 + 3 * 4 + 3 * 4 + POINTS * 4 + POINTS * 2 * 4 + POINTS_3D * 3 * 4 + 14 * 4;

    public double time;
    public int id;
    public Vector2 cameraResolution;
    public float rightEyeOpen;
    public float leftEyeOpen;
    public Quaternion rightGaze = Quaternion.identity;
    public Quaternion leftGaze = Quaternion.identity;
    public bool got3DPoints;
    public float fit3DError;
    public Quaternion rawQuaternion = Quaternion.identity;
    public Vector3 rawEuler;
    public Vector3 translation;
    public float[] confidence = new float[POINTS];
    public Vector2[] points = new Vector2[POINTS];
    public Vector3[] points3D = new Vector3[POINTS_3D];
    public OpenSeeFeatures features = new OpenSeeFeatures();

    public void ReadFromPacket(byte[] b, int o)
    {
        time = BitConverter.ToDouble(b, o); o += 8;
        id = BitConverter.ToInt32(b, o); o += 4;
        cameraResolution = new Vector2(F(b, ref o), F(b, ref o));
        rightEyeOpen = F(b, ref o);
        leftEyeOpen = F(b, ref o);
        got3DPoints = b[o++] != 0;
        fit3DError = F(b, ref o);
        rawQuaternion = new Quaternion(F(b, ref o), F(b, ref o), F(b, ref o), F(b, ref o));
        rawEuler = new Vector3(F(b, ref o), F(b, ref o), F(b, ref o));
        translation = new Vector3(F(b, ref o), F(b, ref o), F(b, ref o));
        for (int i = 0; i < POINTS; i++)
        {
            confidence[i] = F(b, ref o);
        }
        for (int i = 0; i < POINTS; i++)
        {
            points[i] = new Vector2(F(b, ref o), F(b, ref o));
        }
        for (int i = 0; i < POINTS_3D; i++)
        {
            points3D[i] = new Vector3(F(b, ref o), F(b, ref o), F(b, ref o));
        }
        features.ReadFromPacket(b, ref o);
    }

    internal static float F(byte[] b, ref int o)
    {
        float value = BitConverter.ToSingle(b, o);
        o += 4;
        return value;
    }
}

public partial class OpenSeeFeatures
{
    public float EyeLeft, EyeRight;
    public float EyebrowSteepnessLeft, EyebrowUpDownLeft, EyebrowQuirkLeft;
    public float EyebrowSteepnessRight, EyebrowUpDownRight, EyebrowQuirkRight;
    public float MouthCornerUpDownLeft, MouthCornerInOutLeft;
    public float MouthCornerUpDownRight, MouthCornerInOutRight;
    public float MouthOpen, MouthWide;

    public void ReadFromPacket(byte[] b, ref int o)
    {
        EyeLeft = OpenSeeData.F(b, ref o); EyeRight = OpenSeeData.F(b, ref o);
        EyebrowSteepnessLeft = OpenSeeData.F(b, ref o); EyebrowUpDownLeft = OpenSeeData.F(b, ref o); EyebrowQuirkLeft = OpenSeeData.F(b, ref o);
        EyebrowSteepnessRight = OpenSeeData.F(b, ref o); EyebrowUpDownRight = OpenSeeData.F(b, ref o); EyebrowQuirkRight = OpenSeeData.F(b, ref o);
        MouthCornerUpDownLeft = OpenSeeData.F(b, ref o); MouthCornerInOutLeft = OpenSeeData.F(b, ref o);
        MouthCornerUpDownRight = OpenSeeData.F(b, ref o); MouthCornerInOutRight = OpenSeeData.F(b, ref o);
        MouthOpen = OpenSeeData.F(b, ref o); MouthWide = OpenSeeData.F(b, ref o);
    }
}
