/*
 * Preview window shown after a screenshot is captured. EnableWindow opens it over a checkerboard
 * backdrop with resolution and time labels, and its buttons save, share, open the output folder,
 * close or retake. Closing and retaking both mark the preview texture for deletion and destroy it
 * after a short delay, and RetakeCountdownActive reports that pending state. While the window is
 * open, Update adjusts the corner radius and checker tiling every 15 frames to follow the
 * preview's scale. windowActive is static, so IsOpen reflects whichever instance last opened or
 * closed.
 */
using System;
using System.Collections.Generic;
using AlmostEngine.Screenshot;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.ScreenRecorderKit;
public class ScreenshotPreviewWindow : AutoScaleWindow
{
    private const string LOG_TAG = "[ScreenshotPreview]";

    [Header("Animation")]
    private float roundedCornersBaseValue;

    public LeanWindow ScreeshotWindow;
    public RectTransform MainWindowPanel;
    public RawImage PreviewImage;
    public ImageWithRoundedCorners RoundedCorners;
    [Header("Checker Pattern")]
    public RawImage CheckerPatternImage;
    public ImageWithRoundedCorners CheckerPatternRoundedCorners;

    public int CheckerSquareSize = 16;
    public Color CheckerColorLight = new Color(1f, 1f, 1f, 1f);
    public Color CheckerColorDark = new Color(0.8f, 0.8f, 0.8f, 1f);

    public ScreenshotManager ScreenshotController;
    public Animator ScreenshotAnimator;
    public ScreenshotConfigWindow ScreenshotConfigWindow;
    public InfoWindowNamespace.InfoWindow Info;
    public TextMeshProUGUI ResolutionText;
    public TextMeshProUGUI DateText;
    public GameObject OpenFolderButton;

    private Texture2D checkerTexture;
    private Material checkerMaterial;

    private static bool windowActive = false;

    private int frameCounter;

    private bool retakingScheduled;
    private bool scheduledDelete;

    void Start()
    {
        // The radius set in the scene becomes the base value that Update divides by the preview
        // scale.
        roundedCornersBaseValue = RoundedCorners.radius;
        initCheckerPattern();
        initWindow();
        SetAutoScaleWindow(MainWindowPanel, 70, 1900);
        SetWindowScalingActive(false);
    }

    private void initWindow()
    {
        GetComponent<CanvasGroup>().alpha = 0;
        DisableWindow();

        RectTransform canvasRectTransform1 = (RectTransform)this.transform;
        canvasRectTransform1.SetLeft(0);
        canvasRectTransform1.SetRight(0);
    }

    public void DisableWindow()
    {
        ScreeshotWindow.TurnOff();
        windowActive = false;
    }

    public void ClickedButton_CloseWindow()
    {
        scheduledDelete = true;
        scheduleReleaseScreenshotTexture();
        DisableWindow();
    }

    public void ClickedButton_RetakeScreenshot()
    {
        scheduledDelete = true;
        retakingScheduled = true;
        DisableWindow();
        //prevent the editor window from flickering up for a split-second if no countdown is enabled
        Invoke("startRetakeScreenshot", 0.3140f);
    }

    private void startRetakeScreenshot()
    {
        // The old preview texture is destroyed only here, 0.314 s after the click, and the flag is
        // cleared before the next capture starts.
        releaseScreenshotTexture();
        retakingScheduled = false;
        ScreenshotConfigWindow.StartScreenshot();
    }

    private void scheduleReleaseScreenshotTexture()
    {
        // Cancelling first means repeated close clicks queue only one release.
        CancelInvoke("releaseScreenshotTexture");
        Invoke("releaseScreenshotTexture", 0.203f);
    }

    private void releaseScreenshotTexture()
    {
        // Destroys the preview texture and clears the screenshot cache, then resets the
        // pending-delete flag so that RetakeCountdownActive can turn false.
        if (PreviewImage.texture != null)
        {
            Destroy(PreviewImage.texture);
            PreviewImage.texture = null;
        }

        ScreenshotController.ClearCache();
        scheduledDelete = false;
    }

    public void EnableWindow()
    {
        ScreeshotWindow.TurnOn();
        windowActive = true;
        // The folder button is offered only on desktop platforms.
        OpenFolderButton.SetActive(PlatformHelper.IsDesktop);
        SyncCheckerPatternSize();
        updateScreenshotInfo();
        ScreenshotAnimator.SetTrigger("show");
    }

    private void updateScreenshotInfo()
    {
        if (PreviewImage.texture != null)
        {
            string spaces = StringHelper.SizePercent(" ",60);
            string resolutionSuggestion = ScreenshotConfigWindow.GetDefaultResolutionText(PreviewImage.texture.width, PreviewImage.texture.height);
            ResolutionText.text = $"{PreviewImage.texture.width}{StringHelper.GetWithAlphaModified(spaces + "x" + spaces, 0.61f)}{PreviewImage.texture.height} " + spaces + spaces + spaces + StringHelper.GetWithAlphaModified(resolutionSuggestion, 0.61f);
        }
        // The date comes from the current clock when the window opens, not from the image.
        DateText.text = System.DateTime.Now.ToString("dd.MM.yyyy - HH:mm:ss");
    }

    public void OnSaveCallback()
    {
        Debug.Log($"[ScreenshotPreview] Attempting to save screenshot.");
        
        List<ScreenshotResolution> resolutions = ScreenshotController.m_Config.GetActiveResolutions();
        // Exports all active resolutions at once, then shows the saved message once for each
        // resolution, using the gallery wording on non-desktop platforms.
        ScreenshotController.m_Config.ExportToFiles(resolutions);
        foreach(ScreenshotResolution res in resolutions)
        {
            if (PlatformHelper.IsDesktop)
                Info.ShowInfo(L.GetString("screenshot_saved_m"));
            else
                Info.ShowInfo(L.GetString("saved_screenshot_gallery"));
        }
    }

    public void OpenFolderClicked()
    {
        string path = ScreenshotController.m_Config != null ? ScreenshotController.m_Config.GetPath() : null;
        // Empty, whitespace-only, and paths of three characters or fewer are ignored; otherwise
        // the folder is created if needed before it is opened.
        if(path != null && !path.IsNullOrEmptyOrWhitespace() && path.Length > 3)
        {
            IOHelper.CreateFolderIfItDoesntExist(path);
            OpenFolder.AskFirstThenOpen(path);
        }
    }

    private void initCheckerPattern()
    {
        // The texture holds a 2x2 block of squares. With a square size of 16 it is 32 by 32
        // pixels, and pixel (20, 5) falls in square (1, 0), whose index sum is odd, so it is dark.
        // Repeat wrapping tiles the block.
        int patternSize = CheckerSquareSize * 2;
        checkerTexture = new Texture2D(patternSize, patternSize, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Repeat
        };
        for(int y = 0; y < patternSize; y++)
        {
            for(int x = 0; x < patternSize; x++)
            {
                bool isLightSquare = ((x / CheckerSquareSize + y / CheckerSquareSize) % 2) == 0;
                checkerTexture.SetPixel(x, y, isLightSquare ? CheckerColorLight : CheckerColorDark);
            }
        }
        checkerTexture.Apply();
        // The image and its rounded-corner component share one new material, so the tiling set in
        // SyncCheckerPatternSize reaches what is drawn without altering the source material.
        checkerMaterial = new Material(CheckerPatternRoundedCorners.material);
        CheckerPatternImage.material = checkerMaterial;
        CheckerPatternImage.texture = checkerTexture;
        CheckerPatternRoundedCorners.material = checkerMaterial;
    }

    private void SyncCheckerPatternSize()
    {
        RectTransform src = PreviewImage.rectTransform;
        RectTransform dst = CheckerPatternImage.rectTransform;
        // Copies the preview's layout so the checkerboard sits exactly behind it.
        dst.anchorMin = src.anchorMin;
        dst.anchorMax = src.anchorMax;
        dst.offsetMin = src.offsetMin;
        dst.offsetMax = src.offsetMax;
        dst.pivot = src.pivot;
        dst.localScale = src.localScale;
        dst.localPosition = src.localPosition;

        Rect srcRect = src.rect;
        // Tiling equals the preview's scaled size divided by one pattern tile; for example, a
        // 640-pixel-wide preview at scale 1 with 16-pixel squares repeats 20 times across.
        float scaleX = srcRect.width * src.localScale.x / (CheckerSquareSize * 2);
        float scaleY = srcRect.height * src.localScale.y / (CheckerSquareSize * 2);
        checkerMaterial.SetTextureScale("_MainTex", new Vector2(scaleX, scaleY));
    }

    public void OnShareCallback()
    {
        Debug.Log($"[ScreenshotPreview] Attempting to share screenshot.");
        // On desktop only the message is shown; on other platforms the share texts are emptied
        // before everything is shared.
        if(PlatformHelper.IsDesktop)
        {
            Info.ShowInfo(L.GetString("share_smartphone_only"));
            return;
        }
        ScreenshotController.m_Config.m_ShareText = "";
        ScreenshotController.m_Config.m_ShareSubject = "";
        ScreenshotController.m_Config.m_ShareTitle = "";

        ScreenshotController.m_Config.ShareAll();
    }

    void Update()
    {
        if(windowActive)
        {
            frameCounter++;
            if(frameCounter % 15 == 0)
            {
                // Dividing by the preview's scale keeps the corners matched, so a base radius of
                // 20 at scale 2 becomes 10.
                float newRoundedCornersValue = roundedCornersBaseValue / PreviewImage.transform.localScale.x;
                RoundedCorners.radius = newRoundedCornersValue;
                CheckerPatternRoundedCorners.radius = newRoundedCornersValue;
                SyncCheckerPatternSize();
                frameCounter = 0;
            }
        }
    }

    public static bool IsOpen()
    {
        return windowActive;
    }

    public bool RetakeCountdownActive()
    {
        // True from a close or retake click until the delayed release has run.
        return retakingScheduled || scheduledDelete;
    }
}
