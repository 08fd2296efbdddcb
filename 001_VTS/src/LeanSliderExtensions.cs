/*
 * Converts between a slider handle's horizontal anchored position and an integer value, in either
 * a 0..max range or a symmetric -max..max range. The usable track is the bar's rect shrunk by the
 * handle's own rect, so the handle stays inside the bar at both ends. UpdateValueBySliderPos reads
 * the handle position into the value. SetValueTo and SetValueTo2 work the other way: they store a
 * clamped value and move the handle.
 */
using UnityEngine;
using TMPro;

public static class LeanSliderExtensions
{
    public static void UpdateValueBySliderPos(this RectTransform slider, RectTransform bar, TextMeshProUGUI valueText, ref int value, int maxValue, bool symmetrical = false)
    {
        var pos = slider.anchoredPosition;
        var rect = slider.rect;

        var r = bar.rect;
        // Example: a bar spanning -100..100 and a 20-wide handle centred on its pivot (rect
        // -10..10) give a track of -90..90.
        r.xMin -= rect.xMin;
        r.xMax -= rect.xMax;

        if (symmetrical)
        {
            // InverseLerp clamps to 0..1. With maxValue 100, a centred handle gives 0.5*200-100 =
            // 0. The int cast truncates, so 0.499 gives 99-100 = -1.
            value = (int)(Mathf.InverseLerp(r.xMin, r.xMax, pos.x) * maxValue * 2) - maxValue;
        }
        else
        {
            value = (int)(Mathf.InverseLerp(r.xMin, r.xMax, pos.x) * maxValue);
        }

        if (valueText != null)
            valueText.text = value.ToString();
    }

    public static void SetValueTo(this RectTransform slider, RectTransform bar, TextMeshProUGUI valueText, ref int valueReference, int value, int maxValue, bool symmetrical = false)
    {
        int minValue = symmetrical ? -maxValue : 0;
        // This happens only for a negative maxValue; swapping the bounds keeps min <= max for
        // Clamp.
        if (minValue > maxValue)
        {
            var tmp = minValue;
            minValue = maxValue;
            maxValue = tmp;
        }
        valueReference = Mathf.Clamp(value, minValue, maxValue);

        var pos = slider.anchoredPosition;
        var rect = slider.rect;

        var r = bar.rect;
        r.xMin -= rect.xMin;
        r.xMax -= rect.xMax;

        if (symmetrical)
        {
            // The handle is placed from the unclamped value, but Lerp clamps its factor to 0..1.
            // For example, value 50 with max 100 gives a factor of 0.75.
            pos.x = Mathf.Lerp(r.xMin, r.xMax, ((float)value + maxValue) / (2f * maxValue));
        }
        else
        {
            pos.x = Mathf.Lerp(r.xMin, r.xMax, ((float)value) / ((float)maxValue));
        }

        slider.anchoredPosition = pos;

        if (valueText != null)
            valueText.text = valueReference.ToString();
    }

    /// <summary>
    /// Same as SetValueTo, except it is not an extension method, clamps with ClampBetween without
    /// swapping bounds, and requires a non-null valueText.
    /// </summary>
    public static void SetValueTo2(RectTransform slider, RectTransform bar, TextMeshProUGUI valueText, ref int valueReference, int value, int maxValue, bool symmetrical)
    {
        int minValue = symmetrical ? -maxValue : 0;

        valueReference = value.ClampBetween(minValue, maxValue);

        var pos = slider.anchoredPosition;
        var rect = slider.rect;

        var r = bar.rect;
        r.xMin -= rect.xMin;
        r.xMax -= rect.xMax;

        if (symmetrical)
        {
            pos.x = Mathf.Lerp(r.xMin, r.xMax, ((float)value + maxValue) / (2f * maxValue));
        }
        else
        {
            pos.x = Mathf.Lerp(r.xMin, r.xMax, ((float)value) / ((float)maxValue));
        }

        slider.anchoredPosition = pos;

        valueText.text = valueReference.ToString();
    }
}
