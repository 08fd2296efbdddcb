using System;
using Newtonsoft.Json;

/// <summary>
/// The different types for updating an item's sorting position.
/// </summary>
[Serializable]
public enum ItemSortRequestValueSetType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new set types at the end.
    /// </summary>
    UseArtMeshID,
    UseSpecialID,
    Unchanged,
}
