/*
 * Stores a serializable inclusive float range, checks whether numbers fall inside it after
 * MathExtensions.IsValidNumber accepts them, and picks random values within it.
 */
using System;
using UnityEngine;

[Serializable]
public struct MinMaxValues
{
	public float Min;

	public float Max;

	public MinMaxValues(float _Min, float _Max)
	{
		Min = _Min;
		Max = _Max;
	}

	public bool ContainsValue(int number)
	{
		return MathExtensions.IsValidNumber(number) && (float)number >= Min && (float)number <= Max;
	}

	public bool ContainsValue(float number)
	{
		return MathExtensions.IsValidNumber(number) && number >= Min && number <= Max;
	}

	public bool ContainsValue(float number, float tolerance)
	{
		if (!MathExtensions.IsValidNumber(number))
		{
			return false;
		}
		// Each bound can be missed by up to tolerance: with Min 0 and tolerance 0.01, -0.005
		// passes.
		return (number >= Min || Math.Abs(number - Min) <= tolerance) && (number <= Max || Math.Abs(number - Max) <= tolerance);
	}

	public float RandomWithinRange()
	{
		// Equal bounds return Min directly without calling RandomHelper.
		if (Min != Max)
		{
			return RandomHelper.RandomFloatInclusive(Min, Max);
		}
		return Min;
	}
}
