using System;
using UnityEngine;

/// <summary>
/// Converts one interpolated tracking frame into avatar face parameters. Every smoothing queue is
/// static, so all instances share one history and each call pushes exactly one sample into each
/// queue it touches.
/// </summary>
public class MXTrackerToLive2DConverterV3 : MonoBehaviour
{
	private const int POS_SMOOTH_ELEMENTS = 5;

	private static SlidingWindowQueue eyeXQueue_L = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeXQueue_R = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeYQueue_L = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeYQueue_R = new SlidingWindowQueue(2);

	private static SlidingWindowQueue mouthOpenQueue = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeLeftQueue = new SlidingWindowQueue(3);

	private static SlidingWindowQueue eyeRightQueue = new SlidingWindowQueue(3);

	/// <summary>
	/// Window sizes set the lag per channel: head angles average up to 11 frames, eye gaze only 2.
	/// </summary>
	private static SlidingWindowQueue smoothingQueuePosX = new SlidingWindowQueue(5);

	private static SlidingWindowQueue smoothingQueuePosY = new SlidingWindowQueue(5);

	private static SlidingWindowQueue smoothingQueuePosZ = new SlidingWindowQueue(6);

	private static SlidingWindowQueue smoothingQueueAngleX = new SlidingWindowQueue(11);

	private static SlidingWindowQueue smoothingQueueAngleY = new SlidingWindowQueue(9);

	private static SlidingWindowQueue smoothingQueueAngleZ = new SlidingWindowQueue(9);

	private static SlidingWindowQueue blinkYFixQueue = new SlidingWindowQueue(9);

	private static SlidingWindowQueue smileFixQueue = new SlidingWindowQueue(8);

	private static SlidingWindowQueue mouthXFixQueue = new SlidingWindowQueue(8);

	private static SlidingWindowQueue browLeftQueue = new SlidingWindowQueue(4);

	private static SlidingWindowQueue browRightQueue = new SlidingWindowQueue(4);

	private static SlidingWindowQueue eyeBindQueueLeft = new SlidingWindowQueue(6);

	private static SlidingWindowQueue eyeBindQueueRight = new SlidingWindowQueue(6);

	[Range(0f, 1f)]
	public float test_zero_one;

	[Range(-1f, 1f)]
	public float test_1;

	[Range(-1f, 1f)]
	public float test_1_a;

	[Range(-1f, 1f)]
	public float test_1_b;

	[Range(-1f, 1f)]
	public float test_1_c;

	[Range(-3f, 3f)]
	public float test_3_a;

	[Range(-3f, 3f)]
	public float test_3_b;

	[Range(-3f, 3f)]
	public float test_3_c;

	[Range(-25f, 25f)]
	public float test_25;

	[Range(-100f, 100f)]
	public float test_100;

	public void GetFaceParamsFromMXTrackerData(MXTrackingDataTimeInterpolator faceData, MXTrackerWebcamCalibrationData calibrationData, FaceParameters faceParameters, GeneralTrackingConfig config, HeadRotationState headRotationState)
	{
		Func<MXBlendshapeLocations, float> getBlenshape = faceData.GetBlendshape;
		Vector3 vector = MathExtensions.QuaternionToEuler(faceData.angleQuaternion);
		float num = 0f;
		float landmarkDistance = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth_TopBottomAll);
		float landmarkDistance2 = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth);
		// A negative mouthOpenCalibration (default -1) means no calibration, and a zero top-bottom
		// distance would divide by zero; either way the landmark mouth ratio stays 0.
		if (calibrationData.mouthOpenCalibration >= -0.0001f && landmarkDistance > 1E-06f)
		{
			// Inner mouth opening over the outer top-bottom span, so the value does not depend on
			// face size. Example: 0.3 - 0.1 calibration - 0.035 = 0.165, which maps to about 0.25.
			num = landmarkDistance2 / landmarkDistance;
			num -= calibrationData.mouthOpenCalibration;
			num -= 0.035f;
			num = MathExtensions.MapAndClamp(num, 0f, 0.65f, 0f, 1f);
		}
		float num2 = getBlenshape(MXBlendshapeLocations.browInnerUp_L) * 1.3f - getBlenshape(MXBlendshapeLocations.browDown_L);
		float num3 = getBlenshape(MXBlendshapeLocations.browInnerUp_R) * 1.3f - getBlenshape(MXBlendshapeLocations.browDown_R);
		float browSensitivity = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0f, 1f, 0.2f, 1.8f);
		float num4 = (num2 + num3) / 2f;
		// Pull each brow 20% toward the shared mean, then push it away from the other side's
		// offset, so one-sided brow motion is damped but not removed.
		num2 = num4 * 0.2f + num2 * 0.8f;
		num3 = num4 * 0.2f + num3 * 0.8f;
		float num5 = MathExtensions.Average(num2, num3);
		float num6 = num2 - num5;
		float num7 = num3 - num5;
		num3 -= num6 * 0.35f;
		num2 -= num7 * 0.35f;
		num2 *= 3.04f;
		num3 *= 3.04f;
		browLeftQueue.Enqueue(num2);
		browRightQueue.Enqueue(num3);
		num2 = browLeftQueue.AverageExact;
		num3 = browRightQueue.AverageExact;
		num4 = (num2 + num3) / 2f;
		// Brow values are taken as -1..1 and remapped to 0..1 for the parameters; sensitivity 0..1
		// scales them by 0.2..1.8.
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY, MathExtensions.MapAndClamp(num2 * browSensitivity, -1f, 1f, 0f, 1f));
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY, MathExtensions.MapAndClamp(num3 * browSensitivity, -1f, 1f, 0f, 1f));
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, MathExtensions.MapAndClamp(num4 * browSensitivity, -1f, 1f, 0f, 1f));
		float num8 = getBlenshape(MXBlendshapeLocations.mouthLeft) - getBlenshape(MXBlendshapeLocations.mouthRight);
		num8 *= 1.6f;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthX, num8);
		// The "/ 1f" divisions do nothing. With no frown or pucker and no smile, this gives
		// 2/4*0.99 = 0.495, so a neutral face sits near 0.5, not 0.
		float num9 = ((2f - (getBlenshape(MXBlendshapeLocations.mouthFrown_L) + getBlenshape(MXBlendshapeLocations.mouthFrown_R) + getBlenshape(MXBlendshapeLocations.mouthPucker)) / 1f + (getBlenshape(MXBlendshapeLocations.mouthSmile_R) + getBlenshape(MXBlendshapeLocations.mouthSmile_L) + (getBlenshape(MXBlendshapeLocations.mouthDimple_L) + getBlenshape(MXBlendshapeLocations.mouthDimple_R)) / 2f) / 1f) / 4f) * 0.99f;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, num9 * MathExtensions.MapAndClamp(config.MouthSmileSensitivityValue, 0f, 1f, 0.9f, 1.1f) * 1.37f);
		smoothingQueueAngleX.Enqueue(vector.x);
		smoothingQueueAngleY.Enqueue(0f - vector.y);
		// Negation and the -90 offset move the converted Euler angles into the avatar's axis
		// convention; the roll is then scaled by 0.63.
		smoothingQueueAngleZ.Enqueue(0f - vector.z - 90f);
		float num10 = smoothingQueueAngleX.AverageExact;
		float num11 = smoothingQueueAngleY.AverageExact;
		float num12 = smoothingQueueAngleZ.AverageExact;
		num10 *= 0.95f;
		num11 *= 1f;
		float num13 = num12 * 0.63f;
		float num14 = MathExtensions.Average(getBlenshape(MXBlendshapeLocations.eyeBlink_L), getBlenshape(MXBlendshapeLocations.eyeBlink_R));
		// Blink, smile and mouth-X feed small smoothed offsets into face angles Y and Z, so the
		// head tilts a little with expressions.
		blinkYFixQueue.Enqueue(num14 * -3.78f);
		float num15 = blinkYFixQueue.AverageExact;
		float num16 = num9 * 13.3f;
		smileFixQueue.Enqueue(num16);
		num16 = smileFixQueue.AverageExact;
		float num17 = num8 * 1.6f;
		mouthXFixQueue.Enqueue(num17);
		num17 = mouthXFixQueue.AverageExact;
		float faceAngleX = num10;
		float faceAngleY = num11 + num15 + num16 + num9;
		float faceAngleZ = num13 + num17;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, faceAngleX);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, faceAngleY);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, faceAngleZ);
		float num18 = 1.3f * getBlenshape(MXBlendshapeLocations.jawOpen) - getBlenshape(MXBlendshapeLocations.mouthClose) + (getBlenshape(MXBlendshapeLocations.mouthLowerDown_L) + getBlenshape(MXBlendshapeLocations.mouthLowerDown_R)) / 5f;
		num18 *= 1.1f;
		// The second term adds a bias from -0.1 at sensitivity 0 to -0.001 at 0.5 and above, so
		// low sensitivity needs a clear jaw opening before the mouth moves.
		float b = num18 * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 1f, 0.4f, 1.6f) + MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 0.5f, -0.1f, -0.001f);
		float b2 = num * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 1f, 0.5f, 1.5f);
		mouthOpenQueue.Enqueue(b2);
		b2 = mouthOpenQueue.AverageExact;
		float num19 = 0.481f;
		// Mix is 48.1% landmark ratio and 51.9% blendshape estimate; the result is not clamped.
		float num20 = num19 * b2 + (1f - num19) * b;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, num20);
		// The left eye X is negated so both eyes share one screen direction.
		float num21 = (getBlenshape(MXBlendshapeLocations.eyeLookOut_L) - getBlenshape(MXBlendshapeLocations.eyeLookIn_L)) * 1.92f * -1f;
		float num22 = (getBlenshape(MXBlendshapeLocations.eyeLookOut_R) - getBlenshape(MXBlendshapeLocations.eyeLookIn_R)) * 1.92f;
		float num23 = (getBlenshape(MXBlendshapeLocations.eyeLookUp_L) - getBlenshape(MXBlendshapeLocations.eyeLookDown_L)) * 3.1f * 1f;
		float num24 = (getBlenshape(MXBlendshapeLocations.eyeLookUp_R) - getBlenshape(MXBlendshapeLocations.eyeLookDown_R)) * 3.1f * 1f;
		eyeXQueue_L.Enqueue(num21);
		eyeXQueue_R.Enqueue(num22);
		eyeYQueue_L.Enqueue(num23);
		eyeYQueue_R.Enqueue(num24);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, eyeXQueue_L.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, eyeXQueue_R.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY, eyeYQueue_L.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY, eyeYQueue_R.Average);
		float landmarkDistance3 = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeLeft_Open);
		float landmarkDistance4 = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeRight_Open);
		// These return values are discarded; the raw ratios are used further down.
		MathExtensions.MapAndClamp(landmarkDistance3, 0.4f, 1f, 0f, 1f);
		MathExtensions.MapAndClamp(landmarkDistance4, 0.4f, 1f, 0f, 1f);
		// Baseline 0.5 - 0.125 + 0.06 = 0.435 with no blink or wide; a full blink brings it near
		// -0.465.
		float num25 = 0.5f + (getBlenshape(MXBlendshapeLocations.eyeBlink_L) * -0.9f + getBlenshape(MXBlendshapeLocations.eyeWide_L) * 1.1f) - 0.125f;
		float num26 = 0.5f + (getBlenshape(MXBlendshapeLocations.eyeBlink_R) * -0.9f + getBlenshape(MXBlendshapeLocations.eyeWide_R) * 1.1f) - 0.125f;
		num25 += 0.06f;
		num26 += 0.06f;
		// A smile above 0.52 widens the eyes by up to 15% and adds up to 0.05. This offsets the
		// squint the tracker reports during a smile.
		float num27 = MathExtensions.MapAndClamp(num9, 0.52f, 1f, 1f, 1.15f);
		float num28 = MathExtensions.MapAndClamp(num9, 0.52f, 1f, 0f, 0.05f);
		num25 *= num27;
		num26 *= num27;
		num25 += num28;
		num26 += num28;
		// Clamp01 drops the negative half of the -0.1..0.1 range, so lower sensitivities add 0,
		// not a negative offset.
		float num29 = MathExtensions.Clamp01(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, -0.1f, 0.1f));
		float num30 = MathExtensions.ClampBetween(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, 0.9f, 1.2f), 0.95f, 1.15f);
		num25 *= num30;
		num26 *= num30;
		num25 += num29;
		num26 += num29;
		float num31 = MathExtensions.Average(num25, num26);
		float num32 = num25 - num31;
		float num33 = num26 - num31;
		// As the mouth moves sideways the eyes are partly averaged, lifted on one side, and
		// blended up to 20% toward the raw landmark openness ratios.
		float num34 = Mathf.Abs(MathExtensions.ClampBetween(num8, -1f, 1f) * 0.1f);
		float num35 = MathExtensions.Average(num25, num26);
		num25 = num34 * num35 + (1f - num34) * num25;
		num26 = num34 * num35 + (1f - num34) * num26;
		num25 += Mathf.Abs(MathExtensions.ClampBetween(num8, 0f, 1f)) * 0.2f;
		num26 += Mathf.Abs(MathExtensions.ClampBetween(num8, -1f, 0f)) * 0.2f;
		float num36 = Mathf.Abs(MathExtensions.ClampBetween(num8, -1f, 1f) * 0.2f);
		num26 = num36 * landmarkDistance4 + (1f - num36) * num26;
		num25 = num36 * landmarkDistance3 + (1f - num36) * num25;
		num26 -= MathExtensions.MapAndClamp(num4, -1f, 1f, 0.123f, -0.123f);
		num25 -= MathExtensions.MapAndClamp(num4, -1f, 1f, 0.123f, -0.123f);
		float num37 = MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0f, 1f, 0.001f, 0.06f);
		// Openness below the blink threshold (0.001..0.06, set by sensitivity) snaps to fully
		// closed.
		if (num25 < num37)
		{
			num25 = 0f;
		}
		if (num26 < num37)
		{
			num26 = 0f;
		}
		float num38 = MathExtensions.MapAndClamp(num18, 0f, 1f, 1f, 1.06f);
		num25 *= num38;
		num26 *= num38;
		// If one eye is shut and the two differ by more than 0.1, a wink is assumed; zeros go into
		// the bind queues so the eyes are not pulled together.
		if (!((num26 <= 0.001f || num25 <= 0.001f) && Mathf.Abs(num25 - num26) > 0.1f))
		{
			num31 = MathExtensions.Average(num25, num26);
			num32 = num25 - num31;
			num33 = num26 - num31;
			// The left eye's deviation goes into the "Right" queue and is added to the right eye
			// below, which moves each eye 75% toward the other's offset.
			eyeBindQueueRight.Enqueue(num32 * 0.75f);
			eyeBindQueueLeft.Enqueue(num33 * 0.75f);
		}
		else
		{
			eyeBindQueueRight.Enqueue(0f);
			eyeBindQueueLeft.Enqueue(0f);
		}
		num26 += eyeBindQueueRight.AverageExact;
		num25 += eyeBindQueueLeft.AverageExact;
		// Always: both eyes take their mean, and a mean of 0.05 or less closes both.
		// OnlyWhenRotated: the eye turned away from the camera copies the visible one.
		if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always || (config.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState != HeadRotationState.Normal))
		{
			if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always)
			{
				float num39 = (num26 + num25) / 2f;
				if (num39 <= 0.05f)
				{
					num25 = 0f;
					num26 = 0f;
				}
				else
				{
					num25 = num39;
					num26 = num39;
				}
			}
			else if (headRotationState == HeadRotationState.RotatedLeft)
			{
				num25 = num26;
			}
			else if (headRotationState == HeadRotationState.RotatedRight)
			{
				num26 = num25;
			}
		}
		eyeLeftQueue.Enqueue(num25);
		eyeRightQueue.Enqueue(num26);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, eyeLeftQueue.AverageExact);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, eyeRightQueue.AverageExact);
		smoothingQueuePosX.Enqueue(faceData.position.x);
		smoothingQueuePosY.Enqueue(faceData.position.y);
		smoothingQueuePosZ.Enqueue(faceData.position.z);
		float facePositionX = smoothingQueuePosX.AverageExact;
		float facePositionY = smoothingQueuePosY.AverageExact;
		float facePositionZ = smoothingQueuePosZ.AverageExact;
		facePositionX *= 1.1f;
		facePositionY *= 1.1f;
		facePositionZ *= 1.2f;
		// Turning the head shrinks the position response by up to 45% on X and 20% on Y at ±90°,
		// and by up to 80% on Z.
		facePositionX *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(num10, -90f, 90f, -0.45f, 0.45f));
		facePositionY *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(num11, -90f, 90f, -0.2f, 0.2f));
		facePositionZ *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(num10, -90f, 90f, -0.8f, 0.8f));
		facePositionZ -= num18 * -0.61f * 0.001f;
		facePositionZ -= num4 * -0.42f * 0.001f;
		// Depth is kept within -7..9 after the small mouth- and brow-driven offsets.
		facePositionZ = MathExtensions.ClampBetween(facePositionZ, -7f, 9f);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, facePositionX);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, facePositionY);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, facePositionZ);
	}
}
