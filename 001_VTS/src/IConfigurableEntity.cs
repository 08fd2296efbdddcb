/// <summary>
/// Represents a set of properties and operations that can be modified via key value pair inputs using the
/// Config system.
/// </summary>
public interface IConfigurableEntity
{
    /// <summary>
    /// Gets the initial set of configurations supported by this entity.
    /// </summary>
    ConfigItemList InitAndGetConfig();
    /// <summary>
    /// Called when this entity needs updating.
    /// </summary>
    void UpdateEntity();
    /// <summary>
    /// Resets configurable fields to their default values.
    /// </summary>
    void ResetTargetToDefault();
    /// <summary>
    /// Gets the active value of this configurable entity.
    /// </summary>
    float GetActive();
}
