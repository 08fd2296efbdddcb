/*
 * Shows a header and key/value rows on TextMeshPro labels: six single rows, two rows with two
 * values and one row with three. Each public setter comes in string, int and float forms and calls
 * one of three SetTextInternal overloads with its own cache field, passed by reference, and the
 * label to write. The overload rewrites the label only when the value differs from what that cache
 * last held, so unchanged text is not rebuilt when setters are called every frame. Numbers use the
 * invariant culture, and non-negative ones get the MINUS_SPACE prefix where negative ones carry
 * their minus sign.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class SimpleTextWidgetSection : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes them and they can be assigned in the inspector; a label left
    /// unassigned makes all of its setters return without doing anything.
    /// </summary>
    public TextMeshProUGUI Text_Header;
    public TextMeshProUGUI Text_Key1;
    public TextMeshProUGUI Text_Value1;
    public TextMeshProUGUI Text_Key2;
    public TextMeshProUGUI Text_Value2;
    public TextMeshProUGUI Text_Key3;
    public TextMeshProUGUI Text_Value3;
    public TextMeshProUGUI Text_Key4;
    public TextMeshProUGUI Text_Value4;
    public TextMeshProUGUI Text_Key5;
    public TextMeshProUGUI Text_Value5;
    public TextMeshProUGUI Text_Key6;
    public TextMeshProUGUI Text_Value6;

    /// <summary>
    /// Rows made of one key label and two value labels; the triple row below has three value
    /// labels.
    /// </summary>
    public TextMeshProUGUI Text_KeyDouble1;
    public TextMeshProUGUI Text_ValueDouble1_1;
    public TextMeshProUGUI Text_ValueDouble1_2;

    public TextMeshProUGUI Text_KeyDouble2;
    public TextMeshProUGUI Text_ValueDouble2_1;
    public TextMeshProUGUI Text_ValueDouble2_2;

    public TextMeshProUGUI Text_KeyTriple1;
    public TextMeshProUGUI Text_ValueTriple1_1;
    public TextMeshProUGUI Text_ValueTriple1_2;
    public TextMeshProUGUI Text_ValueTriple1_3;

    /// <summary>
    /// Last string written per label. Starts null, and a null value then equals the cache, so a
    /// first SetX(null) call leaves the label's text untouched.
    /// </summary>
    string _headerStr = null;

    string _key1Str = null;
    string _val1Str = null;

    string _key2Str = null;
    string _val2Str = null;

    string _key3Str = null;
    string _val3Str = null;

    string _key4Str = null;
    string _val4Str = null;

    string _key5Str = null;
    string _val5Str = null;

    string _key6Str = null;
    string _val6Str = null;




    /// <summary>
    /// Last int written per label, kept apart from the string and float caches, so each overload
    /// compares only against what it wrote itself: after SetKey1(5), SetKey1("a"), SetKey1(5), the
    /// third call is skipped because _key1Int still holds 5, and the label keeps showing a.
    /// </summary>
    int? _headerInt = null;

    int? _key1Int = null;
    int? _val1Int = null;

    int? _key2Int = null;
    int? _val2Int = null;

    int? _key3Int = null;
    int? _val3Int = null;

    int? _key4Int = null;
    int? _val4Int = null;

    int? _key5Int = null;
    int? _val5Int = null;

    int? _key6Int = null;
    int? _val6Int = null;


    /// <summary>
    /// Last float written per label, compared exactly, so 1.001f followed by 1.002f rebuilds the
    /// text although both print as 1.00.
    /// </summary>
    float? _headerFloat = null;

    float? _key1Float = null;
    float? _val1Float = null;

    float? _key2Float = null;
    float? _val2Float = null;

    float? _key3Float = null;
    float? _val3Float = null;

    float? _key4Float = null;
    float? _val4Float = null;

    float? _key5Float = null;
    float? _val5Float = null;

    float? _key6Float = null;
    float? _val6Float = null;

    /// <summary>
    /// Three U+200A hair-space characters, put before every string and before non-negative numbers,
    /// in the spot where a negative number shows its minus sign.
    /// </summary>
    readonly string MINUS_SPACE = "\u200A\u200A\u200A";


    /// <summary>
    /// Caches for the first two-value row, one set per value type as for the single rows.
    /// </summary>
    string _keyDouble1Str = null;
    string _valDouble11Str = null;
    string _valDouble12Str = null;

    int? _keyDouble1Int = null;
    int? _valDouble11Int = null;
    int? _valDouble12Int = null;

    float? _keyDouble1Float = null;
    float? _valDouble11Float = null;
    float? _valDouble12Float = null;



    string _keyDouble2Str = null;
    string _valDouble21Str = null;
    string _valDouble22Str = null;

    int? _keyDouble2Int = null;
    int? _valDouble21Int = null;
    int? _valDouble22Int = null;

    float? _keyDouble2Float = null;
    float? _valDouble21Float = null;
    float? _valDouble22Float = null;


    /// <summary>
    /// Caches for the three-value row.
    /// </summary>
    string _keyTriple1Str = null;
    string _valTriple11Str = null;
    string _valTriple12Str = null;
    string _valTriple13Str = null;

    int? _keyTriple1Int = null;
    int? _valTriple11Int = null;
    int? _valTriple12Int = null;
    int? _valTriple13Int = null;

    float? _keyTriple1Float = null;
    float? _valTriple11Float = null;
    float? _valTriple12Float = null;
    float? _valTriple13Float = null;






    /// <summary>
    /// When the label is unassigned it returns before touching the cache, so the same value still
    /// writes once a label is assigned. The prefix goes before every string; a null value that
    /// differs from the cache leaves only the prefix, since concatenating null yields the other
    /// operand.
    /// </summary>
    void SetTextInternal(ref string cache, TextMeshProUGUI field, string value)
    {
        if (field == null) { return; }

        if (cache != value)
        {
            cache = value;
            field.text = MINUS_SPACE + value;
        }
    }


    /// <summary>
    /// Formats with the invariant culture, so the negative sign is always a plain hyphen-minus.
    /// </summary>
    void SetTextInternal(ref int? cache, TextMeshProUGUI field, int value)
    {
        if (field == null) { return; }

        if (cache != value)
        {
            cache = value;

            // For example 42 becomes the prefix followed by 42, 0 also takes the prefix, and -42
            // is written as -42 with nothing before it.
            string valueStr;
            // If positive add added minus space.
            if (value >= 0)  
            {
                valueStr = MINUS_SPACE + value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // No need to add anything else.
                valueStr = value.ToString(CultureInfo.InvariantCulture);
            }

            field.text = valueStr;
        }
    }


    /// <summary>
    /// Formats the magnitude and adds the sign by hand, so negatives start with a plain - and
    /// everything else with the prefix.
    /// </summary>
    void SetTextInternal(ref float? cache, TextMeshProUGUI field, float value)
    {
        if (field == null) { return; }

        if (cache != value)
        {
            cache = value;

            // For -3.456f the magnitude 3.456 rounds to 3.46, Mathf.Sign gives -1 and the label
            // reads -3.46; 2.5f reads as the prefix followed by 2.50.
            float valueAbs = Mathf.Abs(value);

            // The sign is taken from the unrounded value: -0.001f formats as 0.00 but Mathf.Sign
            // is -1, so the label reads -0.00. Mathf.Sign returns 1 for zero, so 0 gets the
            // prefix.
            string valueStr = valueAbs.ToString("0.00", CultureInfo.InvariantCulture);

            // Positive -> add added minus space at start.
            string totalStr = Mathf.Sign(value) < 0 ? "-" + valueStr : MINUS_SPACE + valueStr;

            field.text = totalStr;
        }
    }



    /// <summary>
    /// Each label has three setters tied to its own string, int and float caches. The overload is
    /// chosen at compile time from the argument type, so a double must be cast to float, and an int
    /// argument prints with no decimals.
    /// </summary>
    public void SetHeader(string v) { SetTextInternal(ref _headerStr, Text_Header, v); }
    public void SetHeader(int v)    { SetTextInternal(ref _headerInt, Text_Header, v); }
    public void SetHeader(float v)  { SetTextInternal(ref _headerFloat, Text_Header, v); }

    public void SetKey1(string v) { SetTextInternal(ref _key1Str, Text_Key1, v); }
    public void SetKey1(int v)    { SetTextInternal(ref _key1Int, Text_Key1, v); }
    public void SetKey1(float v)  { SetTextInternal(ref _key1Float, Text_Key1, v); }

    public void SetValue1(string v) { SetTextInternal(ref _val1Str, Text_Value1, v); }
    public void SetValue1(int v)    { SetTextInternal(ref _val1Int, Text_Value1, v); }
    public void SetValue1(float v)  { SetTextInternal(ref _val1Float, Text_Value1, v); }

    public void SetKey2(string v) { SetTextInternal(ref _key2Str, Text_Key2, v); }
    public void SetKey2(int v) { SetTextInternal(ref _key2Int, Text_Key2, v); }
    public void SetKey2(float v) { SetTextInternal(ref _key2Float, Text_Key2, v); }

    public void SetValue2(string v) { SetTextInternal(ref _val2Str, Text_Value2, v); }
    public void SetValue2(int v) { SetTextInternal(ref _val2Int, Text_Value2, v); }
    public void SetValue2(float v) { SetTextInternal(ref _val2Float, Text_Value2, v); }

    public void SetKey3(string v) { SetTextInternal(ref _key3Str, Text_Key3, v); }
    public void SetKey3(int v) { SetTextInternal(ref _key3Int, Text_Key3, v); }
    public void SetKey3(float v) { SetTextInternal(ref _key3Float, Text_Key3, v); }

    public void SetValue3(string v) { SetTextInternal(ref _val3Str, Text_Value3, v); }
    public void SetValue3(int v) { SetTextInternal(ref _val3Int, Text_Value3, v); }
    public void SetValue3(float v) { SetTextInternal(ref _val3Float, Text_Value3, v); }

    public void SetKey4(string v) { SetTextInternal(ref _key4Str, Text_Key4, v); }
    public void SetKey4(int v) { SetTextInternal(ref _key4Int, Text_Key4, v); }
    public void SetKey4(float v) { SetTextInternal(ref _key4Float, Text_Key4, v); }

    public void SetValue4(string v) { SetTextInternal(ref _val4Str, Text_Value4, v); }
    public void SetValue4(int v) { SetTextInternal(ref _val4Int, Text_Value4, v); }
    public void SetValue4(float v) { SetTextInternal(ref _val4Float, Text_Value4, v); }

    public void SetKey5(string v) { SetTextInternal(ref _key5Str, Text_Key5, v); }
    public void SetKey5(int v) { SetTextInternal(ref _key5Int, Text_Key5, v); }
    public void SetKey5(float v) { SetTextInternal(ref _key5Float, Text_Key5, v); }

    public void SetValue5(string v) { SetTextInternal(ref _val5Str, Text_Value5, v); }
    public void SetValue5(int v) { SetTextInternal(ref _val5Int, Text_Value5, v); }
    public void SetValue5(float v) { SetTextInternal(ref _val5Float, Text_Value5, v); }

    public void SetKey6(string v) { SetTextInternal(ref _key6Str, Text_Key6, v); }
    public void SetKey6(int v) { SetTextInternal(ref _key6Int, Text_Key6, v); }
    public void SetKey6(float v) { SetTextInternal(ref _key6Float, Text_Key6, v); }

    public void SetValue6(string v) { SetTextInternal(ref _val6Str, Text_Value6, v); }
    public void SetValue6(int v) { SetTextInternal(ref _val6Int, Text_Value6, v); }
    public void SetValue6(float v) { SetTextInternal(ref _val6Float, Text_Value6, v); }


    /// <summary>
    /// Keys and values in a row are separate labels with separate caches, so setting one value
    /// never rewrites its key or its sibling value.
    /// </summary>
    public void SetKeyDouble1(string v) { SetTextInternal(ref _keyDouble1Str, Text_KeyDouble1, v); }
    public void SetKeyDouble1(int v) { SetTextInternal(ref _keyDouble1Int, Text_KeyDouble1, v); }
    public void SetKeyDouble1(float v) { SetTextInternal(ref _keyDouble1Float, Text_KeyDouble1, v); }

    public void SetValueDouble1_1(string v) { SetTextInternal(ref _valDouble11Str, Text_ValueDouble1_1, v); }
    public void SetValueDouble1_1(int v) { SetTextInternal(ref _valDouble11Int, Text_ValueDouble1_1, v); }
    public void SetValueDouble1_1(float v) { SetTextInternal(ref _valDouble11Float, Text_ValueDouble1_1, v); }

    public void SetValueDouble1_2(string v) { SetTextInternal(ref _valDouble12Str, Text_ValueDouble1_2, v); }
    public void SetValueDouble1_2(int v) { SetTextInternal(ref _valDouble12Int, Text_ValueDouble1_2, v); }
    public void SetValueDouble1_2(float v) { SetTextInternal(ref _valDouble12Float, Text_ValueDouble1_2, v); }


    public void SetKeyDouble2(string v) { SetTextInternal(ref _keyDouble2Str, Text_KeyDouble2, v); }
    public void SetKeyDouble2(int v) { SetTextInternal(ref _keyDouble2Int, Text_KeyDouble2, v); }
    public void SetKeyDouble2(float v) { SetTextInternal(ref _keyDouble2Float, Text_KeyDouble2, v); }

    public void SetValueDouble2_1(string v) { SetTextInternal(ref _valDouble21Str, Text_ValueDouble2_1, v); }
    public void SetValueDouble2_1(int v) { SetTextInternal(ref _valDouble21Int, Text_ValueDouble2_1, v); }
    public void SetValueDouble2_1(float v) { SetTextInternal(ref _valDouble21Float, Text_ValueDouble2_1, v); }

    public void SetValueDouble2_2(string v) { SetTextInternal(ref _valDouble22Str, Text_ValueDouble2_2, v); }
    public void SetValueDouble2_2(int v) { SetTextInternal(ref _valDouble22Int, Text_ValueDouble2_2, v); }
    public void SetValueDouble2_2(float v) { SetTextInternal(ref _valDouble22Float, Text_ValueDouble2_2, v); }



    public void SetKeyTriple1(string v) { SetTextInternal(ref _keyTriple1Str, Text_KeyTriple1, v); }
    public void SetKeyTriple1(int v) { SetTextInternal(ref _keyTriple1Int, Text_KeyTriple1, v); }
    public void SetKeyTriple1(float v) { SetTextInternal(ref _keyTriple1Float, Text_KeyTriple1, v); }

    public void SetValueTriple1_1(string v) { SetTextInternal(ref _valTriple11Str, Text_ValueTriple1_1, v); }
    public void SetValueTriple1_1(int v) { SetTextInternal(ref _valTriple11Int, Text_ValueTriple1_1, v); }
    public void SetValueTriple1_1(float v) { SetTextInternal(ref _valTriple11Float, Text_ValueTriple1_1, v); }

    public void SetValueTriple1_2(string v) { SetTextInternal(ref _valTriple12Str, Text_ValueTriple1_2, v); }
    public void SetValueTriple1_2(int v) { SetTextInternal(ref _valTriple12Int, Text_ValueTriple1_2, v); }
    public void SetValueTriple1_2(float v) { SetTextInternal(ref _valTriple12Float, Text_ValueTriple1_2, v); }

    public void SetValueTriple1_3(string v) { SetTextInternal(ref _valTriple13Str, Text_ValueTriple1_3, v); }
    public void SetValueTriple1_3(int v) { SetTextInternal(ref _valTriple13Int, Text_ValueTriple1_3, v); }
    public void SetValueTriple1_3(float v) { SetTextInternal(ref _valTriple13Float, Text_ValueTriple1_3, v); }
}
