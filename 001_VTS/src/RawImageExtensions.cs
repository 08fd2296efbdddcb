using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the alpha of a raw image's colour (0-1), keeping its RGB.
/// </summary>
public static class RawImageExtensions
{
    public static void SetRawImageAlpha(this RawImage image, float alpha)
    {
        if (image != null)
        {
            Color color = image.color;
            color.a = Mathf.Clamp01(alpha);
            image.color = color;
        }
    }
}
