using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Data for one prompt. It owns two textures that must be released through DestroyTextures.
/// </summary>
public class YesNoImageRequest
{
    public bool HasFrame = true;
    public bool HasBackground = true;
    public bool TimeLimitVisible = true;
    /// <summary>
    /// Empty or whitespace means no session, so session cancellation and logging are skipped.
    /// </summary>
    public string RequestedByPluginSessionID = string.Empty; // Can only be set by our own plugin to keep track of which session requested it (can't be edited by VTube Studio)
    public string RequestIDForLogging = string.Empty; // Can only be set by VTube Studio but is held in this class in case we need the request ID for logging or error reporting or such
    public string RequestGroupID = string.Empty; // Can be used to cancel an entire group of requests
    /// <summary>
    /// When false, clicking the countdown cannot stop the timer.
    /// </summary>
    public bool AllowCancelTimeout = true; // Can watchdogs interrupt this request? (This is e.g. used when asking unrelated stuff and we need to let the user go first)
    
    private Texture2D ImageTexture = null; // The full size Texture2D of the image (as given/loaded)
    private Texture2D ImagePixelated = null;
    
    public string MainText;
    public string SecondaryText;
    public float TimeLimit;
    public string ImageHash;
    public string ImageName;
    public string PluginName;
    public string PluginDeveloper;
    public Action<YesNoImageResult> ResultCallback;
    public Action<float> SetTextCallback;
    public object GenericObject;
    public bool CancelWhenSessionClosed;
    public ImageYesNoUIEntry UIEntry;
    public string ButtonTextOverride_OK;
    public string ButtonTextOverride_Cancel;

    public bool IsValid()
    {
        // CopyAndPrepareTextures must have succeeded first, because both textures are required.
        return !(ImageTexture == null || ImagePixelated == null || MainText == null || MainText.IsNullOrEmptyOrWhitespace() || ResultCallback == null);
    }

    public bool CopyAndPrepareTextures(Texture2D textureToCopyFrom)
    {
        try
        {
            // Copies with the same format and mip count, so the caller can free its source
            // texture.
            ImageTexture = new Texture2D(textureToCopyFrom.width, textureToCopyFrom.height, textureToCopyFrom.format, textureToCopyFrom.mipmapCount, false);
            Graphics.CopyTexture(textureToCopyFrom, ImageTexture);
            
            // A 16x16 version used for the pixelated view.
            ImagePixelated = TextureHelper.GetPixelated(ImageTexture, 16, 16);
            
            // Any exception, such as a null source or a copy failure, returns false. A texture
            // already created stays in its field until DestroyTextures is called.
            return (ImageTexture != null) && (ImagePixelated != null) && ImageTexture.width > 0 && ImageTexture.height > 0 && ImagePixelated.width > 0 && ImagePixelated.height > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool SaveThumbnail(string pathForThumbnails, string fileName, int sizePixels)
    {
        // Sizes of 2 or less are rejected. The output is always JPG at quality 60 with ".jpg"
        // appended to the name.
        if (pathForThumbnails == null || fileName == null || sizePixels <= 2 || ImageTexture == null)
            return false;

        Texture2D thumbTexture = null;
        bool success = false;
        
        try
        {
            // Ensure directory exists
            Directory.CreateDirectory(pathForThumbnails);
            
            // Copy and shrink texture
            thumbTexture = TextureHelper.GetPixelated(ImageTexture, sizePixels, sizePixels);
            
            // Save texture as .jpg image in target directory
            if (thumbTexture != null)
            {
                byte[] bytes = thumbTexture.EncodeToJPG(60);
                IOHelper.WriteFile(Path.Combine(pathForThumbnails, fileName + ".jpg"), bytes);
                success = true;
            }
        }
        catch (Exception)
        {
            // ignored
        }

        // The temporary thumbnail texture is freed on both success and failure.
        if (thumbTexture != null)
            UnityEngine.Object.Destroy(thumbTexture);
        
        return success;
    }

    public void DestroyTextures()
    {
        if (ImageTexture != null)
        {
            UnityEngine.Object.Destroy(ImageTexture);
            ImageTexture = null;
        }
        if (ImagePixelated != null)
        {
            UnityEngine.Object.Destroy(ImagePixelated);
            ImagePixelated = null;
        }
    }
    
    public Texture2D GetMainTexture()
    {
        return ImageTexture;
    }
    
    public Texture2D GetPixelatedTexture()
    {
        return ImagePixelated;
    }

    /// <summary>
    /// A finalizer runs outside Unity's main thread, so call DestroyTextures explicitly rather than
    /// relying on this.
    /// </summary>
    ~YesNoImageRequest() 
    {
        DestroyTextures();
    }
}
