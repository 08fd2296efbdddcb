// Stand-in for the MinMaxSlider package's MinMaxSliderAttribute: shows a Vector2 field as a range
// slider between the given limits in the editor's inspector; no effect at run time.
using UnityEngine;

public partial class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float Min;

    public readonly float Max;

    public MinMaxSliderAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
