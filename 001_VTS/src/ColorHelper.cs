using UnityEngine;

public static partial class ColorHelper
{
    public static Color MultiplyAlpha(this Color color, float factor)
    {
        return new Color(color.r, color.g, color.b, color.a * factor);
    }

    public static Color GetFullAlphaColor(this Color color)
    {
        return WithAlpha(color, 1f);
    }

    public static Color WithAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    public static Color GetRandomColor()
    {
        return new Color(RandomHelper.RandomFloat01Inclusive(), RandomHelper.RandomFloat01Inclusive(), RandomHelper.RandomFloat01Inclusive(), 1f);
    }

    /// <summary>
    /// A random colour: saturated and bright keep saturation and value in the upper half, and the
    /// alpha is random only if asked, else 1.
    /// </summary>
    public static Color GetRandom(bool saturated, bool bright, bool randomAlpha)
    {
        float hue = RandomHelper.RandomFloat01Inclusive();
        float saturation = saturated ? RandomHelper.RandomFloatInclusive(0.5f, 1f) : RandomHelper.RandomFloat01Inclusive();
        float value = bright ? RandomHelper.RandomFloatInclusive(0.5f, 1f) : RandomHelper.RandomFloat01Inclusive();
        return Color.HSVToRGB(hue, saturation, value).WithAlpha(randomAlpha ? RandomHelper.RandomFloat01Inclusive() : 1f);
    }
}
