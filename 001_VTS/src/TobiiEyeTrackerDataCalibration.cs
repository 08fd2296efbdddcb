/*
 * Holds head rotation and position offsets that are subtracted from raw tracker data, and stores
 * them as JSON in the config folder. Initialize loads the file at most once per run.
 * SaveCalibrationData writes the current offsets through a reused DTO. Apply turns
 * TobiiEyeTrackerData's raw face values into calibrated ones. Until a file loads, the offsets stay
 * at zero, so Apply just copies the raw values.
 */
using System.IO;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;

public static class TobiiEyeTrackerDataCalibration
{
    /// <summary>
    /// This is the JSON shape of the calibration file and holds only the two offset vectors.
    /// </summary>
    public class TobiiEyeTrackerDataCalibration_DTO : JSONSerializable<TobiiEyeTrackerDataCalibration_DTO>
    {
        public Vector3 FaceRotation = new Vector3(0f, 0f, 0f);
        public Vector3 FacePosition = new Vector3(0f, 0f, 0f);
    }

    private const string LOG_TAG = "[TobiiTracker]";

    public const string TOBII_CALIB_FILE_NAME = "tobii_calibration.json";

    /// <summary>
    /// The calibration offsets are public, so other code can set them before calling
    /// SaveCalibrationData.
    /// </summary>
    public static Vector3 FaceRotation = new Vector3(0f, 0f, 0f), FacePosition = new Vector3(0f, 0f, 0f);
    private static bool triedLoadingCalibrationData = false;
    private static string getCalibrationFileName()
    {
        return Path.Combine(IOHelper.GetConfigFolderPath(), TOBII_CALIB_FILE_NAME);
    }
    private static TobiiEyeTrackerDataCalibration_DTO saveDataDTO = new TobiiEyeTrackerDataCalibration_DTO();

    /// <summary>
    /// The guard flag is set before loading, so a failed or missing file is not retried by later
    /// calls. LoadCalibrationData can still be called directly to reload.
    /// </summary>
    public static void Initialize()
    {
        if (!triedLoadingCalibrationData)
        {
            triedLoadingCalibrationData = true;
            LoadCalibrationData();
        }
    }


    public static bool LoadCalibrationData()
    {
        string filePath = getCalibrationFileName();
        Debug.Log(LOG_TAG + " Trying to load Tobii calibration data from " + StringHelper.FormatPath(filePath));

        if(IOHelper.CheckIfFileExists(filePath))
        {
            try
            {
                // Any exception, including one from a null deserialization result on the next
                // line, lands in the catch. The static offsets are assigned only after the DTO
                // reads succeed.
                saveDataDTO = TobiiEyeTrackerDataCalibration_DTO.JSONDeserialize(IOHelper.ReadTextFile(filePath));
                Vector3 loadedRot = saveDataDTO.FaceRotation;
                FaceRotation = saveDataDTO.FaceRotation;
                Vector3 loadedPos = saveDataDTO.FacePosition;
                FacePosition = saveDataDTO.FacePosition;
                Debug.Log(LOG_TAG + " Successfully loaded Tobii calibration data.");
                return true;
            }
            catch
            {
                Debug.LogError(LOG_TAG + " Failed to load Tobii calibration data from " + StringHelper.FormatPath(filePath));
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " No Tobii calibration data found at expected path. Using default values so please calibrate once.");
        }

        // Returns false both when the file is missing and when reading or parsing it failed.
        return false;
    }

    /// <summary>
    /// Copies the current offsets into the shared DTO and writes them. Any exception is logged and
    /// reported as false.
    /// </summary>
    public static bool SaveCalibrationData()
    {
        string filePath = getCalibrationFileName();

        try
        {
            saveDataDTO.FaceRotation = FaceRotation;
            saveDataDTO.FacePosition = FacePosition;
            Debug.Log(LOG_TAG + " Saving Tobii calibration data to " + StringHelper.FormatPath(filePath));
            string resultJson = TobiiEyeTrackerDataCalibration_DTO.JSONSerialize(saveDataDTO, true);
            IOHelper.WriteTextFile(filePath, resultJson);
            Debug.Log(LOG_TAG + " Successfully saved Tobii calibration data.");
            return true;
        }
        catch
        {
            Debug.LogError(LOG_TAG + " Failed to save Tobii calibration data to " + StringHelper.FormatPath(filePath));
        }
        return false;
    }

    // Slightly weird, but OK...
    public static void Apply()
    {    
        // Each axis is the raw value minus the offset. For example, a raw x rotation of 12 with an
        // offset of 10 gives 2, and a zero offset passes the raw value through unchanged.
        TobiiEyeTrackerData.FaceRotation.x = TobiiEyeTrackerData.FaceRotation_Raw.x - FaceRotation.x;
        TobiiEyeTrackerData.FaceRotation.y = TobiiEyeTrackerData.FaceRotation_Raw.y - FaceRotation.y;
        TobiiEyeTrackerData.FaceRotation.z = TobiiEyeTrackerData.FaceRotation_Raw.z - FaceRotation.z;

        TobiiEyeTrackerData.FacePosition.x = TobiiEyeTrackerData.FacePosition_Raw.x - FacePosition.x;
        TobiiEyeTrackerData.FacePosition.y = TobiiEyeTrackerData.FacePosition_Raw.y - FacePosition.y;
        TobiiEyeTrackerData.FacePosition.z = TobiiEyeTrackerData.FacePosition_Raw.z - FacePosition.z;
    }



}
