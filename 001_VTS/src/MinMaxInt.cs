using System;

/// <summary>
/// A whole-number range, both ends included.
/// </summary>
[Serializable]
public struct MinMaxInt
{
    public int Min;
    public int Max;

    public MinMaxInt(int _Min, int _Max)
    {
        Min = _Min;
        Max = _Max;
    }

    public int RandomValue => RandomHelper.RandomIntInclusive(Math.Min(Min, Max), Math.Max(Min, Max));

    public bool ContainsValue(int number)
    {
        return number >= Min && number <= Max;
    }
}
