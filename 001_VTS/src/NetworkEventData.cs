/// <summary>
/// Data handed with a collab session event; events without data pass null.
/// </summary>
public class NetworkEventData
{
}
