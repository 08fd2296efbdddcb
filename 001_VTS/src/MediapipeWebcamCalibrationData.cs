/*
 * Holds the face-tracking calibration offsets and stores them as JSON in the config folder.
 * LoadIfValidOtherwiseDefault reads the file into this instance. When the file is missing,
 * unreadable or deserializes to null, it keeps the current values, fills 52 zero blendshape
 * entries and writes them back through SaveIfValid. The static file name is rebuilt on every load
 * and save, so all instances share one path. DoCalibrationFadeStep, called once per frame, blends
 * RotationOffsetQuaternion toward RotationTarget until CalibrationFade passes 1.
 */
using UnityEngine;

[System.Serializable]
public class MediapipeWebcamCalibrationData : JSONSerializable<MediapipeWebcamCalibrationData>
{
	public const float DEFAULT_MOUTH_DIST_CALIB = 0.017f;
	public const float DEFAULT_EYE_DIFF_CALIB = 0.0f;
	public static Vector3 DEFAULT_EYE_XY_CALIB = new Vector3(0.0f, 0.0f, 0.12f);

	public const string WEBCAM_CALIB_FILE_NAME_MEDIAPIPE = "webcam_calibration_mediapipe.json";

	private static string calibrationFileName;

	public double Timestamp;

	/// <summary>
	/// Starts at 1, so the first fade step pushes it past 1 and snaps the rotation straight to
	/// RotationTarget; later steps do nothing until a caller lowers it again.
	/// </summary>
	public float CalibrationFade = 1.0f;
	public Quaternion RotationTarget = Quaternion.identity;

	public Vector3 PositionTarget = Vector3.zero;
	public Vector3 TranslationOffset = Vector3.zero;
	public Quaternion RotationOffsetQuaternion = Quaternion.identity;

	public float MouthOpenCalibration = DEFAULT_MOUTH_DIST_CALIB;
	public float EyeDiffCalibration;
	public Vector3 EyeXYCalibration = DEFAULT_EYE_XY_CALIB;

	public float[] BlendshapeCalibration;

	public MediapipeWebcamCalibrationData()
	{
		// A valid loaded file replaces this offset, so the 90° roll only survives on the default
		// path, where it is then saved.
		if (PlatformHelper.IsAndroid)
		{
			// Rotate calibration offset for default Android camera.
			RotationOffsetQuaternion = Quaternion.Euler(0.0f, 0.0f, 90.0f);
		}
	}

	public bool LoadIfValidOtherwiseDefault()
	{
		calibrationFileName = System.IO.Path.Combine(IOHelper.GetConfigFolderPath(), WEBCAM_CALIB_FILE_NAME_MEDIAPIPE);
		bool saveDefault = true;

		if (calibrationFileName != null && IOHelper.CheckIfFileExists(calibrationFileName))
		{
			MediapipeWebcamCalibrationData loadedCalibrationData = null;
			try
			{
				loadedCalibrationData = JSONSerializable<MediapipeWebcamCalibrationData>.JSONDeserialize(IOHelper.ReadTextFile(calibrationFileName));

				if (checkIfValid(loadedCalibrationData))
				{
					// Only the offsets and calibration values come from the file. The targets are
					// reset to the loaded offsets and the fade to 1, so a following
					// DoCalibrationFadeStep slerps between equal rotations and changes nothing.
					Timestamp = loadedCalibrationData.Timestamp;
					TranslationOffset = loadedCalibrationData.TranslationOffset;
					RotationOffsetQuaternion = loadedCalibrationData.RotationOffsetQuaternion;
					BlendshapeCalibration = loadedCalibrationData.BlendshapeCalibration;
					MouthOpenCalibration = loadedCalibrationData.MouthOpenCalibration;
					EyeDiffCalibration = loadedCalibrationData.EyeDiffCalibration;
					EyeXYCalibration = loadedCalibrationData.EyeXYCalibration;
					CalibrationFade = 1.0f;
					PositionTarget = TranslationOffset;
					RotationTarget = RotationOffsetQuaternion;

					saveDefault = false;

					Debug.Log(MediapipeFaceData.LOG_TAG + " Loaded calibration data file: " + calibrationFileName);
				}
			}
			catch
			{
				// Any read or parse exception leaves saveDefault true, so the file is overwritten
				// with the defaults below.
				Debug.LogError(MediapipeFaceData.LOG_TAG + " Failed to read tracker calibration data file: " + calibrationFileName);
				loadedCalibrationData = null;
			}
		}
		else
		{
			Debug.Log(MediapipeFaceData.LOG_TAG + " Did not find any previous calibration file: \"" + calibrationFileName + "\". Using default.");
		}

		if (saveDefault)
		{
			Debug.Log(MediapipeFaceData.LOG_TAG + " Setting up default calibration file.");

			int blendshapeCount = 52;

			BlendshapeCalibration = new float[blendshapeCount];
			for (int i = 0; i < 52; i++)
			{
				BlendshapeCalibration[i] = 0.0f;
			}

			SaveIfValid();
		}

		// True only when a file was loaded; defaults being written gives false whether or not that
		// save succeeded.
		return !saveDefault;
	}

	public bool SaveIfValid()
	{
		calibrationFileName = System.IO.Path.Combine(IOHelper.GetConfigFolderPath(), WEBCAM_CALIB_FILE_NAME_MEDIAPIPE);

		if (checkIfValid(this))
		{
			try
			{
				string jsonString = JSONSerializable<MediapipeWebcamCalibrationData>.JSONSerialize(this, true);
				IOHelper.WriteTextFile(calibrationFileName, jsonString);
				Debug.Log(MediapipeFaceData.LOG_TAG + " Saved calibration data file: " + calibrationFileName);
				return true;
			}
			catch
			{
				Debug.LogError(MediapipeFaceData.LOG_TAG + " Failed to write tracker calibration data file: " +
					calibrationFileName);
				return false;
			}
		}
		Debug.Log(MediapipeFaceData.LOG_TAG + " Failed to save calibration data because data is invalid.");
		return false;
	}

	private static bool checkIfValid(MediapipeWebcamCalibrationData loadedCalibrationData)
	{
		return loadedCalibrationData != null;
	}

	public void DoCalibrationFadeStep()
	{
		if (CalibrationFade <= 1.0f)
		{
			// The rate is 0.8π, about 2.51 per second. At 60 FPS each step adds about 0.042, so a
			// fade restarted from 0 reaches 1 in about 24 frames, roughly 0.4 s. Each slerp starts
			// from the already blended rotation, and clamping t to 1 lands exactly on the target.
			CalibrationFade += Time.deltaTime * Mathf.PI * 0.8f;
			RotationOffsetQuaternion = Quaternion.Slerp(RotationOffsetQuaternion, RotationTarget, Mathf.Clamp01(CalibrationFade));
		}
	}
}
