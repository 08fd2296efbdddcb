/// <summary>
/// A callback method for a <see cref="GenericDropdownEntry"/>.
/// </summary>
public interface IGenericDropdownCallback
{
    /// <summary>
    /// Invoke a dropdown entry onclick callback.
    /// </summary>
    void InvokeCallback(IGenericDropdownEntryCallback dropdownEntry);
}
