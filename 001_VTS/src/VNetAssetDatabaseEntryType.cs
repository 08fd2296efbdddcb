/// <summary>
/// Marks a database entry as Model (0) or Item (1).
/// </summary>
public enum VNetAssetDatabaseEntryType
{
    Model,
    Item
}
