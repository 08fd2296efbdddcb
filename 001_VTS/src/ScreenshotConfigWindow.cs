/*
 * Drives the screenshot settings window: it loads and saves the transparency, timer, color-fix and
 * custom-resolution choices through ConfigManager and mirrors them into the toggles and input
 * fields. StartScreenshot schedules three delayed Invokes: takeScreenshot raises a flag that
 * Update consumes on the next frame, showScreenshotPreviewWindow opens the preview, and
 * allowScreenshot re-arms readyToTakeScreenshot. On desktop the capture renders the model and
 * background cameras into an offscreen texture at screen or custom size inside a coroutine.
 * Otherwise it goes through the screenshot library's capture. The HD path hands its texture to the
 * library's first active resolution and to the preview canvas.
 */
using Lean.Gui;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotConfigWindow : AutoScaleWindow
{
	private const string LOG_TAG = "[ScreenshotConfig]";
	private const string SCREENSHOT_TIMER_IPD_ID = "ScreenshotTimerActiveInfoPushdownID";
	private const int MAX_TIME = 10;
	private const int DEFAULT_TIME = 3;
	private const int MIN_CUSTOM_RES = 300;
	private const int MAX_CUSTOM_RES = 15360;
	public const int DEFAULT_CUSTOM_RES_W = 1920;
	public const int DEFAULT_CUSTOM_RES_H = 1080;

	private bool bgTransparent;
	/// <summary>
	/// Cleared by StartScreenshot and set again only by the delayed allowScreenshot, so one
	/// countdown blocks new requests until shortly after its preview opens.
	/// </summary>
	private bool readyToTakeScreenshot = true;
	private bool screenshotConfigWindowActive;
	private bool screenshotConfigWindowActiveLastFrame;
	private bool useCustomResolution;
	private int customResWidth = DEFAULT_CUSTOM_RES_W;
	private int customResHeight = DEFAULT_CUSTOM_RES_H;
	private bool colorFixEnabled = true;
	/// <summary>
	/// Set by the delayed takeScreenshot and consumed by the next Update, which performs the actual
	/// capture.
	/// </summary>
	private bool takeScreenshotInNextFrame;

	/// <summary>
	/// Custom sizes are capped by both the fixed limit and the GPU's maximum texture size. A GPU
	/// reporting 8192 caps them at 8192, and one reporting 16384 caps them at 15360.
	/// </summary>
	private static int MaxCustomRes => Mathf.Min(MAX_CUSTOM_RES, SystemInfo.maxTextureSize);

	public LeanToggle BackgroundTransparentToggle;
	public Animator ScreenshotTimerAnimator;
	public Animator ScreenshotFlashAnimator;
	public GameObject CustomResClickBlocker;
	public LeanWindow ScreeshotWindow;
	public ScreenshotPreviewWindow PreviewWindow;
	public VTubeStudioModelSelection ModelSelectionBar;
	public RectTransform MainWindowPanel;
	public TransparencyManager BackgroundTransparencyManager;
	public AlmostEngine.Screenshot.ScreenshotManager ScreenshotController;
	public AlmostEngine.Screenshot.Extra.ValidationCanvas PreviewCanvas;
	public LeanToggle CustomResolutionToggle;
	public TMP_InputField CustomResolutionWidthField;
	public TMP_InputField CustomResolutionHeightField;
	public TextMeshProUGUI ResWarningText;
	public LeanToggle ColorFixToggle;
	public CanvasGroup HideOnSmartphoneCanvasGroup;

	// Vars used for the ScreenshotTime slider
	public TextMeshProUGUI textScreenshotTime;
	public RectTransform sliderScreenshotTime;
	public RectTransform barScreenshotTime;
	private bool draggingSliderScreenshotTime;
	private int sliderRepositionFrames; // force the max value to be set for *x* frames
	[Range(0, 10)]
	public int timeValue;

	private static ScreenshotConfigWindow instance;
	private void Awake()
	{
		// The static IsOpen reads the window through this reference.
		instance = this;
	}

	private void Start()
	{
		ResWarningText.text = StringHelper.Bold("⚠ ") + L.GetString("screenshot_res_warning");
		ResWarningText.enabled = false;
		initWindow();
		SetAutoScaleWindow(MainWindowPanel, 70, 1900);
	}

	private void initWindow()
	{
		// The window starts fully transparent and turned off, and stored settings are loaded into
		// fields and controls at the end of this setup.
		GetComponent<CanvasGroup>().alpha = 0;
		DisableWindow();

		RectTransform r = (RectTransform)transform;
		r.SetLeft(0); r.SetRight(0); // in case canvas width is > 1920 (e.g. in Game mode)

		if (PlatformHelper.IsSmartphone)
		{
			HideOnSmartphoneCanvasGroup.alpha = 0;
			HideOnSmartphoneCanvasGroup.interactable = false;
			HideOnSmartphoneCanvasGroup.blocksRaycasts = false;
		}

		loadScreenshotSettings();
	}

	public void ClickedButton_Close()
	{
		saveScreenshotSettings();
		DisableWindow();
	}

	public void DisableWindow()
	{
		ScreeshotWindow.TurnOff();
		SetWindowScalingActive(false);
		screenshotConfigWindowActive = false;
		// Resetting the last-frame flag makes the next opening count as a fresh open in
		// updateSliders, which then re-applies the timer value for three frames.
		screenshotConfigWindowActiveLastFrame = false;
	}

	private void SetSliderStateByName(string sliderName, bool setTo)
	{
		// Only the "ScreenshotTime" slider is known; any other name is logged and ignored.
		if (sliderName == "ScreenshotTime") { draggingSliderScreenshotTime = setTo; return; }
		Debug.Log(LOG_TAG + " Slider ID unknown: " + sliderName);
	}
	public void SliderDragStarted(string sliderName) { SetSliderStateByName(sliderName, true); }
	public void SliderDragEnded(string sliderName) { SetSliderStateByName(sliderName, false); }

	private void enableWindow()
	{
		if (ModelSelectionBar.IsModelSelectionBarVisible())
		{
			ModelSelectionBar.HideModelBarImmediately();
		}

		ScreeshotWindow.TurnOn();
		SetWindowScalingActive(true);
		screenshotConfigWindowActive = true;
	}

	public void RequestScreenshot()
	{
		// Opening is refused while a countdown runs or the preview's retake countdown is active,
		// and a pushdown message is shown instead.
		if (readyToTakeScreenshot && !PreviewWindow.RetakeCountdownActive())
		{
			enableWindow();
		}
		else
		{
			Debug.Log(LOG_TAG + " User tried to open screenshot window but screenshot timer is still active. Please wait.");
			InfoPushdown.Instance().Push(InfoPushdownType.CatStab, L.GetString("screenshot_timer_active_m"), MAX_TIME, 3.4f, false, SCREENSHOT_TIMER_IPD_ID, true);
		}
	}

	public void StartScreenshot()
	{
		if (readyToTakeScreenshot)
		{
			// Settings are persisted before the countdown starts, so the stored values match those
			// used for this capture.
			saveScreenshotSettings();

			readyToTakeScreenshot = false;
			// All three callbacks are timed from the same timer value. With 3 seconds, the capture
			// flag is raised at 2.95 s, the preview opens at 3.75 s and new screenshots are
			// allowed at 4.2 s.
			Invoke("takeScreenshot", timeValue - 0.05f);
			Invoke("showScreenshotPreviewWindow", timeValue + 0.75f);
			Invoke("allowScreenshot", timeValue + 1.2f);
			// The guard avoids dividing by zero. The animator speed is 10 / timer, so 3 seconds
			// plays the timer animation at about 3.33 times normal speed and 10 seconds at normal
			// speed.
			if (timeValue > 0)
			{
				ScreenshotTimerAnimator.speed = MAX_TIME / (float)timeValue;
				ScreenshotTimerAnimator.SetTrigger("start");
			}
			Debug.Log(string.Format("{0} Taking screenshot in {1} seconds.", LOG_TAG, timeValue));
			DisableWindow();
		}
	}

	private void saveScreenshotSettings()
	{
		ConfigManager.SetBool(ConfigManager.C_SCREENSHOT_SETTING_TRANSPARENT, bgTransparent);
		ConfigManager.SetInt(ConfigManager.C_SCREENSHOT_SETTING_TIMER, timeValue);
		ConfigManager.SetBool(ConfigManager.C_SCREENSHOT_SETTING_COLOR_FIX, colorFixEnabled);
		ConfigManager.SetBool(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_ON, useCustomResolution);
		ConfigManager.SetInt(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_W, customResWidth);
		ConfigManager.SetInt(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_H, customResHeight);
	}

	private void loadScreenshotSettings()
	{
		bgTransparent = ConfigManager.GetBool(ConfigManager.C_SCREENSHOT_SETTING_TRANSPARENT, false);
		timeValue = ConfigManager.GetInt(ConfigManager.C_SCREENSHOT_SETTING_TIMER, DEFAULT_TIME);
		colorFixEnabled = ConfigManager.GetBool(ConfigManager.C_SCREENSHOT_SETTING_COLOR_FIX, true);
		useCustomResolution = ConfigManager.GetBool(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_ON, false);
		// Width and height are clamped on load, so a stored value outside 300 to MaxCustomRes
		// comes back in range. This covers, for example, a size saved on a GPU with a larger
		// texture limit.
		customResWidth = ConfigManager.GetInt(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_W, DEFAULT_CUSTOM_RES_W)
			.ClampBetween(MIN_CUSTOM_RES, MaxCustomRes);
		customResHeight = ConfigManager.GetInt(ConfigManager.C_SCREENSHOT_SETTING_CUSTOM_RES_H, DEFAULT_CUSTOM_RES_H)
			.ClampBetween(MIN_CUSTOM_RES, MaxCustomRes);

		// Controls are updated through the WithoutNotify setters, so loading does not fire their
		// change events.
		BackgroundTransparentToggle.SetWithoutNotify(bgTransparent);
		CustomResolutionToggle.SetWithoutNotify(useCustomResolution);
		CustomResolutionWidthField.SetTextWithoutNotify(customResWidth.ToString());
		CustomResolutionHeightField.SetTextWithoutNotify(customResHeight.ToString());
		// The click blocker is active exactly when custom resolution is off.
		CustomResClickBlocker.SetActive(!useCustomResolution);
		ColorFixToggle.SetWithoutNotify(colorFixEnabled);
		ResWarningText.enabled = showResWarning();
	}

	private void takeScreenshot()
	{
		takeScreenshotInNextFrame = true;
	}

	private void takeScreenshotNow()
	{
		// Cleared here as well as in Update, so a direct call also leaves no capture pending.
		takeScreenshotInNextFrame = false;

		if (PlatformHelper.IsDesktop)
		{
			// Without a custom resolution the HD path renders at the current screen size.
			int screenshotWidth = useCustomResolution ? customResWidth : Screen.width;
			int screenshotHeight = useCustomResolution ? customResHeight : Screen.height;
			int maxTexSize = SystemInfo.maxTextureSize;
			// A size beyond the GPU texture limit cannot be rendered into one texture, for example
			// a 15360-wide preset on a GPU limited to 8192, so the library capture is used
			// instead.
			if (screenshotWidth > maxTexSize || screenshotHeight > maxTexSize)
			{
				Debug.LogWarning($"{LOG_TAG} Resolution ({screenshotWidth}x{screenshotHeight}) exceeds max texture size ({maxTexSize}x{maxTexSize}) on this GPU. Falling back to standard screenshot.");
				takeScreenshotStandard();
				return;
			}
			takeScreenshotHD(screenshotWidth, screenshotHeight);
		}
		else
		{
			takeScreenshotStandard();
		}
	}

	private void takeScreenshotStandard()
	{
		// disable/enable the background layer while keeping the model visible
		ScreenshotController.m_Config.m_Cameras[1].m_Active = !bgTransparent;

		// Index 0 is the model camera and index 1 the background camera. The model camera defaults
		// to IGNORE_BASE and switches to APPLY_BASE only for transparent captures, where it clears
		// to the background color with alpha 0.
		ScreenshotController.m_Config.m_Cameras[0].m_ClearSettings = AlmostEngine.Screenshot.ScreenshotCamera.CustomSettings.IGNORE_BASE;
		if (bgTransparent)
		{
			ScreenshotController.m_Config.m_Cameras[0].m_ClearSettings = AlmostEngine.Screenshot.ScreenshotCamera.CustomSettings.APPLY_BASE;
			ScreenshotController.m_Config.m_Cameras[0].m_ClearFlags = CameraClearFlags.SolidColor;
			Color alpha0 = ScreenshotController.m_Config.m_Cameras[1].m_Camera.backgroundColor;
			alpha0.a = 0;
			ScreenshotController.m_Config.m_Cameras[0].m_BackgroundColor = alpha0;
		}
		else
		{
			// For an opaque capture the background is made visible here, and
			// showScreenshotPreviewWindow restores it later.
			BackgroundTransparencyManager.MakeVisibleForScreenshot();
		}

		if (bgTransparent && PlatformHelper.IsAndroid)
		{
			// This is required for correct transparency on Android. (otherwise the model is only semi-transparent)
			ScreenshotController.m_Config.m_RecomputeAlphaLayer = true;
		}
		else
		{
			// Reset explicitly, so an earlier Android transparent capture does not leave alpha
			// recomputation switched on.
			ScreenshotController.m_Config.m_RecomputeAlphaLayer = false;
		}

		Debug.Log(LOG_TAG + " Taking screenshot" + (bgTransparent ? " with transparent background." : " with visible background."));
		ScreenshotFlashAnimator.SetTrigger("show");
		PreviewCanvas.Capture(); // this takes the actual screenshot
	}

	private void takeScreenshotHD(int width, int height)
	{
		Debug.Log($"{LOG_TAG} Taking HD screenshot at {width}x{height}" + (bgTransparent ? " with transparent background." : " with visible background."));
		StartCoroutine(captureHDCoroutine(width, height));
	}

	private IEnumerator captureHDCoroutine(int width, int height)
	{
		// Wait for end of frame so all pending rendering is complete
		yield return new WaitForEndOfFrame();

		// Same background handling as the standard path; the restore happens in
		// showScreenshotPreviewWindow.
		if (!bgTransparent)
			BackgroundTransparencyManager.MakeVisibleForScreenshot();

		Camera modelCam = ScreenshotController.m_Config.m_Cameras[0].m_Camera;
		Camera bgCam    = ScreenshotController.m_Config.m_Cameras[1].m_Camera;
		// A 24-bit depth buffer lets the model render with depth testing, and the ARGB32 format
		// keeps an alpha channel.
		RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

		// The model render pass and bloom receive the target size only when it differs from the
		// screen size. For example, 1920x1080 on a 1920x1080 screen skips both.
		bool overrideActive = width != Screen.width || height != Screen.height;
		if (overrideActive)
		{
			ModelRenderPass.SetScreenshotOverride(width, height);
			Effect_Bloom.SetScreenshotOverride(width);
		}

		// The model camera's target, clear flags and background color are saved here and restored
		// after every branch, because each branch changes them.
		RenderTexture oldTarget = modelCam.targetTexture;
		CameraClearFlags oldClearFlags = modelCam.clearFlags;
		Color oldBgColor = modelCam.backgroundColor;

		Texture2D exportTexture;
		if (bgTransparent && colorFixEnabled)
		{
			// Custom alpha clear extraction:
			// Capture 1: Render model on black background → pixel color = model * alpha
			modelCam.clearFlags = CameraClearFlags.SolidColor;
			modelCam.targetTexture = renderTexture;
			modelCam.backgroundColor = Color.black;
			modelCam.Render();

			RenderTexture.active = renderTexture;
			// RGB24 is enough for the two intermediate captures because alpha is derived from
			// their difference.
			Texture2D darkCapture = new Texture2D(width, height, TextureFormat.RGB24, false);
			darkCapture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			darkCapture.Apply();

			// Capture 2: Render model on pure white background → pixel color = model*a + 255*(1-a)
			modelCam.backgroundColor = Color.white;
			modelCam.Render();

			RenderTexture.active = renderTexture;
			Texture2D lightCapture = new Texture2D(width, height, TextureFormat.RGB24, false);
			lightCapture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			lightCapture.Apply();

			// Extract RGB and Alpha: alpha = 255 - average(light - dark), RGB = dark * 255 / alpha
			Color32[] darkPixels = darkCapture.GetPixels32();
			Color32[] lightPixels = lightCapture.GetPixels32();
			Color32[] exportPixels = new Color32[darkPixels.Length];

			for (int i = 0; i < darkPixels.Length; i++)
			{
				// Worked example: a red channel of 200 at half coverage gives dark ≈ 100 and light
				// ≈ 227, a difference of 127. With similar differences on all channels, alpha =
				// 255 - 127 = 128 and red = 100 * 255 / 128 = 199.
				int diffR = lightPixels[i].r - darkPixels[i].r;
				int diffG = lightPixels[i].g - darkPixels[i].g;
				int diffB = lightPixels[i].b - darkPixels[i].b;

				// Averaging the three channel differences and clamping keeps alpha within 0 to
				// 255, even where rounding makes a light value fall below its dark value.
				int a = Mathf.Clamp(255 - ((diffR + diffG + diffB) / 3), 0, 255);

				// At alpha 0 or 1 the RGB stays 0 from the array's default, which avoids dividing
				// by zero or hugely amplifying tiny values. Min caps results that rounding pushes
				// above 255.
				if (a > 1)
				{
					exportPixels[i].r = (byte)Mathf.Min(255, (darkPixels[i].r * 255) / a);
					exportPixels[i].g = (byte)Mathf.Min(255, (darkPixels[i].g * 255) / a);
					exportPixels[i].b = (byte)Mathf.Min(255, (darkPixels[i].b * 255) / a);
				}
				exportPixels[i].a = (byte)a;
			}

			// Cleanup temp textures
			Destroy(darkCapture);
			Destroy(lightCapture);

			exportTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			exportTexture.wrapMode = TextureWrapMode.Clamp;
			exportTexture.SetPixels32(exportPixels);
			exportTexture.Apply();
		}
		else if (bgTransparent)
		{
			// Without the color fix, the model is rendered once over the background camera's color
			// with alpha set to 0, and the result is read back together with its alpha.
			modelCam.clearFlags = CameraClearFlags.SolidColor;
			Color transparentBlack = bgCam.backgroundColor;
			transparentBlack.a = 0f;
			modelCam.backgroundColor = transparentBlack;
			modelCam.targetTexture = renderTexture;
			modelCam.Render();

			RenderTexture.active = renderTexture;
			exportTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			exportTexture.wrapMode = TextureWrapMode.Clamp;
			exportTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			exportTexture.Apply();
		}
		else
		{
			// 1. Capture the background camera to the temporary screenshot texture
			RenderTexture origBgTarget = bgCam.targetTexture;
			// The background camera targets the shared texture only for this render and is
			// restored right away. The model camera then clears depth only, so it draws over the
			// background pixels.
			bgCam.targetTexture = renderTexture;
			bgCam.Render();
			bgCam.targetTexture = origBgTarget;

			modelCam.clearFlags = CameraClearFlags.Depth;
			modelCam.targetTexture = renderTexture;
			modelCam.Render();

			RenderTexture.active = renderTexture;
			exportTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
			exportTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			exportTexture.Apply();
		}

		// Cleanup and restore
		RenderTexture.active = null;
		modelCam.targetTexture = oldTarget;
		modelCam.clearFlags = oldClearFlags;
		modelCam.backgroundColor = oldBgColor;
		// The render texture is no longer needed once its pixels have been read into
		// exportTexture.
		Destroy(renderTexture);
		if (overrideActive)
			Effect_Bloom.ClearScreenshotOverride();

		ScreenshotFlashAnimator.SetTrigger("show");

		// Update the saver resolution and preview image
		AlmostEngine.Screenshot.ScreenshotResolution activeRes = ScreenshotController.m_Config.GetFirstActiveResolution();
		// The first active resolution in the library config gets the HD texture and size; if there
		// is none, only the preview receives the image.
		if (activeRes != null)
		{
			activeRes.m_Texture = exportTexture;
			activeRes.m_Width = width;
			activeRes.m_Height = height;
		}

		PreviewCanvas.m_Texture.texture = exportTexture;
		PreviewCanvas.m_Texture.SetNativeSize();

		// Scale the texture image to fit the container height to keep aspect ratio and show correct preview size
		float heightRatio = PreviewCanvas.m_ImageContainer.rect.height / exportTexture.height;
		PreviewCanvas.m_Texture.transform.localScale = new Vector3(heightRatio, heightRatio, heightRatio);
	}

	private void showScreenshotPreviewWindow()
	{
		// Undoes MakeVisibleForScreenshot from either capture path before the preview opens.
		BackgroundTransparencyManager.RestoreAfterScreenshotIfWasMadeVisible();
		PreviewWindow.EnableWindow();
	}

	private void allowScreenshot()
	{
		readyToTakeScreenshot = true;
	}

	#region User settings
	public bool ScreenshotRequestAllowed()
	{
		// A new request needs the previous cycle finished, the config window closed, the preview
		// window off and no retake countdown.
		return readyToTakeScreenshot &&
			 !screenshotConfigWindowActive &&
			 !PreviewWindow.ScreeshotWindow.On &&
			 !PreviewWindow.RetakeCountdownActive();
	}

	public void ToggleBackgroundTransparentForScreenshot(bool transparent)
	{
		bgTransparent = transparent;
		saveScreenshotSettings();
	}

	public void ToggleColorFix(bool on)
	{
		colorFixEnabled = on;
		saveScreenshotSettings();
	}

	public void ToggleCustomResolution(bool on)
	{
		useCustomResolution = on;
		CustomResClickBlocker.SetActive(!useCustomResolution);
		ResWarningText.enabled = showResWarning();
		saveScreenshotSettings();
	}

	public void OnCustomResolutionFieldChanged()
	{
		// Unparseable text keeps the previous value, and parsed values are clamped, so 100 becomes
		// 300 and 20000 becomes MaxCustomRes. Both fields are then rewritten to show what is
		// stored.
		if (int.TryParse(CustomResolutionWidthField.text.Trim(), out int w))
		{
			customResWidth = Mathf.Clamp(w, MIN_CUSTOM_RES, MaxCustomRes);
		}
		if (int.TryParse(CustomResolutionHeightField.text.Trim(), out int h))
		{
			customResHeight = Mathf.Clamp(h, MIN_CUSTOM_RES, MaxCustomRes);
		}
		CustomResolutionWidthField.SetTextWithoutNotify(customResWidth.ToString());
		CustomResolutionHeightField.SetTextWithoutNotify(customResHeight.ToString());
		ResWarningText.enabled = showResWarning();
		saveScreenshotSettings();
	}

	private void setCustomResolutionPreset(int width, int height)
	{
		// Presets are not clamped to MaxCustomRes; an oversized one is handled by the fallback in
		// takeScreenshotNow.
		customResWidth = width;
		customResHeight = height;
		CustomResolutionWidthField.SetTextWithoutNotify(customResWidth.ToString());
		CustomResolutionHeightField.SetTextWithoutNotify(customResHeight.ToString());
		ResWarningText.enabled = showResWarning();
		saveScreenshotSettings();
	}

	private bool showResWarning()
	{
		// The product is computed in long. The threshold is 7680 × 4320 = 33,177,600 pixels, so
		// the 8K and 16K presets show the warning while 4K (8,294,400) does not.
		long pixels = (long)customResWidth * customResHeight;
		return useCustomResolution && pixels >= 7680L * 4320L;
	}

	public void SetCustomResolution_1080p() => setCustomResolutionPreset(DEFAULT_CUSTOM_RES_W, DEFAULT_CUSTOM_RES_H);
	public void SetCustomResolution_2K() => setCustomResolutionPreset(2560, 1440);
	public void SetCustomResolution_4K() => setCustomResolutionPreset(3840, 2160);
	public void SetCustomResolution_8K() => setCustomResolutionPreset(7680, 4320);
	public void SetCustomResolution_16K() => setCustomResolutionPreset(MAX_CUSTOM_RES, 8640);
	#endregion

	private void Update()
	{
		if (ScreeshotWindow.On)
		{
			UpdateScale();
			updateSliders();
		}

		// The flag raised by the delayed takeScreenshot is handled here; on desktop, outstanding
		// async GPU readbacks are waited on before capturing.
		if (takeScreenshotInNextFrame)
		{
			takeScreenshotInNextFrame = false;
			if (PlatformHelper.IsDesktop)
			{
				// Desktop: ensure any pending GPU readback completes before capturing
				UnityEngine.Rendering.AsyncGPUReadback.WaitAllRequests();
			}
			takeScreenshotNow();
		}
	}

	private void updateSliders()
	{
		// Runs only while the config window is active. The three-frame countdown starts on the
		// first active frame, and dragging copies the slider position into timeValue and stops the
		// countdown. Otherwise the stored timeValue is pushed back to the slider while frames
		// remain.
		if (screenshotConfigWindowActive)
		{
			if (!screenshotConfigWindowActiveLastFrame) { sliderRepositionFrames = 3; } // set value to correct max time for 3 more frames after opening (to fix wrong text size)

			// text time
			if (draggingSliderScreenshotTime) { sliderScreenshotTime.UpdateValueBySliderPos(barScreenshotTime, textScreenshotTime, ref timeValue, MAX_TIME, false); sliderRepositionFrames = 0; }
			else if (sliderRepositionFrames > 0) { sliderRepositionFrames--; sliderScreenshotTime.SetValueTo(barScreenshotTime, textScreenshotTime, ref timeValue, timeValue, MAX_TIME, false); }
		}
		// Recorded on every call, so the next call can detect a fresh opening.
		screenshotConfigWindowActiveLastFrame = screenshotConfigWindowActive;
	}

	/// <summary>
	/// Reads the instance stored in Awake.
	/// </summary>
	public static bool IsOpen() { return instance.ScreeshotWindow.On; }

	public void ClickedHelp_ColorFix()
	{
		string info = L.GetString("screenshot_color_fix_b") + "\n\n" + StringHelper.EmphasisNonBold(L.GetString("c_warning_b")) + " " + L.GetString("screenshot_color_fix_c");

		InfoWindowNamespace.InfoWindow.Instance().ShowInfo(info);
	}

	public static string GetDefaultResolutionText(int width, int height)
	{
		// Sizes at or below the 300-pixel minimum, including 300 itself, get no label, and
		// otherwise only the five preset sizes get one. For example, 3840x2160 returns "(4K)" and
		// 3000x2000 returns an empty string.
		if (width <= MIN_CUSTOM_RES || height <= MIN_CUSTOM_RES) return string.Empty;
		if (width == DEFAULT_CUSTOM_RES_W && height == DEFAULT_CUSTOM_RES_H) return "(1080p)";
		if (width == 2560 && height == 1440) return "(2K)";
		if (width == 3840 && height == 2160) return "(4K)";
		if (width == 7680 && height == 4320) return "(8K)";
		if (width == MAX_CUSTOM_RES && height == 8640) return "(16K)";
		return string.Empty;
	}
}
