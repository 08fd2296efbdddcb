// Stand-in for the Windows message hook helper's message-id enum (TELVOZO.Win32.WM): the project's copy of the
// helper names it in its native structs only.
namespace TELVOZO.Win32
{
    public enum WM : uint
    {
    }
}
