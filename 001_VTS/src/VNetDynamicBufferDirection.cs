/// <summary>
/// Buffer direction with two members: Up is 0 and Down is 1.
/// </summary>
public enum VNetDynamicBufferDirection
{
    Up,
    Down
}
