using UnityEngine;
using OpenSee;

/// <summary>
/// Keeps the two newest OpenSeeFace packets and blends them by the time passed since the newer one
/// arrived, spread over the gap between their tracker timestamps. Holds the blended face values the
/// converters read.
/// </summary>
public class TimeInterpolate
{
    private const float eyeGazeRangeDegrees = 30f;

    private OpenSeeData current;
    private OpenSeeData future;
    private float updateT;
    private double lastT;
    private double currentT;
    private int gotData;

    public Quaternion angleQuaternion = Quaternion.identity;
    public Vector3 angleEulerScaled;
    public Vector3 translation;
    public float translationWeight = 1f;
    public Vector3[] points3D = new Vector3[OpenSeeData.POINTS_3D];
    public Vector2 eye;
    public float eyeOpenLeft;
    public float eyeOpenRight;
    public float browLeft;
    public float browRight;
    public float mouthOpen;
    public float mouthSmile;

    public void UpdateTime(OpenSeeData newData)
    {
        updateT = Time.time;
        lastT = currentT;
        currentT = newData.time;
        current = future ?? newData;
        future = newData;
        if (gotData < 2)
        {
            gotData++;
        }
        blend(gotData < 2 ? 1f : 0f);
    }

    public float Interpolate()
    {
        if (gotData < 2)
        {
            return 0f;
        }
        float t = currentT == lastT ? 1f : Mathf.Clamp01((float)((Time.time - updateT) / (currentT - lastT)));
        blend(t);
        return t;
    }

    public double GetDataTimestamp()
    {
        return currentT;
    }

    /// <summary>
    /// Head angles in degrees relative to the calibrated rest pose: x turns left/right, y up/down, z tilts.
    /// </summary>
    public void SetEulerBasedOnCalibration(Quaternion rotationOffset)
    {
        Vector3 euler = (angleQuaternion * rotationOffset).eulerAngles;
        angleEulerScaled = new Vector3(normalize(euler.y), normalize(euler.x), normalize(euler.z));
    }

    private static float normalize(float angle)
    {
        angle %= 360f;
        return angle > 180f ? angle - 360f : (angle < -180f ? angle + 360f : angle);
    }

    private void blend(float t)
    {
        if (current == null || future == null)
        {
            return;
        }
        angleQuaternion = Quaternion.Slerp(OSFMathHelper.CorrectOSFQuaternion(current.rawQuaternion), OSFMathHelper.CorrectOSFQuaternion(future.rawQuaternion), t);
        translation = Vector3.Lerp(current.translation, future.translation, t) * translationWeight;
        for (int i = 0; i < points3D.Length; i++)
        {
            points3D[i] = Vector3.Lerp(current.points3D[i], future.points3D[i], t);
        }
        eyeOpenLeft = Mathf.Lerp(current.leftEyeOpen, future.leftEyeOpen, t);
        eyeOpenRight = Mathf.Lerp(current.rightEyeOpen, future.rightEyeOpen, t);
        browLeft = Mathf.Lerp(current.features.EyebrowUpDownLeft, future.features.EyebrowUpDownLeft, t);
        browRight = Mathf.Lerp(current.features.EyebrowUpDownRight, future.features.EyebrowUpDownRight, t);
        mouthOpen = Mathf.Lerp(current.features.MouthOpen, future.features.MouthOpen, t);
        mouthSmile = Mathf.Lerp((current.features.MouthCornerUpDownLeft + current.features.MouthCornerUpDownRight) / 2f,
            (future.features.MouthCornerUpDownLeft + future.features.MouthCornerUpDownRight) / 2f, t);
        Quaternion gaze = Quaternion.Slerp(Quaternion.Slerp(current.leftGaze, current.rightGaze, 0.5f), Quaternion.Slerp(future.leftGaze, future.rightGaze, 0.5f), t);
        Vector3 gazeEuler = gaze.eulerAngles;
        eye = new Vector2(Mathf.Clamp(normalize(gazeEuler.y) / eyeGazeRangeDegrees, -1f, 1f), Mathf.Clamp(-normalize(gazeEuler.x) / eyeGazeRangeDegrees, -1f, 1f));
    }
}
