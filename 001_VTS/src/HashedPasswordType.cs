/// <summary>
/// Hash types for passwords that are retrieved through the APISettingsModule.
/// </summary>
public enum HashedPasswordType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; reordering swaps the hash type.
    /// </summary>
    LocalDynamicallySalted,
    SendOverNetworkStaticSalted
}
