using System;
using System.IO;
using UnityEngine;

public class TextureHelper : MonoBehaviour {
    private const string LOG_TAG = "[TextureHelper]";

    public Texture2D WhiteReadTexture;
    public Texture2D BlackReadTexture;
    public Texture2D TransparentReadTexture;
    public Texture2D NoModelIconTexture;

    private static TextureHelper _instance = null;

    /// <summary>
    /// The static Clear* methods and GetModelIconTexture read _instance. They need this component
    /// to have run Awake first.
    /// </summary>
    void Awake() {
        _instance = this;
    }
    
    private static TextureFormat? usedFormat = null;

    void Start() {
        Debug.Log($"{LOG_TAG} Checking supported texture formats.");

        string formatsList = "Formats:  ";
        try {
            // Check texture formats
            foreach (TextureFormat tex in Enum.GetValues(typeof(TextureFormat))) {
                bool supported = false;
                // The catch is per format, so a format that throws is listed as unsupported and
                // the rest are still logged.
                try {
                    supported = SystemInfo.SupportsTextureFormat(tex);
                } catch (ArgumentException) {
                    supported = false;
                }

                formatsList += $"[{tex}]=[{(supported ? "X" : " ")}]  ";
            }

            Debug.Log($"{LOG_TAG} {formatsList}");

            // Debug log Graphics API
            Debug.Log($"{LOG_TAG} Graphics API: {SystemInfo.graphicsDeviceVersion}.");

            // Debug log NPOT support
            Debug.Log($"{LOG_TAG} NPOT support: {SystemInfo.npotSupport}.");

            // Debug log max texture size
            Debug.Log($"{LOG_TAG} Maximum texture size: {SystemInfo.maxTextureSize}x{SystemInfo.maxTextureSize} pixels.");
        } catch (Exception e) {
            Debug.LogError($"{LOG_TAG} Error while trying to list texture formats: {e}");
        }
    }

    public static Texture2D TextureFromStringOrNull(string base64TextureData) {
        if (base64TextureData == null)
            return null;
        try {
            // Bad Base64 throws here, and the empty catch turns that into a null return.
            return TextureFromByteArrayOrNull(Convert.FromBase64String(base64TextureData));
        } catch { }
        return null;
    }

    public static Texture2D TextureFromByteArrayOrNull(byte[] iconBytes) {
        if (iconBytes == null || iconBytes.Length < 1)
            return null;

        // The 2x2 size is only a placeholder, because LoadImage resizes the texture to match the
        // image.
        var texture = new Texture2D(2, 2);
        var success = false;
        try {
            success = texture.LoadImage(iconBytes);
        } catch {
            if (texture != null) {
                Destroy(texture);
            }
        }

        if (success && texture != null)
            return texture;
        DestroyIfNonNull(texture);
        return null;
    }

    public static bool ClearTextureWhite(RenderTexture rt) {
        if (rt == null)
            return false;
        // Returns false only for a null target. The full source texture is stretched over the
        // whole target.
        Graphics.Blit(_instance.WhiteReadTexture, rt);
        return true;
    }

    public static bool ClearTextureBlack(RenderTexture rt) {
        if (rt == null)
            return false;
        Graphics.Blit(_instance.BlackReadTexture, rt);
        return true;
    }

    public static bool ClearTextureTransparent(RenderTexture rt) {
        if (rt == null)
            return false;
        Graphics.Blit(_instance.TransparentReadTexture, rt);
        return true;
    }

    public static TextureFormat GetSupportedTextureFormat() {
        // The result is cached after the first call, so as shown this always returns RGBA32.
        if (usedFormat.HasValue && usedFormat.HasValue)
            return usedFormat.Value;

        usedFormat = TextureFormat.RGBA32; // If anything goes wrong... just return this
        return usedFormat.Value;
    }

    public static Texture2D GetPixelated(Texture2D texture, int pixelResolutionX, int pixelResolutionY) {
        if (texture == null)
            return null;
        var finalTexture = texture;

        return resizeTexturePointFiltered(finalTexture, pixelResolutionX, pixelResolutionY);
    }

    /*
    This code first creates a render texture, using point filtering
    (i.e. no bilinear or trilinear filtering would be applied to the texture) and
    sets our original texture to use point filtering as well.
    Then it simply blits just like we would’ve done if we wanted to put 1:1 copy of the original into render texture.
    The difference is that we create render texture of different size.
    Scaling happens automatically with blit – GPU does it very fast in most cases and without affecting our CPU.
    The only operation which is somewhat slower is using CPU methods to copy pixels from that point – which we can easily avoid.
    */
    private static Texture2D resizeTexturePointFiltered(Texture2D texture2D, int width, int height) {
        var rt = new RenderTexture(width, height, 24);
        var previousActive = RenderTexture.active;
        // Point filtering on both textures keeps hard pixel edges when scaling, with no blending
        // between pixels.
        rt.filterMode = FilterMode.Point;
        // ReadPixels reads from the active render texture, so rt must be made active before the
        // read.
        RenderTexture.active = rt;
        Graphics.Blit(texture2D, rt);
        var result = new Texture2D(width, height);
        result.filterMode = FilterMode.Point;
        result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        result.Apply();
        RenderTexture.active = previousActive;
        rt.Release();
        Destroy(rt);
        result.filterMode = FilterMode.Point;
        return result;
    }

    public static void DestroyIfNonNull(Texture2D texture) {
        if (texture != null) {
            Destroy(texture);
        }
    }

    /// <summary>
    /// Returns true only when an icon was configured and found but failed to load, in which case
    /// the default is given. The output is either a new texture or the shared NoModelIconTexture.
    /// Passing the shared one to DestroyIfNonNull would destroy it for every later caller.
    /// </summary>
    public static bool GetModelIconTexture(VTubeStudioModel vtsModel, out Texture2D modelIconTexture) {
        if (vtsModel == null || vtsModel.ModelJSON == null) {
            modelIconTexture = _instance.NoModelIconTexture;
            return false;
        }
        // The icon path is resolved relative to the folder containing the model JSON file.
        string modelIconPath = Path.Combine(
            Directory.GetParent(vtsModel.ModelJSON.FilePath).FullName,
            vtsModel.ModelJSON.FileReferences.Icon ?? string.Empty
        );
        bool isModelNamed   = !String.IsNullOrEmpty(vtsModel.ModelJSON.Name);
        bool isSetForIcon   = !String.IsNullOrEmpty(vtsModel.ModelJSON.FileReferences.Icon);
        bool modelIconFound = isSetForIcon && IOHelper.CheckIfFileExists(modelIconPath);
        if (modelIconFound) {
            var texture = new Texture2D(1, 1);
            try {
                texture.LoadImage(File.ReadAllBytes(modelIconPath));
            } catch (Exception) {
                modelIconFound = false;
                if (texture != null) {
                    Destroy(texture);
                }
            }

            bool defaultIcon = false;
            if (!isSetForIcon || !modelIconFound) {
                defaultIcon = true;
                texture     = _instance.NoModelIconTexture;
            }

            modelIconTexture = texture;
            return defaultIcon;
        }
        modelIconTexture = _instance.NoModelIconTexture;
        return false;
    }
}
