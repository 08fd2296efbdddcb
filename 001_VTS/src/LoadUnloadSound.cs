/// <summary>
/// Represents the different types of load or unload sounds for items.
/// </summary>
public enum LoadUnloadSound 
{ 
    /// <summary>
    /// The sound that occurs when an item is loaded.
    /// </summary>
    Load, 

    /// <summary>
    /// The sound that occurs when an item is unloaded.
    /// </summary>
    Unload 
}
