// Stand-in for Klak.Spout's SpoutManager (outside package): no Spout host is present, so no sender names are listed.
namespace Klak.Spout
{
    public static partial class SpoutManager
    {
        public static string[] GetSourceNames()
        {
            return new string[0];
        }
    }
}
