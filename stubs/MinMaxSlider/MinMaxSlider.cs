// Stand-in for the MinMaxSlider UI package, in the project's extended form: a range slider keeping a
// min and max value inside its limits (rounded when only integers are allowed, at least the
// required range apart); SetValues with notify raises onValueChanged. No handles are drawn or
// dragged.
using UnityEngine;
using UnityEngine.Events;

public partial class MinMaxSlider : MonoBehaviour
{
    [System.Serializable]
    public struct MinMaxValues
    {
        public float minValue;
        public float maxValue;
        public float minLimit;
        public float maxLimit;
    }

    [System.Serializable]
    public class SliderEvent : UnityEvent<float, float>
    {
    }

    public SliderEvent onValueChanged = new SliderEvent();

    private MinMaxValues values;

    private bool onlyIntegers;

    private bool infiniteAllowed;

    private float requiredRange;

    private string minTextOverride;

    private string maxTextOverride;

    private object multiSelectionItemID;

    partial void ValuesChanged();

    public MinMaxValues Values => values;

    public bool IsDragging()
    {
        return false;
    }

    public void SetMultiSelectionItemID(object id)
    {
        multiSelectionItemID = id;
    }

    public void SetInfiniteAllowed(bool allowed)
    {
        infiniteAllowed = allowed;
    }

    public void SetOnlyIntegers(bool integersOnly)
    {
        onlyIntegers = integersOnly;
    }

    public void SetRequiredRange(float range)
    {
        requiredRange = Mathf.Max(0f, range);
    }

    public void SetLimitTextOverridex(string minText, string maxText)
    {
        minTextOverride = minText;
        maxTextOverride = maxText;
    }

    public void SetValues(float minValue, float maxValue, float minLimit, float maxLimit, bool notify = true)
    {
        if (onlyIntegers)
        {
            minValue = Mathf.Round(minValue);
            maxValue = Mathf.Round(maxValue);
        }
        values.minLimit = minLimit;
        values.maxLimit = maxLimit;
        values.minValue = Mathf.Clamp(minValue, minLimit, maxLimit);
        values.maxValue = Mathf.Clamp(maxValue, values.minValue, maxLimit);
        if (values.maxValue - values.minValue < requiredRange)
        {
            values.maxValue = Mathf.Min(maxLimit, values.minValue + requiredRange);
            values.minValue = Mathf.Max(minLimit, values.maxValue - requiredRange);
        }
        if (notify)
        {
            onValueChanged.Invoke(values.minValue, values.maxValue);
            ValuesChanged();
        }
    }
}
