// Stand-in for FizzySteam's NextCommon: whether the Steam send buffer overflowed since the last ask (never here).
namespace Mirror.FizzySteam
{
    public partial class NextCommon
    {
        private static bool limitExceeded;

        public static bool ResetLimitExceeded()
        {
            bool exceeded = limitExceeded;
            limitExceeded = false;
            return exceeded;
        }
    }
}
