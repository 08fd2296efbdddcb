using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Per-user webcam calibration, stored as JSON in the config folder on desktop platforms only.
/// </summary>
[Serializable]
public class MXTrackerWebcamCalibrationData : JSONSerializable<MXTrackerWebcamCalibrationData>
{
	public const string LOG_TAG = "[MXCalibration]";

	public const string WEBCAM_CALIB_FILE_NAME_MX = "webcam_calibration_mx.json";

	/// <summary>
	/// Stays null on non-desktop platforms. Loading then finds no file, and saving passes a null
	/// path to WriteTextFile.
	/// </summary>
	private static readonly string calibrationFileName;

	public Vector3 translationOffset = new Vector3(0f, 0f, 0f);

	public Quaternion rotationOffsetQuaternion = Quaternion.identity;

	public float[] blendshapeCalibration;

	/// <summary>
	/// -1 marks no mouth calibration; the converter skips the landmark mouth ratio while it is
	/// negative.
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
	/// Copies the fields from the file into this instance and returns true only if the file was
	/// read. Each per-blendshape array that is missing or does not have 53 entries is then filled
	/// from defaults, even when the load failed.
	/// </summary>
	public bool LoadIfValid()
	{
		MXTrackerDefaultCalibration mXTrackerDefaultCalibration = MXTrackerDefaultCalibration.Instance();
		bool flag = calibrationFileName != null && IOHelper.CheckIfFileExists(calibrationFileName);
		bool flag2 = true;
		bool flag3 = true;
		bool flag4 = true;
		bool result = false;
		if (flag)
		{
			MXTrackerWebcamCalibrationData mXTrackerWebcamCalibrationData = null;
			try
			{
				mXTrackerWebcamCalibrationData = JSONSerializable<MXTrackerWebcamCalibrationData>.JSONDeserialize(IOHelper.ReadTextFile(calibrationFileName));
			}
			catch
			{
				Debug.LogError((object)(MXConfig.TAG + "[MXCalibration] Failed to read tracker calibration data file: " + calibrationFileName));
				mXTrackerWebcamCalibrationData = null;
			}
			if (checkIfValid(mXTrackerWebcamCalibrationData))
			{
				// Each array is checked separately, so a file can keep valid offsets while its
				// scales or exponents fall back.
				flag2 = mXTrackerWebcamCalibrationData.blendshapeCalibration == null || mXTrackerWebcamCalibrationData.blendshapeCalibration.Length != 53;
				flag3 = mXTrackerWebcamCalibrationData.scaleCalibration == null || mXTrackerWebcamCalibrationData.scaleCalibration.Length != 53;
				flag4 = mXTrackerWebcamCalibrationData.exponentCalibration == null || mXTrackerWebcamCalibrationData.exponentCalibration.Length != 53;
				translationOffset = mXTrackerWebcamCalibrationData.translationOffset;
				scaleCalibration = mXTrackerWebcamCalibrationData.scaleCalibration;
				exponentCalibration = mXTrackerWebcamCalibrationData.exponentCalibration;
				rotationOffsetQuaternion = mXTrackerWebcamCalibrationData.rotationOffsetQuaternion;
				blendshapeCalibration = mXTrackerWebcamCalibrationData.blendshapeCalibration;
				mouthOpenCalibration = mXTrackerWebcamCalibrationData.mouthOpenCalibration;
				// Clamped so a corrupt or zero boost cannot cancel or blow up the expressions.
				expressionBoostCalibration = MathExtensions.ClampBetween(mXTrackerWebcamCalibrationData.expressionBoostCalibration, 0.001f, 100f);
				Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Loaded calibration data file: " + calibrationFileName));
				result = true;
			}
		}
		else
		{
			Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Did not find any previous calibration file: " + calibrationFileName));
		}
		if (flag2)
		{
			Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape offsets found. Using default offsets."));
			blendshapeCalibration = mXTrackerDefaultCalibration.blendshapeCalibration_Default.Values.ToArray();
		}
		if (flag3)
		{
			Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape scales found. Calculating scales based on offsets."));
			// Scales are derived from the offsets already chosen, so offsets must be settled
			// first.
			scaleCalibration = mXTrackerDefaultCalibration.GetScalesBasedOnExpressionOffsets(blendshapeCalibration);
		}
		if (flag4)
		{
			Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape exponents found. Using default exponents."));
			exponentCalibration = mXTrackerDefaultCalibration.exponentCalibration_Default.Values.ToArray();
		}
		return result;
	}

	/// <summary>
	/// Fills missing arrays with defaults before writing. Scales are recomputed only on request, so
	/// an absent scale array is saved as it stands.
	/// </summary>
	public bool SaveIfValid(bool recalculateScalesBasedOnExpressionOffsets)
	{
		if (checkIfValid(this))
		{
			bool flag = blendshapeCalibration == null || blendshapeCalibration.Length != 53;
			bool flag2 = exponentCalibration == null || exponentCalibration.Length != 53;
			MXTrackerDefaultCalibration mXTrackerDefaultCalibration = MXTrackerDefaultCalibration.Instance();
			if (flag)
			{
				Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape offsets found. Using default offsets."));
				blendshapeCalibration = mXTrackerDefaultCalibration.blendshapeCalibration_Default.Values.ToArray();
			}
			if (recalculateScalesBasedOnExpressionOffsets)
			{
				scaleCalibration = mXTrackerDefaultCalibration.GetScalesBasedOnExpressionOffsets(blendshapeCalibration);
			}
			if (flag2)
			{
				Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Calibration data: No blendshape exponents found. Using default exponents."));
				exponentCalibration = mXTrackerDefaultCalibration.exponentCalibration_Default.Values.ToArray();
			}
			try
			{
				string text = JSONSerialize(this, true);
				IOHelper.WriteTextFile(calibrationFileName, text);
				Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Saved calibration data file: " + calibrationFileName));
				return true;
			}
			catch
			{
				Debug.LogError((object)(MXConfig.TAG + "[MXCalibration] Failed to write tracker calibration data file: " + calibrationFileName));
			}
		}
		else
		{
			Debug.Log((object)(MXConfig.TAG + "[MXCalibration] Failed to save calibration data because data is invalid."));
		}
		return false;
	}

	private static bool checkIfValid(MXTrackerWebcamCalibrationData loadedCalibrationData)
	{
		return loadedCalibrationData != null;
	}
}
