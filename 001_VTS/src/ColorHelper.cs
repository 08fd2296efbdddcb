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
}
