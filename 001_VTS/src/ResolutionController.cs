/*
 * Keeps the desktop window size in step with fullscreen changes and applies a resolution typed
 * into two input fields; it also sets screen auto-rotation from a stored lock setting. On desktop,
 * Update calls desktopResLoop every frame. While windowed, that loop records the window and screen
 * sizes, so the next switch into or out of fullscreen can reuse the last windowed values. Typed
 * values are clamped, saved through ConfigManager and applied only when SetResolutionTriggered is
 * called. Shortly after the first desktop frame, a one-time check enlarges a window that is too
 * small.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VTS;

/// <summary>
/// Changes the resolution of the app on Desktops.
/// </summary>
public class ResolutionController : MonoBehaviour
{

	private const string LOG_TAG = "[ResolutionController]";
	private const string LOG_TAG_GUARD = "[ResGuard]";
	/// <summary>
	/// Bounds passed to ClampBetween for stored or typed resolution values; MIN_RES_XY is also the
	/// smallest window size the startup check allows.
	/// </summary>
	private const int MIN_RES_XY = 256;
	private const int MAX_RES_XY = 8192;

	private bool hasStartedResSanityCheck;
	/// <summary>
	/// Fullscreen state from the previous desktopResLoop frame; comparing it with the current state
	/// detects the frame on which fullscreen changed.
	/// </summary>
	private bool wasFullscreenLastFrame;
	/// <summary>
	/// Screen size captured on windowed frames and used on entering fullscreen; it stays at its
	/// default until a windowed frame has run.
	/// </summary>
	private int pixelHeightOfCurrentScreen;
	/// <summary>
	/// -1 means no windowed height has been recorded yet.
	/// </summary>
	private int pixelHeightOfWindow = -1;
	private int pixelWidthOfCurrentScreen;
	private int pixelWidthOfWindow = -1;
	public LeanToggle screenRotationLockToggle;
	public TMP_InputField resXField;
	public TMP_InputField resYField;
	/// <summary>
	/// Last accepted values; SetResolutionChanged falls back to them when the fields do not parse.
	/// </summary>
	private int resX;
	private int resY;

	public void ToggleFullscreen()
	{
		// The log is written before the flip, so it reads the old state: when the app is
		// fullscreen, it logs "off".
		if (PlatformHelper.IsDesktop)
		{
			string logPostfix = Application.isEditor ? " Ignored because VTube Studio is running in the Unity Editor." : "";
			Debug.Log($"{LOG_TAG} Toggled fullscreen {(Screen.fullScreen ? "off" : "on")}." + logPostfix);
			Screen.fullScreen = !Screen.fullScreen;
		}
	}

	private void Start()
	{
		// Seeding this value keeps the first desktop frame from counting as a fullscreen change.
		wasFullscreenLastFrame = Screen.fullScreen;

		// Toggle init 
		LockScreenRotation(
			ConfigManager.SetToggle(screenRotationLockToggle, ConfigManager.C_LOCK_SCREEN_ROTATION)
			);

		resX = ConfigManager.GetInt(ConfigManager.C_WINDOW_RESOLUTION_SETTER_X).ClampBetween(MIN_RES_XY, MAX_RES_XY);
		resY = ConfigManager.GetInt(ConfigManager.C_WINDOW_RESOLUTION_SETTER_Y).ClampBetween(MIN_RES_XY, MAX_RES_XY);
		// Fills the fields without raising their change events.
		resXField.SetTextWithoutNotify(resX.ToString());
		resYField.SetTextWithoutNotify(resY.ToString());

		if (PlatformHelper.IsMac)
		{
			bool withClickIssue = PlatformHelper.IsMacOSWithClickIssue;
		}
	}

	private void setFullscreen()
	{
		Debug.Log($"{LOG_TAG} MacOS with potential click issue detected. Switching to fullscreen.");
		Screen.fullScreen = true;
	} 

	/// <summary>
	/// Only desktop platforms track resolution each frame.
	/// </summary>
	private void Update()
	{
		// Non-desktop Loop
		if (!PlatformHelper.IsDesktop)
		{
			return;
		}

		// Desktop Loop
		if (PlatformHelper.IsDesktop)
		{
			desktopResLoop();
		}
	}

	private void desktopResLoop()
	{
		if (!hasStartedResSanityCheck)
		{
			hasStartedResSanityCheck = true;
			// The flag is set first, so the check is scheduled once, 0.7 seconds after the first
			// desktop frame.
			Invoke(nameof(resolutionSanityCheck), 0.7f);
		}


		// Entering fullscreen uses the screen size captured on the last windowed frame.
		if (Screen.fullScreen && !wasFullscreenLastFrame)
		{
			Screen.SetResolution(pixelWidthOfCurrentScreen, pixelHeightOfCurrentScreen, true);
		}
		else if (!Screen.fullScreen && wasFullscreenLastFrame)
		{
			// Leaving fullscreen restores the last window size; an unset or too-small value, such
			// as the initial -1, becomes 1280x720.
			pixelHeightOfWindow = pixelHeightOfWindow < MIN_RES_XY ? 720 : pixelHeightOfWindow;
			pixelWidthOfWindow = pixelWidthOfWindow < MIN_RES_XY ? 1280 : pixelWidthOfWindow;
			Screen.SetResolution(pixelWidthOfWindow, pixelHeightOfWindow, false);
		}
		else if (!Screen.fullScreen)
		{
			// While windowed, these values are refreshed every frame so they are current at the
			// next change.
			pixelHeightOfCurrentScreen = Screen.currentResolution.height;
			pixelWidthOfCurrentScreen = Screen.currentResolution.width;
			pixelHeightOfWindow = Screen.height;
			pixelWidthOfWindow = Screen.width;
		}

		// Updated after the branches, so the next frame compares against this frame's state.
		wasFullscreenLastFrame = Screen.fullScreen;
	}

	private void resolutionSanityCheck()
	{
		// Sanitize resolution if too small
		int w = Screen.width;
		int h = Screen.height;
		bool isFullscreen = Screen.fullScreen;

		Debug.Log($"{LOG_TAG} {LOG_TAG_GUARD} Current resolution: {w}x{h}. Fullscreen: {isFullscreen.YesNo()}.");

		if (!isFullscreen)
		{
			// If either side is too small, both become the minimum; for example, 300x200 becomes
			// 256x256. Fullscreen is left alone.
			if (w < MIN_RES_XY || h < MIN_RES_XY)
			{
				Debug.LogWarning($"{LOG_TAG} {LOG_TAG_GUARD} Resolution too small ({w}x{h}), setting to {MIN_RES_XY}x{MIN_RES_XY}.");
				Screen.SetResolution(MIN_RES_XY, MIN_RES_XY, false);
			}
		}
	}


	public void LockScreenRotation(bool lockRotation)
	{
		bool autoRotate = !lockRotation;

		// On Android, all four rotations follow the lock, and locking forces portrait. Elsewhere,
		// landscape auto-rotation is always off, and locking keeps the current orientation.
		if (PlatformHelper.IsAndroid)
		{
			Screen.autorotateToLandscapeLeft = autoRotate;
			Screen.autorotateToLandscapeRight = autoRotate;
			Screen.autorotateToPortrait = autoRotate;
			Screen.autorotateToPortraitUpsideDown = autoRotate;
			Screen.orientation = autoRotate ? ScreenOrientation.AutoRotation : ScreenOrientation.Portrait;
		}
		else
		{
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = autoRotate;
			Screen.autorotateToPortraitUpsideDown = autoRotate;
			Screen.orientation = lockRotation ? Screen.orientation : ScreenOrientation.AutoRotation;
		}

		Debug.Log($"{LOG_TAG} {(autoRotate ? "Unlocked" : "Locked")} screen rotation.");
		// Saves the lock state so that Start restores it next time.
		ConfigManager.SetBool(ConfigManager.C_LOCK_SCREEN_ROTATION, !autoRotate);
	}

	public void SetResolutionChanged()
	{
		// If either field fails to parse, both go back to the previous values, even if one was
		// valid.
		if (!int.TryParse(resXField.text.Trim(), out int x) || !int.TryParse(resYField.text.Trim(), out int y))
		{
			// Reset back to previous
			x = resX;
			y = resY;
		}

		resX = x.ClampBetween(MIN_RES_XY, MAX_RES_XY);
		resY = y.ClampBetween(MIN_RES_XY, MAX_RES_XY);
		ConfigManager.SetInt(ConfigManager.C_WINDOW_RESOLUTION_SETTER_X, resX);
		ConfigManager.SetInt(ConfigManager.C_WINDOW_RESOLUTION_SETTER_Y, resY);

		// Writes the normalized value back to the fields; for example, " 1920 " shows as "1920".
		resXField.SetTextWithoutNotify(resX.ToString());
		resYField.SetTextWithoutNotify(resY.ToString());
	}

	public void SetResolutionTriggered()
	{
		// Ignore mobile platform
		if (!PlatformHelper.IsDesktop)
		{
			// Off desktop, only an error is logged and the window is not changed.
			Debug.LogError($"{LOG_TAG} Setting resolution not supported on mobile platforms.");
			return;
		}

		pixelWidthOfWindow = resX.ClampBetween(100, 100000000);
		pixelHeightOfWindow = resY.ClampBetween(100, 100000000);

		Debug.Log($"{LOG_TAG} Setting window resolution to {pixelWidthOfWindow}x{pixelHeightOfWindow}.");

		// Applies the stored values as a windowed resolution.
		Screen.SetResolution(pixelWidthOfWindow, pixelHeightOfWindow, false);
	}
}
