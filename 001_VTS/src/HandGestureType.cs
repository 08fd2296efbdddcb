/// <summary>
/// Specifies the type of hand gesture required for a hand gesture event to trigger.
/// </summary>
public enum HandGestureType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new types at the end.
    /// </summary>
    OneHandOnly,
    BothHandsOnly,
    BothHandsOrOneHand
}
