// Stand-in for the Windows message hook helper's native point struct (TELVOZO.Win32.POINT).
namespace TELVOZO.Win32
{
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
