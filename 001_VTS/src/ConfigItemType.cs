using System;

/// <summary>
/// Value types of a configurable item.
/// </summary>
[Serializable]
public enum ConfigItemType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; anything stored as a number depends on it.
    /// </summary>
    Float,
    Int,
    Color,
    Bool,
    String,
    SceneItem
}
