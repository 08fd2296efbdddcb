/// <summary>
/// A callback method for a <see cref="GenericDropdown"/>.
/// </summary>
public interface IGenericDropdownEntryCallback
{
    /// <summary>
    /// The main callback for associated dropdown entry clicks.
    /// </summary>
    void InvokeCallback();
}
