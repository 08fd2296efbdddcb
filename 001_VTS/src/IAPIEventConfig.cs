/// <summary>
/// Marks the config object a plugin sends in "data.config" when subscribing to an API event.
/// </summary>
public interface IAPIEventConfig
{
}
