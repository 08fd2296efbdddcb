// Stand-in for the Mirror library's NetworkTime: local clock and the round trip time of the last ping.
using System.Diagnostics;

namespace Mirror
{
    public static partial class NetworkTime
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static double rtt;

        public static double localTime => clock.Elapsed.TotalSeconds;
    }
}
