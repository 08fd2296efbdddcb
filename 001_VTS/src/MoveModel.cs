using System;

/// <summary>
/// A plugin has requested a model to be moved to new postion/rotation/size.
/// Values that are unchanged, a custom API client must send invalid numbers (NaN) for said fields.
/// </summary>
[Serializable]
public class MoveModelRequest : IAPIMessage
{
    /// <summary>
    /// NaN marks a field as "unchanged". Any real number, including 0, is applied.
    /// </summary>
    [NonSerialized]
    public const string NAME = "MoveModelRequest";

    /// <summary>
    /// Time that the movement should take, in seconds.
    /// 0.0 = immediate.
    /// </summary>
    public float timeInSeconds = float.NaN;

    /// <summary>
    /// Position X normalized, left side of screen is -1, right is 1.
    /// </summary>
    public float positionX = float.NaN;

    /// <summary>
    /// Position Y normalized, lower part of screen is -1, top is 1.
    /// </summary>
    public float positionY = float.NaN;

    /// <summary>
    /// Rotation in degrees.
    /// </summary>
    public float rotation = float.NaN;

    /// <summary>
    /// How big the item is relative to how big BitBox.gif is in the model editor.
    /// </summary>
    public float size = float.NaN;

    /// <summary>
    /// If true, values other than size are relative to model and not an absolute value.
    /// </summary>
    public bool valuesAreRelativeToModel;
}

/// <summary>
/// Server answers about request being aproved or not.
/// </summary>
[Serializable]
public class MoveModelResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "MoveModelResponse";
}
