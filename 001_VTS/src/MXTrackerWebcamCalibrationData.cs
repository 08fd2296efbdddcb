/*
 * Holds the webcam calibration for the tracker (position and rotation offsets, per-blendshape
 * offsets, scales and exponents, a mouth-open baseline and an expression boost) and stores it as
 * JSON in the config folder. The file path is set only on desktop; elsewhere, loading reports no
 * file and fills in defaults only. LoadIfValid and SaveIfValid both replace any offset or exponent
 * array that is null or not exactly MX_NUM_BLENDSHAPES long with defaults.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class MXTrackerWebcamCalibrationData : JSONSerializable<MXTrackerWebcamCalibrationData>
{
	public const string LOG_TAG = "[MXCalibration]";

	public const string WEBCAM_CALIB_FILE_NAME_MX = "webcam_calibration_mx.json";

	/// <summary>
	/// Stays null when not on desktop; LoadIfValid treats null as a missing file.
	/// </summary>
	private static readonly string calibrationFileName;

	public Vector3 translationOffset = new Vector3(0f, 0f, 0f);

	public Quaternion rotationOffsetQuaternion = Quaternion.identity;

	public float[] blendshapeCalibration;

	/// <summary>
	/// -1 marks no mouth calibration; the converter uses its landmark mouth ratio only when this
	/// value is at least -0.0001.
	/// </summary>
	public float mouthOpenCalibration = -1f;

	public float expressionBoostCalibration = 1f;

	public float[] scaleCalibration;

	public float[] exponentCalibration;

	static MXTrackerWebcamCalibrationData()
	{
		if (PlatformHelper.IsDesktop)
		{
			calibrationFileName = Path.Combine(IOHelper.GetConfigFolderPath(), "webcam_calibration_mx.json");
		}
	}

	/// <summary>
	/// Returns true only when the file existed and deserialized to a non-null object. Defaults are
	/// filled in either way, so false still leaves usable arrays. Loaded arrays of the wrong length
	/// are assigned first and then overwritten by defaults below.
	/// </summary>
	public bool LoadIfValid()
	{
		MXTrackerDefaultCalibration defaultCalibration = MXTrackerDefaultCalibration.Instance();
		bool fileExists = calibrationFileName != null && IOHelper.CheckIfFileExists(calibrationFileName);
		bool offsetsMissing = true;
		bool scalesMissing = true;
		bool exponentsMissing = true;
		bool result = false;
		if (fileExists)
		{
			MXTrackerWebcamCalibrationData loadedData = null;
			try
			{
				loadedData = JSONSerializable<MXTrackerWebcamCalibrationData>.JSONDeserialize(IOHelper.ReadTextFile(calibrationFileName));
			}
			catch
			{
				Debug.LogError(MXConfig.TAG + "[MXCalibration] Failed to read tracker calibration data file: " + calibrationFileName);
				loadedData = null;
			}
			if (checkIfValid(loadedData))
			{
				offsetsMissing = loadedData.blendshapeCalibration == null || loadedData.blendshapeCalibration.Length != MXConfig.MX_NUM_BLENDSHAPES;
				scalesMissing = loadedData.scaleCalibration == null || loadedData.scaleCalibration.Length != MXConfig.MX_NUM_BLENDSHAPES;
				exponentsMissing = loadedData.exponentCalibration == null || loadedData.exponentCalibration.Length != MXConfig.MX_NUM_BLENDSHAPES;
				translationOffset = loadedData.translationOffset;
				scaleCalibration = loadedData.scaleCalibration;
				exponentCalibration = loadedData.exponentCalibration;
				rotationOffsetQuaternion = loadedData.rotationOffsetQuaternion;
				blendshapeCalibration = loadedData.blendshapeCalibration;
				mouthOpenCalibration = loadedData.mouthOpenCalibration;
				// Clamped to 0.001..100, so a zero or negative boost in the file becomes 0.001.
				expressionBoostCalibration = MathExtensions.ClampBetween(loadedData.expressionBoostCalibration, 0.001f, 100f);
				Debug.Log(MXConfig.TAG + "[MXCalibration] Loaded calibration data file: " + calibrationFileName);
				result = true;
			}
		}
		else
		{
			Debug.Log(MXConfig.TAG + "[MXCalibration] Did not find any previous calibration file: " + calibrationFileName);
		}
		if (offsetsMissing)
		{
			Debug.Log(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape offsets found. Using default offsets.");
			blendshapeCalibration = defaultCalibration.blendshapeCalibration_Default.Values.ToArray();
		}
		// Scales are derived from the offsets, so this must run after the offsets have been
		// defaulted above.
		if (scalesMissing)
		{
			Debug.Log(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape scales found. Calculating scales based on offsets.");
			scaleCalibration = defaultCalibration.GetScalesBasedOnExpressionOffsets(blendshapeCalibration);
		}
		if (exponentsMissing)
		{
			Debug.Log(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape exponents found. Using default exponents.");
			exponentCalibration = defaultCalibration.exponentCalibration_Default.Values.ToArray();
		}
		return result;
	}

	/// <summary>
	/// When recalculateScalesBasedOnExpressionOffsets is true, the scales are rebuilt from the
	/// current offsets even if valid scales exist; otherwise the scale array is saved as it is,
	/// without a length check. Returns false when writing throws.
	/// </summary>
	public bool SaveIfValid(bool recalculateScalesBasedOnExpressionOffsets)
	{
		if (checkIfValid(this))
		{
			bool offsetsMissing = blendshapeCalibration == null || blendshapeCalibration.Length != MXConfig.MX_NUM_BLENDSHAPES;
			bool exponentsMissing = exponentCalibration == null || exponentCalibration.Length != MXConfig.MX_NUM_BLENDSHAPES;
			MXTrackerDefaultCalibration defaultCalibration = MXTrackerDefaultCalibration.Instance();
			if (offsetsMissing)
			{
				Debug.Log(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape offsets found. Using default offsets.");
				blendshapeCalibration = defaultCalibration.blendshapeCalibration_Default.Values.ToArray();
			}
			if (recalculateScalesBasedOnExpressionOffsets)
			{
				scaleCalibration = defaultCalibration.GetScalesBasedOnExpressionOffsets(blendshapeCalibration);
			}
			if (exponentsMissing)
			{
				Debug.Log(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape exponents found. Using default exponents.");
				exponentCalibration = defaultCalibration.exponentCalibration_Default.Values.ToArray();
			}
			try
			{
				string json = JSONSerialize(this, true);
				IOHelper.WriteTextFile(calibrationFileName, json);
				Debug.Log(MXConfig.TAG + "[MXCalibration] Saved calibration data file: " + calibrationFileName);
				return true;
			}
			catch
			{
				Debug.LogError(MXConfig.TAG + "[MXCalibration] Failed to write tracker calibration data file: " + calibrationFileName);
			}
		}
		else
		{
			Debug.Log(MXConfig.TAG + "[MXCalibration] Failed to save calibration data because data is invalid.");
		}
		return false;
	}

	/// <summary>
	/// Validity here means only that the object is non-null.
	/// </summary>
	private static bool checkIfValid(MXTrackerWebcamCalibrationData loadedCalibrationData)
	{
		return loadedCalibrationData != null;
	}
}
