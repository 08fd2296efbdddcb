/*
 * Every second this hides the canvas, takes a screenshot at the end of the frame and requests a
 * readback of it from the GPU. The readback callback shows the canvas again, flips the image on
 * graphics APIs other than OpenGL and Vulkan, and copies the cropRect region into a temporary
 * render texture shown in croppedImage. Update recomputes cropRect each frame from the offsets of
 * cameraCropTransform, so the callback uses the latest rectangle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class Crop : MonoBehaviour
{
    public bool cropImage;
    public RenderTexture renderTexture;
    public RenderTexture croppedRenderTexture;
    /// <summary>
    /// Caches the flip decision; it stays null until screenshotShouldBeFlipped first runs.
    /// </summary>
    private bool? imageShouldBeFlipped = null;
    public RawImage croppedImage;
    public RectTransform cameraCropTransform;
    public Canvas canvas;
    public Rect cropRect;

    // Start is called before the first frame update
    void Start()
    {
        cropRect = new Rect(new Vector2(0, 0), new Vector2(100, 100));

        StartCoroutine(capture());
    }

    IEnumerator capture()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // The canvas is hidden so the UI is not part of the captured screenshot;
            // ReadbackCompleted turns it back on.
            canvas.enabled = false;
            yield return new WaitForEndOfFrame();
            // The capture texture is rebuilt only when it is missing or the screen size has
            // changed, and the old one is released first.
            if (renderTexture == null || renderTexture.width != Screen.width || renderTexture.height != Screen.height)
            {
                if (renderTexture != null) renderTexture.Release();
                renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
            }
            ScreenCapture.CaptureScreenshotIntoRenderTexture(renderTexture);
            AsyncGPUReadback.Request(renderTexture, 0, TextureFormat.RGBA32, ReadbackCompleted);
        }
    }

    void ReadbackCompleted(AsyncGPUReadbackRequest request)
    {
        canvas.enabled = true;

        var cropperscaleX = cropRect.width;
        var cropperscaleY = cropRect.height;

        var cropperPosX = cropRect.x;
        var cropperPosY = cropRect.y;


        RenderTexture fliped = null;
        if (screenshotShouldBeFlipped())
        {
            RenderTexture tempRT = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, renderTexture.depth, renderTexture.format);
            // A scale of (1,-1) with an offset of (0,1) mirrors the image vertically.
            Graphics.Blit(renderTexture, tempRT, new Vector2(1, -1), new Vector2(0, 1));
            fliped = tempRT;
        }
        else
        {
            fliped = renderTexture;
        }
        var temp = RenderTexture.GetTemporary((int)cropperscaleX, (int)cropperscaleY, renderTexture.depth, renderTexture.format);

        Graphics.CopyTexture(
            fliped, 0, 0,
            (int)cropperPosX, (int)cropperPosY,
            (int)cropperscaleX, (int)cropperscaleY,
            temp, 0, 0, 0, 0
        );

        if (fliped != renderTexture) RenderTexture.ReleaseTemporary(fliped);
        // The previous crop came from GetTemporary in an earlier callback and is released only
        // when it is replaced here.
        if (croppedRenderTexture != null) RenderTexture.ReleaseTemporary(croppedRenderTexture);
        croppedRenderTexture = temp;
        croppedImage.texture = croppedRenderTexture;
        croppedImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (int)cropperscaleX);
        croppedImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (int)cropperscaleY);
    }

    bool screenshotShouldBeFlipped()
    {
        if (imageShouldBeFlipped == null)
        {
            var graphicsDevice = SystemInfo.graphicsDeviceType;

            bool shouldBeFlipped = !(
                graphicsDevice == GraphicsDeviceType.OpenGLCore ||
                graphicsDevice == GraphicsDeviceType.OpenGLES2 ||
                graphicsDevice == GraphicsDeviceType.OpenGLES3 ||
                graphicsDevice == GraphicsDeviceType.Vulkan
            );

            imageShouldBeFlipped = shouldBeFlipped;
        }

        if (imageShouldBeFlipped == null)
        {
            return false;
        }
        else
        {
            return (bool)imageShouldBeFlipped;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Offsets are in canvas units; multiplying them by scaleFactor turns them into screen
        // pixels.
        var uiScaleFactor = canvas.scaleFactor;

        var cropoffsetLeft = cameraCropTransform.offsetMin.x * uiScaleFactor;
        var cropoffsetRight = -cameraCropTransform.offsetMax.x * uiScaleFactor;
        var cropoffsetTop = -cameraCropTransform.offsetMax.y * uiScaleFactor;
        var cropoffsetBottom = cameraCropTransform.offsetMin.y * uiScaleFactor;

        var localX = MathExtensions.ClampBetween(cropoffsetLeft, 0, Screen.width);
        var localY = MathExtensions.ClampBetween(cropoffsetTop, 0, Screen.height);

        // Example: a 1920×1080 screen, scale factor 1, offsetMin (100,50) and offsetMax (-200,-80)
        // give left 100, right 200, top 80, bottom 50, width 1620 and height 950.
        var width = Screen.width - cropoffsetLeft - cropoffsetRight;
        var height = Screen.height - cropoffsetTop - cropoffsetBottom;

        // Turns the top-based y into a bottom-based one: 1080 - 80 - 950 = 50, which matches the
        // bottom offset.
        localY = Screen.height - localY - height;

        cropRect = new Rect(new Vector2(localX, localY), new Vector2(width, height));
        Debug.Log(string.Format("x={0} y={1} w={2} h={3}", cropRect.x, cropRect.y, cropRect.width, cropRect.height));
    }
}
