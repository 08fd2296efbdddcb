using UnityEngine;

/// <summary>
/// Receives the result from a <see cref="GenericColorSelectionWindow"/> via <see cref="GenericRequestEventID"/>.
/// </summary>
public interface IColorSelectionWindowResultReceiver
{
    /// <summary>
    /// What callback will look like when <see cref="GenericColorSelectionWindow"/> has finished  
    /// processing an request. Depending on interaction type, there might be secondary modifcation of
    /// window specific data, for example completed rows, etc.
    /// </summary>
    void MultiSelectWindowEvent(GenericRequestEventID id, GenericColorSelectionWindowInteractionType type, Color color);
}
