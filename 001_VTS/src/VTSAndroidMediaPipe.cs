
/*
 * A MonoBehaviour that holds the scene references for mobile MediaPipe tracking but, as written,
 * performs no tracking. Start logs that MediaPipe will not be initialized and removes the FPS
 * counter object. Each public entry point only logs an error, and GetConfig returns null.
 */
using System;
using System.Collections.Concurrent;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using static MediapipeFaceController;

public class VTSAndroidMediaPipe : MonoBehaviour
{
	private VTSAndroidMediaPipeFaceDataInterpolator interpolator = new VTSAndroidMediaPipeFaceDataInterpolator();
	private const string LOG_TAG = "[MediaPipeLoader]";

	public MediapipeWebcamCalibrationData calibrationData;

	[Range(0.0f, 1.0f)]
	public float NewDataInfluence;
	public VTSAndroidMediaPipeConfig Config = new VTSAndroidMediaPipeConfig();

	public ARCorePreviewWindow PreviewWindow;
	public ConfigTab_Camera CameraConfigTab;
	public VTSAndroidMediaPipeCalibration AndroidMediaPipeCalibration;
	public ARAvailabilityCheck AvailabilityCheck;
	public RawImage CameraBackgroundRender,
		CameraBackgroundRender_BlackBG;
	public RawImage BasePreviewImage;
	public Transform FaceRender;
	public TextMeshProUGUI FPSTextField;

	private ConcurrentQueue<MediapipeFaceData> faceTrackingDataQueue = new ConcurrentQueue<MediapipeFaceData>();
	public Camera MediaPipeLandmarkRenderCamera;
	public Canvas MediaPipeFaceRenderCanvas;
	public RenderTexture MediaPipePreviewRender;
	public Transform MediaPipeFaceDots;
	public RenderTexture DefaultRenderTexture;

	public MediapipeToLive2DConverter ParamConverter;
	public GeneralTrackingConfig TrackingConfig;
	public MediapipeWebcamFaceTrackingEvent FaceTrackingEvent;

	private const string MEDIAPIPE_MOBILE_RENDER_LAYER_NAME = "MediaPipeMobileRenderLayer";

	// ----

	// Start is called before the first frame update
	void Start()
	{
		// No platform check precedes this, so the message is logged on every platform.
		Debug.Log(LOG_TAG + " Platform is not Android so mobile MediaPipe will not be initialized.");
		// We destroy the FPS counter as it is not used here.
		if(FPSTextField != null && FPSTextField.gameObject != null)
		{
			Destroy(FPSTextField.gameObject);
		}
	}

	// ---- public functions

	public void SanityCheckConfig()
	{
		Debug.LogError(LOG_TAG + " This should only be called on Android.");
	}

	public void GotFirstCameraFrame()
	{
		Debug.LogError(LOG_TAG + " This should only be called on Android.");
	}

	public void GotTrackingData(bool faceFound)
	{
		Debug.LogError(LOG_TAG + " This should only be called on Android.");
	}

	/// <summary>
	/// Returns null after logging; VTSAndroidMediaPipeCalibration reaches this only after its
	/// Android check passes.
	/// </summary>
	public static VTSAndroidMediaPipeConfig GetConfig()
	{
		Debug.LogError(LOG_TAG + " This should only be called on Android.");
		return null;
	}

	/// <summary>
	/// VTSAndroidMediaPipeCalibration calls this once the face has been seen in 34 calibration
	/// frames; here it only logs.
	/// </summary>
	public void DoCalibrationNow()
	{
		Debug.LogError(LOG_TAG + " This should only be called on Android.");
	}
}
