/*
 * Shows a preview window that downloads an image by URL into a RawImage. Once the load finishes,
 * it resizes the image's width to match the texture's aspect ratio at the existing height.
 * EnableWindow starts the load and opens the window, and TextureLoadDone is expected to run after
 * the load with its success flag.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImagePreviewReuse : AutoScaleWindow
{
    public Lean.Gui.LeanWindow ScreeshotWindow;
    public RectTransform MainWindowPanel;
    public RawImage PreviewImage;
    public SelfDownloadingImage PreviewImageSelfDownloading;

    public Texture2D TransparentTexture;

    bool windowActive = false;

    void Start()
    {
        initWindow();
        SetAutoScaleWindow(MainWindowPanel, 70, 1900);
        SetWindowScalingActive(false);
    }

    void initWindow()
    {
        // The window starts fully transparent and switched off, with its rect given zero left and
        // right insets.
        GetComponent<CanvasGroup>().alpha = 0.0f;
        DisableWindow();

        // Scale
        RectTransform trans = (RectTransform)transform;
        trans.SetLeft(0f);
        trans.SetRight(0f);
    }

    public void DisableWindow()
    {
        ScreeshotWindow.TurnOff();
        windowActive = false;
    }

    public void EnableWindow(string imageURL)
    {
        PreviewImage.texture = TransparentTexture; // Just to set it to some generic non-empty texture.
        PreviewImageSelfDownloading.LoadTextureAsync(imageURL);
        ScreeshotWindow.TurnOn();
        windowActive = true;
    }

    public void TextureLoadDone(bool success)
    {
        // Resize the image so it matches the original aspect ratio.
        if (success && PreviewImage != null && PreviewImage.texture != null)
        {
            Vector2 sizeOriginal = PreviewImage.rectTransform.sizeDelta; // Original size (width = default window size, height = as the anchor was set)
            int textureWidth = PreviewImage.texture.width;
            int textureHeight = PreviewImage.texture.height;

            if (sizeOriginal.x > 0 && sizeOriginal.y > 0 && textureWidth > 0 && textureHeight > 0)
            {
                // Example: a preview 500 high showing a 1920×1080 texture gets an aspect of 1.778
                // and a width of about 889. Because all four sizes must be positive, the ratio
                // never divides by zero.
                float aspectTexture = (float) textureWidth / (float) textureHeight;
                float sizeNewX = sizeOriginal.y * aspectTexture;
                PreviewImage.rectTransform.sizeDelta = new Vector2(sizeNewX, sizeOriginal.y);
            }
        }
    }

    public bool IsActive()
    {
        return windowActive;
    }
}
