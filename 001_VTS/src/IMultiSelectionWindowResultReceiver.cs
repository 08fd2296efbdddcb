/// <summary>
/// Receives the result from a <see cref="MultiSelectionWindow"/> via <see cref="GenericRequestEventID"/>.
/// </summary>
public interface IMultiSelectionWindowResultReceiver
{
    /// <summary>
    /// What callback will look like when <see cref="MultiSelectionWindow"/> has finished processing an
    /// request. Depending on interaction type, there might be secondary modifcation of window specific
    /// data, for example completed rows, etc.
    /// </summary>
    void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction);
}
