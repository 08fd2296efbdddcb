/// <summary>
/// A position on the desktop in pixels; -1/-1 when there is none.
/// </summary>
public struct Point
{
    public int x;
    public int y;

    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
