/*
 * Holds the four range bounds (input and output, lower and upper) of one parameter mapping as
 * floats, together with the labels and input fields that show them. Initialize, InitializeNewParam
 * and the Set* methods write a value to its float, its label and its field at the same time.
 * MappingValueChanged works the other way: it parses the fields back into the floats. SetInValue
 * and SetOutValue only update the live readouts.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class ParamMappingController : MonoBehaviour
{
    public TextMeshProUGUI InputMax;
    public TextMeshProUGUI InputMin;

    public TextMeshProUGUI OutputMax;
    public TextMeshProUGUI OutputMin;

    public TextMeshProUGUI InputValue;
    public TextMeshProUGUI OutputValue;

    public float InputUpper_Value;
    public TextMeshProUGUI InputUpper;
    public TMP_InputField Field_InputUpper;

    public float InputLower_Value;
    public TextMeshProUGUI InputLower;
    public TMP_InputField Field_InputLower;

    public float OutputUpper_Value;
    public TextMeshProUGUI OutputUpper;
    public TMP_InputField Field_OutputUpper;

    public float OutputLower_Value;
    public TextMeshProUGUI OutputLower;
    public TMP_InputField Field_OutputLower;

    /// <summary>
    /// The argument is not used: all four fields are parsed on every call with en-US rules, so
    /// "1.5" gives 1.5, and a field that fails to parse (such as "abc" or empty) keeps its previous
    /// value. The labels are not updated here.
    /// </summary>
    public void MappingValueChanged(TMP_InputField fieldThatWasChanged)
    {
        float val;
        
        bool valueChanged = float.TryParse(Field_InputLower.text, NumberStyles.Any, new CultureInfo("en-US"), out val);
        InputLower_Value = valueChanged ? val : InputLower_Value;
        
        valueChanged = float.TryParse(Field_InputUpper.text, NumberStyles.Any, new CultureInfo("en-US"), out val);
        InputUpper_Value = valueChanged ? val : InputUpper_Value;
        
        valueChanged = float.TryParse(Field_OutputLower.text, NumberStyles.Any, new CultureInfo("en-US"), out val);
        OutputLower_Value = valueChanged ? val : OutputLower_Value;
        
        valueChanged = float.TryParse(Field_OutputUpper.text, NumberStyles.Any, new CultureInfo("en-US"), out val);
        OutputUpper_Value = valueChanged ? val : OutputUpper_Value;
    }

    /// <summary>
    /// Sets the fixed min/max labels, clears the live readouts and stores the four bounds, writing
    /// each bound to its float, label and field.
    /// </summary>
    public void Initialize(float upperIn, float lowerIn, float upperOut, float lowerOut, float maxIn, float minIn, float maxOut, float minOut)
    {
        InputMax.text = maxIn.ToString();
        InputMin.text = minIn.ToString();
        OutputMax.text = maxOut.ToString();
        OutputMin.text = minOut.ToString();
        
        InputValue.text = string.Empty;
        OutputValue.text = string.Empty;
        
        InputUpper_Value = upperIn;
        InputUpper.text = upperIn.ToString();
        Field_InputUpper.text = upperIn.ToString();
        
        InputLower_Value = lowerIn;
        InputLower.text = lowerIn.ToString();
        Field_InputLower.text = lowerIn.ToString();
        
        OutputUpper_Value = upperOut;
        OutputUpper.text = upperOut.ToString();
        Field_OutputUpper.text = upperOut.ToString();
        
        OutputLower_Value = lowerOut;
        OutputLower.text = lowerOut.ToString();
        Field_OutputLower.text = lowerOut.ToString();
    }

    /// <summary>
    /// Shows two decimals, so 0.456 is shown as "0.46".
    /// </summary>
    internal void SetInValue(float inVal)
    {
        InputValue.text = inVal.ToString("0.00");
    }

    internal void SetOutValue(float outVal)
    {
        OutputValue.text = outVal.ToString("0.00");
    }

    /// <summary>
    /// For a new parameter, empties every label and field and sets all four bounds to 0.
    /// </summary>
    internal void InitializeNewParam()
    {
        InputMax.text = string.Empty;
        InputMin.text = string.Empty;
        OutputMax.text = string.Empty;
        OutputMin.text = string.Empty;
        
        InputValue.text = string.Empty;
        OutputValue.text = string.Empty;
        
        InputUpper_Value = 0f;
        InputUpper.text = string.Empty;
        Field_InputUpper.text = string.Empty;
        
        InputLower_Value = 0f;
        InputLower.text = string.Empty;
        Field_InputLower.text = string.Empty;
        
        OutputUpper_Value = 0f;
        OutputUpper.text = string.Empty;
        Field_OutputUpper.text = string.Empty;
        
        OutputLower_Value = 0f;
        OutputLower.text = string.Empty;
        Field_OutputLower.text = string.Empty;
    }

    /// <summary>
    /// Each Set* method keeps a bound's float, label and editable field in step, so a later
    /// MappingValueChanged call parses the same value back.
    /// </summary>
    internal void SetInputUpper(float val)
    {
        InputUpper_Value = val;
        InputUpper.text = val.ToString();
        Field_InputUpper.text = val.ToString();
    }

    internal void SetInputLower(float val)
    {
        InputLower_Value = val;
        InputLower.text = val.ToString();
        Field_InputLower.text = val.ToString();
    }

    internal void SetOutputUpper(float val)
    {
        OutputUpper_Value = val;
        OutputUpper.text = val.ToString();
        Field_OutputUpper.text = val.ToString();
    }

    internal void SetOutputLower(float val)
    {
        OutputLower_Value = val;
        OutputLower.text = val.ToString();
        Field_OutputLower.text = val.ToString();
    }
}
