using UnityEngine;

/// <summary>
/// Represents a type of minimum or maximum.
/// </summary>
public enum MinOrMax { Min, Max }
