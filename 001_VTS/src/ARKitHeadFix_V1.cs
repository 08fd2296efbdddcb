/*
 * Smooths head position and angle across blinks. While the eyes are open it keeps the last ten
 * values of each of six head parameters. When both eyes close, it overwrites the steady ones with
 * a blend toward their pre-blink mean, and that blend fades out over about a quarter second. Awake
 * builds the queues through createLists, which also marks the component initialized; Execute then
 * runs once per frame, reading and writing the shared FaceParameters. With logging on, the fix
 * also switches itself on and off every 30 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ARKitHeadFix_V1 : MonoBehaviour
{
    private bool applyFix = true;
    private bool doLogging = true;

    private bool initialized = false;
    private bool blinkDetected = false;

    private static readonly int SMOOTHING_LIST_LEN_FRAMES = 10;
    private float secondsUntilNormal = 0.253f;

    private float blend = 0f;
    private float max = 1.8f;

    private float headPosX;
    private float headPosXAvg;
    private Queue<float> headPosX_Q;
    private Queue<float> headPosX_Q_2;

    private float headPosY;
    private float headPosYAvg;
    private Queue<float> headPosY_Q;
    private Queue<float> headPosY_Q_2;

    private float headPosZ;
    private float headPosZAvg;
    private Queue<float> headPosZ_Q;
    private Queue<float> headPosZ_Q_2;

    private float headAngX;
    private float headAngXAvg;
    private Queue<float> headAngX_Q;
    private Queue<float> headAngX_Q_2;

    private float headAngY;
    private float headAngYAvg;
    private Queue<float> headAngY_Q;
    private Queue<float> headAngY_Q_2;

    private float headAngZ;
    private float headAngZAvg;
    private Queue<float> headAngZ_Q;
    private Queue<float> headAngZ_Q_2;

    private float eyeOpenL;
    private float eyeOpenLAvg;
    private Queue<float> eyeOpenL_Q;

    private float eyeOpenR;
    private float eyeOpenRAvg;
    private Queue<float> eyeOpenR_Q;

    private float eyeOpenB;
    private float eyeOpenBAvg;
    private Queue<float> eyeOpenB_Q;

    private bool include_PosX;
    private bool include_PosY;
    private bool include_PosZ;
    private bool include_AngX;
    private bool include_AngY;
    private bool include_AngZ;

    private void Awake()
    {
        createLists();

        if (doLogging)
        {
            float interval = 30;
            // The first flip comes after 30 s and then every 30 s, so the fix is on for the first
            // 30 s, off for the next 30 s, and so on.
            InvokeRepeating("toggleUse", interval, interval);
        }
    }

    private void toggleUse()
    {
        applyFix = !applyFix;
    }

    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters)
    {
        if (!applyFix || !initialized || faceTrackingData == null || faceParameters == null)
        {
            if (doLogging)
            {
                Debug.Log("No fix.");
            }

            return;
        }

        // Any missing parameter ends the frame with no change. Because of short-circuiting, the
        // fields read before the missing one already hold the new values.
        if (!faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, out headPosX)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, out headPosY)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, out headPosZ)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out headAngX)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, out headAngY)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out headAngZ)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, out eyeOpenL)
            || !faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, out eyeOpenR))
        {
            return;
        }

        eyeOpenB = MathExtensions.Average(eyeOpenL, eyeOpenR);
        // A blink starts when the mean of both eye-open values is at most 0.05; for example, 0.04
        // and 0.06 give 0.05. The blinkDetected check makes each blink start only once. A
        // parameter is blended only if its pre-blink values span less than 0.03 for positions or
        // less than 1 for angles.
        if (eyeOpenB <= 0.05f && !blinkDetected)
        {
            include_PosX = speed(headPosX_Q, 0.03f);
            include_PosY = speed(headPosY_Q, 0.03f);
            include_PosZ = speed(headPosZ_Q, 0.03f);
            include_AngX = speed(headAngX_Q, 1f);
            include_AngY = speed(headAngY_Q, 1f);
            include_AngZ = speed(headAngZ_Q, 1f);

            if (doLogging)
            {
                Debug.Log(string.Format("\nPos_X: {0}\nPos_Y: {1}\nPos_Z: {2}\nAng_X: {3}\nAng_Y: {4}\nAng_Z: {5}\n", include_PosX, include_PosY, include_PosZ, include_AngX, include_AngY, include_AngZ));
            }

            blend = max;
            blinkDetected = true;
        }

        // History only grows while no blink is active, so during the blend the queues stay frozen
        // at pre-blink frames. The frame that starts a blink goes straight to the blend branch.
        if (!blinkDetected)
        {
            headPosXAvg = addToAverages(headPosX_Q, headPosX);
            headPosYAvg = addToAverages(headPosY_Q, headPosY);
            headPosZAvg = addToAverages(headPosZ_Q, headPosZ);
            headAngXAvg = addToAverages(headAngX_Q, headAngX);
            headAngYAvg = addToAverages(headAngY_Q, headAngY);
            headAngZAvg = addToAverages(headAngZ_Q, headAngZ);
        }
        else
        {
            doBlend(faceParameters, headPosX, headPosX_Q, include_PosX, FaceTrackingParamInfo.FaceTrackingParam.FacePositionX);
            doBlend(faceParameters, headPosY, headPosY_Q, include_PosY, FaceTrackingParamInfo.FaceTrackingParam.FacePositionY);
            doBlend(faceParameters, headPosZ, headPosZ_Q, include_PosZ, FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ);
            doBlend(faceParameters, headAngX, headAngX_Q, include_AngX, FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX);
            doBlend(faceParameters, headAngY, headAngY_Q, include_AngY, FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY);
            doBlend(faceParameters, headAngZ, headAngZ_Q, include_AngZ, FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ);

            // blend starts at 1.8 and falls by 1.8 / 0.253, about 7.11 per second, reaching 0
            // after 0.253 s. Because doBlend clamps it to 1, the first 0.8 of that fall, about
            // 0.11 s, outputs the pure average. The last 0.14 s fades linearly back to the live
            // value.
            blend -= Time.deltaTime * (max / secondsUntilNormal);
            if (blend <= 0f)
            {
                blinkDetected = false;
            }
        }
    }

    /// <summary>
    /// Returns true when the queued values span less than threshold; for example, 0.10, 0.12 and
    /// 0.11 give 0.02, which is under 0.03. Fewer than two samples return false, so that parameter
    /// is left live. Each call writes the span to the log.
    /// </summary>
    private bool speed(Queue<float> q, float threshold)
    {
        if (q.Count < 2)
            return false;
        List<float> vals = q.ToList();
        vals.Sort();
        float diff = Mathf.Abs(vals[vals.Count-1] - vals[0]);
        Debug.Log("diff: " + diff.ToString());
        return diff < threshold;
    }

    /// <summary>
    /// Keeps a rolling window of at most 10 values, so the eleventh value pushes out the oldest. A
    /// value that fails IsValidNumber is not queued, and 0 is returned.
    /// </summary>
    private float addToAverages(Queue<float> valueList, float newValue)
    {
        if (valueList == null || !newValue.IsValidNumber())
            return 0;

        valueList.Enqueue(newValue);

        if (valueList.Count > SMOOTHING_LIST_LEN_FRAMES)
        {
            valueList.Dequeue();
        }

        return valueList.Count > 0 ? valueList.Average() : newValue;
    }


    private void doBlend(FaceParameters faceParameters, float currentValue, Queue<float> queue, bool includeVal, FaceTrackingParamInfo.FaceTrackingParam param)
    {
        if (includeVal == true && queue.Count > 0)
        {
            // Clamp for un-pause blend out after blink detected.
            float blendClamped = Mathf.Clamp01(blend);
            // Queue is non-empty here; after Clear an empty history leaves the live value untouched.
            float average = queue.Average();
            // Linear mix of the live value and the history mean. For example, live 0.2, mean 0.1
            // and a clamped blend of 0.5 give 0.15, while a blend of 1 gives 0.1.
            float averageBlendedEyeOpenB = ((currentValue * (1f - blendClamped)) + (average * blendClamped));
            faceParameters.TryAddValue(param, averageBlendedEyeOpenB);
        }
    }

    /// <summary>
    /// Builds new queues rather than emptying the old ones, and zeroes every cached value. It sets
    /// initialized only after all of this is in place.
    /// </summary>
    private void createLists()
    {
        headPosX_Q = new Queue<float>();
        headPosY_Q = new Queue<float>();
        headPosZ_Q = new Queue<float>();
        headAngX_Q = new Queue<float>();
        headAngY_Q = new Queue<float>();
        headAngZ_Q = new Queue<float>();

        headPosX_Q_2 = new Queue<float>();
        headPosY_Q_2 = new Queue<float>();
        headPosZ_Q_2 = new Queue<float>();
        headAngX_Q_2 = new Queue<float>();
        headAngY_Q_2 = new Queue<float>();
        headAngZ_Q_2 = new Queue<float>();

        eyeOpenL_Q = new Queue<float>();
        eyeOpenR_Q = new Queue<float>();
        eyeOpenB_Q = new Queue<float>();

        headPosX = 0f;
        headPosY = 0f;
        headPosZ = 0f;
        headAngX = 0f;
        headAngY = 0f;
        headAngZ = 0f;
        eyeOpenL = 0f;
        eyeOpenR = 0f;
        eyeOpenB = 0f;

        headPosXAvg = 0f;
        headPosYAvg = 0f;
        headPosZAvg = 0f;
        headAngXAvg = 0f;
        headAngYAvg = 0f;
        headAngZAvg = 0f;
        eyeOpenLAvg = 0f;
        eyeOpenRAvg = 0f;
        eyeOpenBAvg = 0f;

        initialized = true;
    }

    public void Clear()
    {
        // Drops all history but does not reset blinkDetected or blend, so a blink already in
        // progress keeps counting down with empty queues.
        createLists();
    }
}
