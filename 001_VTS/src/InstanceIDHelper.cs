/// <summary>
/// A random ID for this run of the app, the same for every call until it quits.
/// </summary>
public static class InstanceIDHelper
{
    private static readonly string instanceID = HashHelper.GetRandomUUID(true);

    public static string GetInstanceID()
    {
        return instanceID;
    }
}
