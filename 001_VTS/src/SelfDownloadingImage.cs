using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A component script for a Render Image GameObject which will destroy the image texture and load a new image from a URI upon calling <see cref="LoadTextureAsync(string, int, SelfDownloadingImageScaling)"/>
/// </summary>
public class SelfDownloadingImage : MonoBehaviour
{
    private const string DEBUG_TAG = "[SDImage_VTS]";
    /// <summary>
    /// The current texture, if one is loaded.
    /// </summary>
    [SerializeField] Texture2D downloadedTexture = null;
    /// <summary>
    /// The thread cancelation object used to cancel thread tasks that are queued/already running.
    /// </summary>
    private CancellationTokenSource threadCancel = null;
    /// <summary>
    /// The RawImage GameObject to change.
    /// </summary>
    public RawImage RawImageToUse = null;
    /// <summary>
    /// The Image GameObject to change.
    /// </summary>
    public Image ImageToUse = null;
    /// <summary>
    /// The per-instance material created for <see cref="ImageToUse"/> when it had no custom material.
    /// </summary>
    private Material ownImageMaterial = null;
    public bool DoNotUseMipMaps = false;
    /// <summary>
    /// The URI of the image to load.<br/>
    /// Will be overridden by a method call to set the URL.
    /// </summary>
    [SerializeField]
    string imageURL = null;
    /// <summary>
    /// Whether this script has been destroyed.
    /// </summary>
    private volatile bool destroyed = false;
    /// <summary>
    /// Whether the texture is set from a database.
    /// </summary>
    private bool setFromDatabase = false;
    /// <summary>
    /// The scaling/resizing settings for this preview image.
    /// </summary>
    private SelfDownloadingImageScaling imageScalingType = SelfDownloadingImageScaling.KeepUnchanged;
    /// <summary>
    /// Whether the texture has ever been loaded from a local file.
    /// </summary>
    private bool setFromLocalFile = false;

    #region Event Variables

    /// <summary>
    /// Triggered after the self-downloadable image's download.
    /// </summary>
    public UnityEvent<bool> TextureDownloadAndSetDone = default;

    #endregion

    #region External Texture Downloading Functions

    #region Common External Function Signatures

    /// <summary>
    /// Downloads an image on this object from a given URI, and loads it <b>or the texture from the given URI into the preloader, if the preloader is ticked on.</b>
    /// </summary>
    /// <param name="downloadImageURL">The URI to download a texture from.</param>
    /// <param name="delayMilliseconds">The delay in milliseconds to wait before downloading the texture.</param>
    /// <param name="scalingType">Whether to make the texture data scale don't anyhow, or proportionally to the object width/height.</param>
    public void LoadTextureAsync(string downloadImageURL, int delayMilliseconds = 0, SelfDownloadingImageScaling scalingType = SelfDownloadingImageScaling.KeepUnchanged)
    {
        // Once a texture came from the shared cache or a local file, later calls are ignored.
        if (setFromDatabase || setFromLocalFile) 
        {
            return;
        }
        // Drops any pending delayed download so only the latest URL is fetched.
        this.CancelInvoke(nameof(downloadCurrentImageURL));
        // Delay is kept within 0..10000 ms.
        delayMilliseconds = delayMilliseconds.ClampBetween(0, 10000);
        if(downloadImageURL == null || downloadImageURL.IsNullOrEmptyOrWhitespace())
        {
            return;
        }
        imageURL = downloadImageURL;
        imageScalingType = scalingType;

        Texture2D texture = SelfDownloadingImagePreloadDatabase.GetInstance().GetTexture(imageURL);

        if (texture != null)
        {
            textureDownloadDone(texture);
            // Set only after textureDownloadDone, so destroyCurrentTexture can still free the
            // previous texture. From then on the shared cache texture is never destroyed by this
            // component.
            setFromDatabase = true;
            return;
        }
        setFromLocalFile = false;
        // attempt to load image from local storage

        if(imageURL != null && imageURL.TrimAndLower().StartsWith("http", StringComparison.InvariantCultureIgnoreCase) == false)
        {
            Texture2D localFileTex = null;
            try
            {
                if(IOHelper.CheckIfFileExists(imageURL))
                {
                    localFileTex = IOHelper.ReadTexture2D(imageURL);
                    if(localFileTex != null)
                    {
                        textureDownloadDone(localFileTex);
                        setFromLocalFile = true;
                        return;
                    }
                }
            }
            catch
            {
                setFromLocalFile = false;
            }
            if(localFileTex != null)
            {
                setFromLocalFile = false;
                Destroy(localFileTex);
            }
        }

        if (delayMilliseconds <= 0)
        {
            downloadCurrentImageURL();
        }
        else
        {
            // Invoke takes seconds, so 1500 ms becomes 1.5 s.
            this.Invoke(nameof(downloadCurrentImageURL), delayMilliseconds / 1000.0f);
        }
    }
    #endregion

    #endregion

    #region External Image Downloading Functions

    #region Downloading URLs

    /// <summary>
    /// The actual invoke function for downloading an image at the current image URL.
    /// </summary>
    private void downloadCurrentImageURL()
    {
        downloadImage(imageURL);
    }

    /// <summary>
    /// Loads an image on this object from a given URI
    /// </summary>
    /// <param name="downloadImageURL">The URI to download a texture from.</param>
    private void downloadImage(string downloadImageURL)
    {
        // Cancels the previous download so an older response cannot overwrite the newer one.
        threadCancel?.Cancel();
        threadCancel = new CancellationTokenSource();
        downloadImageAsync(downloadImageURL, textureDownloadDone, threadCancel);
    }
    #endregion

    #region Functions on Texture2D download

    /// <summary>
    /// Starts the online image-downloading process.
    /// </summary>
    async void downloadImageAsync(string downloadImageURL, Action<Texture2D> successCallback, CancellationTokenSource cancelationToken)
    {
        Texture2D downloadedTexture = null;
        try
        {
            // Yields once so the caller returns before the request is created.
            await Task.Delay(1);
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(downloadImageURL);
            www.SendWebRequest();
            while (!www.isDone)
            {
                // Cancellation is only checked every 50 ms between polls of the request.
                await Task.Delay(50);
                if (cancelationToken.IsCancellationRequested)
                {
                    Debug.Log($"{DEBUG_TAG} Canceled download for URL: " + downloadImageURL);
                    return;
                }
            }
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"{DEBUG_TAG} Failed to download image at URL: " + downloadImageURL);
            }
            else
            {
                if (cancelationToken.IsCancellationRequested == false)
                {
                    Texture2D tempTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;

                    if (!DoNotUseMipMaps)
                    {
                        // Copies into a new Texture2D, whose default constructor builds mipmaps.
                        // The downloaded texture is destroyed so only one copy stays in memory.
                        Texture2D mipMapTexture = new Texture2D(tempTexture.width, tempTexture.height);
                        mipMapTexture.SetPixels(tempTexture.GetPixels());
                        mipMapTexture.Apply();
                        Destroy(tempTexture);
                        downloadedTexture = mipMapTexture;
                    }
                    else
                    {
                        downloadedTexture = tempTexture;
                    }
                    // Runs on the main thread's continuation, so Unity objects can be touched in
                    // the callback.
                    successCallback.Invoke(downloadedTexture);
                }
                else
                {
                    Debug.Log($"{DEBUG_TAG} Canceled download for URL: " + downloadImageURL);
                }
            }
        }
        catch
        {
            Debug.Log($"{DEBUG_TAG} Failed to download image at URL: " + downloadImageURL);
            if(downloadedTexture != null)
            {
                Destroy(downloadedTexture);
                if (Application.isEditor)
                {
                    Debug.Log($"{DEBUG_TAG} Editor-only log: Destroying self-downloading image after failed download...");
                }
            }
        }
    }

    /// <summary>
    /// Done event for <see cref="downloadImage"/>; sets the image texture of <see cref="downloadedTexture"/> to the passed texture.
    /// </summary>
    /// <param name="newTextureForImage">The newly downloaded <see cref="Texture2D"/> to load.</param>
    private void textureDownloadDone(Texture2D newTextureForImage)
    {
        // Frees the old texture before taking the new one. If this component is already destroyed,
        // the incoming texture is destroyed instead of shown.
        destroyCurrentTexture();
        if (!destroyed)
        {
            downloadedTexture = newTextureForImage;
            // Clamp stops edge pixels from wrapping onto the opposite side.
            downloadedTexture.wrapMode = TextureWrapMode.Clamp;
            if (RawImageToUse != null)
            {
                RawImageToUse.texture = downloadedTexture;
                setScale(downloadedTexture, RawImageToUse.gameObject);
            }
            if (ImageToUse != null)
            {
                getOwnImageMaterial().mainTexture = downloadedTexture;
                setScale(downloadedTexture, ImageToUse.gameObject);
            }
            // Only ever invoked with true.
            TextureDownloadAndSetDone?.Invoke(true);
        }
        else if(newTextureForImage != null)
        {
            Destroy(newTextureForImage);
            if (Application.isEditor)
            {
                Debug.Log($"{DEBUG_TAG} Editor-only log: Destroying self-downloading image because download finished after image script was already destroyed...");
            }
        }
    }
    #endregion

    #endregion

    #region Image Data Destruction Function

    /// <summary>
    /// Destroys a current image's download thread and image data.
    /// </summary>
    private void destroyCurrentTexture()
    {
        // Cache textures are shared with other users, so they are neither destroyed nor is a
        // download cancelled here.
        if (setFromDatabase)
        {
            return;
        }
        threadCancel?.Cancel();
        if (downloadedTexture != null)
        {
            Destroy(downloadedTexture);
            downloadedTexture = null;
            if (Application.isEditor)
            {
                Debug.Log($"{DEBUG_TAG} Editor-only log: Destroying self-downloading image...");
            }
        }
    }

    /// <summary>
    /// Destroys a current image's download thread and image data. Also signal that this script had been destroyed, to allow/halt side-effect destruction and start downloads.
    /// </summary>
    private void OnDestroy()
    {
        // The flag is set first so a download finishing afterwards destroys its own texture
        // instead of assigning it.
        destroyed = true;
        destroyCurrentTexture();
        if (ownImageMaterial != null)
        {
            Destroy(ownImageMaterial);
            ownImageMaterial = null;
        }
    }

    /// <summary>
    /// Returns the material of <see cref="ImageToUse"/>, giving it its own copy first if it uses the shared default material.
    /// </summary>
    private Material getOwnImageMaterial()
    {
        if (ImageToUse.material == ImageToUse.defaultMaterial)
        {
            ownImageMaterial = new Material(ImageToUse.defaultMaterial);
            ImageToUse.material = ownImageMaterial;
        }
        return ImageToUse.material;
    }
    #endregion

    #region Reset to Texture and Cancel Download function

    /// <summary>
    /// Cancels a current image's download and sets the current image to the passed texture.
    /// </summary>
    /// <param name="textureToResetTo">The texture to set the image to.</param>
    public void CancelDownloadAndResetToTexture(Texture2D textureToResetTo)
    {
        // The reset texture belongs to the caller and is not destroyed by later loads unless one
        // replaces it through downloadedTexture.
        destroyCurrentTexture();
        if (RawImageToUse != null)
        {
            RawImageToUse.texture = textureToResetTo;
            setScale(textureToResetTo, RawImageToUse.gameObject);
        }
        if (ImageToUse != null)
        {
            getOwnImageMaterial().mainTexture = textureToResetTo;
            setScale(textureToResetTo, ImageToUse.gameObject);
        }
    }
    #endregion

    #region Function for Setting Image Scale w/ Downloaded Texture

    /// <summary>
    /// Sets the image scale on a game object based off of the texture's resolution.
    /// </summary>
    /// <param name="textureToPullScaleFrom">The <see cref="Texture2D"/> object to pull resolution data to scale off of.</param>
    /// <param name="gameObjectToScale">The <see cref="GameObject"/> that will be scaled (usually the GameObject of a <see cref="RawImage"/> or an <see cref="Image"/></param>
    private void setScale(Texture2D textureToPullScaleFrom, GameObject gameObjectToScale)
    {
        if (textureToPullScaleFrom == null || gameObjectToScale == null || gameObjectToScale.transform == null || textureToPullScaleFrom.width <= 0 || textureToPullScaleFrom.height <= 0)
        {
            return;
        }
        // KeepUnchanged leaves the object's scale as it is.
        if (imageScalingType == SelfDownloadingImageScaling.KeepUnchanged)
        {
            return;
        }
        Vector3 newScaleOfImage = gameObjectToScale.transform.localScale;

        // Stops extreme aspect ratios from collapsing an axis: 100:1 would give 0.01 but is held
        // at 0.03.
        float minScaleAllowed = 0.03f;
        if (imageScalingType == SelfDownloadingImageScaling.ScaleDownAccordingToResolution)
        {
            // The longer side keeps scale 1 and the shorter side is scaled down by the ratio. For
            // example, 1920x1080 gives 1.78, so y becomes 0.5625 and x stays 1. An image of
            // 500x1000 gives x = 0.5 and y = 1. Z keeps its previous value.
            float textureWidthAndHeightDivision = (float)textureToPullScaleFrom.width / (float)textureToPullScaleFrom.height;
            if (textureWidthAndHeightDivision > 1f)
            {
                textureWidthAndHeightDivision = (1f / textureWidthAndHeightDivision).ClampBetween(minScaleAllowed, 1f);
                newScaleOfImage.x = 1f;
                newScaleOfImage.y = textureWidthAndHeightDivision;
                gameObjectToScale.transform.localScale = newScaleOfImage;
            }
            else
            {
                textureWidthAndHeightDivision = (textureWidthAndHeightDivision / 1f).ClampBetween(minScaleAllowed, 1f);
                newScaleOfImage.x = textureWidthAndHeightDivision;
                newScaleOfImage.y = 1f;
                gameObjectToScale.transform.localScale = newScaleOfImage;
            }
        }
    }
    #endregion

}
