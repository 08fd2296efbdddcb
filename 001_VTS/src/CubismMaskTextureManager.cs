using Live2D.Cubism.Rendering.Masking;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that handles all mask textures for Live2D models.
/// It controls the resolution and how many masks are possible at once.
/// </summary>
public class CubismMaskTextureManager : SingletonMonoBehaviour<CubismMaskTextureManager>
{
    public const string DEBUG_TAB = "[Live2DMaskTexture]";

    /// <summary>
    /// All texture resolutions that can be used for Live2D model masks.
    /// </summary>
    /// <remarks>
    /// If new resolutions added, make sure platform support is properly checked.
    /// </remarks>
    public static readonly List<int> ValidResolutions = new List<int> { 2048, 4096, 8192, 16384 };

    /// <summary>
    /// All possible mask count options.
    /// </summary>
    public static readonly List<int> ValidMaskCounts = new List<int> { 64, 256, 1024 };

    public void Awake()
    {
        SingletonMonoBehaviour<CubismMaskTextureManager>.InitializeSingleton(this);
    }

    /// <summary>
    /// Sets the Cubism mask texture parameters.
    /// </summary>
    /// <param name="textureSizePowerOfTwo">The texture side length/resolution in pixels.</param>
    /// <param name="maxMaskCount">The maximum number of masks that are possible at once.</param>
    /// <returns>The actually applied parameters</returns>
    public CubismTextureManagerSetResult SetMaskTextureParameters(int textureSizePowerOfTwo, int maxMaskCount)
    {
        int defaultResolution = GetDefaultTextureResolution();
        int defaultMaskCount = GetDefaultMaskCount();

        CubismTextureManagerSetResult result = new CubismTextureManagerSetResult();

        // Clamp to valid values
        try
        {
            // Only one of the two inputs is replaced per call because of the else-if.
            if (!ValidResolutions.Contains(textureSizePowerOfTwo))
            {
                Debug.LogError($"{DEBUG_TAB} Invalid mask texture size: {textureSizePowerOfTwo}. Must be 2048, 4096, 8192 or 16384. " +
                    $"Using default for platform: {defaultResolution}.");
                textureSizePowerOfTwo = defaultResolution;
            }
            else if (!ValidMaskCounts.Contains(maxMaskCount))
            {
                Debug.LogError($"{DEBUG_TAB} Invalid mask texture subdivision count: {maxMaskCount}. Must be 64, 128 or 256. " +
                    $"Using default for platform: {defaultMaskCount}.");
                maxMaskCount = defaultMaskCount;
            }

            // Clamp to max texture size for platform
            var maxTextureSideLength = SystemInfo.maxTextureSize;
            // Smartphones are capped at 8192 even when the GPU reports more.
            if (PlatformHelper.IsSmartphone && maxTextureSideLength > 8192)
            {
                maxTextureSideLength = 8192;
            }
            if (textureSizePowerOfTwo > maxTextureSideLength)
            {
                Debug.LogError($"{DEBUG_TAB} Invalid mask texture size: {textureSizePowerOfTwo}. Too big for platform (max. is {maxTextureSideLength}). " +
                    $"Using default for platform: {defaultResolution}.");
                // The fallback is the platform default, 2048 off desktop, not the largest size
                // that would fit.
                textureSizePowerOfTwo = defaultResolution;
            }

            // Map the mask count to the Cubism subdivision level and the number of tiles per texture side
            int subdivisions = 3;
            int tilesPerSide = 4;
            switch (maxMaskCount)
            {
                case 64:
                    subdivisions = 3;
                    tilesPerSide = 4;
                    break;
                case 256:
                    subdivisions = 4;
                    tilesPerSide = 8;
                    break;
                case 1024:
                    subdivisions = 5;
                    tilesPerSide = 16;
                    break;
            }

            bool changed = false;

            // Each mask lives in one tile of one color channel
            int tileCount = tilesPerSide * tilesPerSide;
            int channels = CubismMaskTexture.GlobalMaskTexture.Channels;
            // e.g. option 256 gives 8 × 8 = 64 tiles, times Channels.
            int maskTextureCount = tileCount * channels;
            int maskSideLength = textureSizePowerOfTwo / tilesPerSide;
            Debug.Log($"{DEBUG_TAB} Updating mask texture. Side length: {textureSizePowerOfTwo}x{textureSizePowerOfTwo}. " +
                $"You can have a total of {maskTextureCount} masks. Each mask will be scaled to {maskSideLength}x{maskSideLength} pixels.");

            bool sizeChanged = CubismMaskTexture.GlobalMaskTexture.Size != textureSizePowerOfTwo;
            bool subdivisionsChanged = CubismMaskTexture.GlobalMaskTexture.Subdivisions != subdivisions;

            // Both values are applied in one call instead of two separate setters.
            if (sizeChanged && subdivisionsChanged)
            {
                // Frees any previous render targets, allocates new ones and applies new settings
                CubismMaskTexture.GlobalMaskTexture.SetSizeAndSubdivs(textureSizePowerOfTwo, subdivisions);
                changed = true;
            }
            else if (sizeChanged)
            {
                CubismMaskTexture.GlobalMaskTexture.Size = textureSizePowerOfTwo;
                changed = true;
            }
            else if (subdivisionsChanged)
            {
                CubismMaskTexture.GlobalMaskTexture.Subdivisions = subdivisions;
                changed = true;
            }

            if (changed)
            {
                Debug.Log($"{DEBUG_TAB} Success. Changes applied and global Live2D mask texture recreated.");
            }
            else
            {
                Debug.Log($"{DEBUG_TAB} Success. Texture parameters did not change so global Live2D mask texture was not recreated.");
            }

            result.Resolution = textureSizePowerOfTwo;
            // Tiles times channels, which is also what gets saved to config.
            result.MaskCount = maskTextureCount;
            result.ChangesMade = changed;
            result.Success = true;
        }
        catch
        {
            Debug.LogError($"{DEBUG_TAB} Failed to create new global Live2D mask texture.");
            result.Success = false;
            result.ChangesMade = false;
        }

        return result;
    }

    /// <summary>
    /// Desktop 8192, every other platform 2048.
    /// </summary>
    public static int GetDefaultTextureResolution()
    {
        if (!PlatformHelper.IsDesktop)
        {
            // See C_LIVE2D_MASK_RES
            return 2048;
        }
        else
        {
            return 8192;
        }
    }

    public static int GetDefaultMaskCount()
    {
        // 2048x2048px in combination with default mask count 64
        // is way too small for models with masks that have a lot of detail (hairstyles, ...).
        // @see C_LIVE2D_MASK_COUNT
        return 256;
    }

    /// <summary>
    /// Whether the given resolution can be set on the current platform.
    /// </summary>
    public static bool ResolutionSupportedOnCurrentPlatform(int resolution)
    {
        if (!ValidResolutions.Contains(resolution)) return false;

        // Unity crashes without errors on iPad and iPhones if this is tried.
        if (PlatformHelper.IsSmartphone && resolution == 16384) return false;

        return true;
    }

    public static int GetNumberOfCurrentMasks()
    {
        // Clamped so callers never see a negative count.
        return CubismMaskTexture.GlobalMaskTexture.GetSourceCount().ClampBetween(0, int.MaxValue);
    }
}
