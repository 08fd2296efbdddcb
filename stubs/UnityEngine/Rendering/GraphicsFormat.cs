// Stand-in for the engine's UnityEngine.Experimental.Rendering formats (GraphicsFormat, TextureCreationFlags,
// FormatUsage): plain enums.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6,
        R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8, R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52,
        B8G8R8A8_SRGB = 58, B8G8R8A8_UNorm = 59, D24_UNorm_S8_UInt = 92
    }

    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }

    public enum FormatUsage { Sample = 0, Linear = 1, Render = 3, Blend = 4, ReadPixels = 6, SetPixels = 11 }
}
