// Stand-in for FizzySteam's NextServer: only its byte counters of the host side.
namespace Mirror.FizzySteam
{
    public partial class NextServer
    {
        public static int UpBytes;
        public static int DownBytes;
    }
}
