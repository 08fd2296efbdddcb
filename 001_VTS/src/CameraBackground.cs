/*
 * Singleton background that is only usable where CameraBackgroundSupported returns true, which is
 * on smartphones. Awake hides the object and, on other platforms, destroys the view image. Load
 * and Unload then return early there, and elsewhere they toggle the object, the view image and
 * backgroundActive together.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraBackground : SingletonMonoBehaviour<CameraBackground>
{
	private const string LOG_TAG = "[Camera Background]";

	public const string CAMERA_INPUT_BG_NAME = "Camera Input";

	private bool backgroundActive;

	public RectTransform BackgroundImageRectTransform;
	public RawImage CameraViewBackgroundImage;


#region SETUP

	public void Awake()
	{
		SingletonMonoBehaviour<CameraBackground>.InitializeSingleton(this);
		this.gameObject.SetActive(false);

		if(!CameraBackgroundSupported())
		{
			// Once this image is destroyed, every public entry point must stop at the same support
			// check before touching it.
			Destroy(this.CameraViewBackgroundImage);
			return;
		}
	}

	public void Start()
	{
	}

	public void LateUpdate()
	{
		if(!CameraBackgroundSupported())
			return;
	}

#endregion							// SETUP




	public void Load()
	{
		if(!CameraBackgroundSupported())
			return;

		startCamera();

		// show
		this.gameObject.SetActive(true);
		this.CameraViewBackgroundImage.gameObject.SetActive(true);
		this.backgroundActive = true;
	}

	private void startCamera()
	{
		if(!CameraBackgroundSupported())
			return;


	}

	public void Unload()
	{
		if(!CameraBackgroundSupported())
			return;

		// hide
		this.backgroundActive = false;
		this.gameObject.SetActive(false);
		this.CameraViewBackgroundImage.gameObject.SetActive(false);
	}


#region HELPER

	public static bool CameraBackgroundSupported()
	{
		return PlatformHelper.IsSmartphone;
	}

#endregion							// HELPER
}
