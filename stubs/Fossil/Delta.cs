// Stand-in for the Fossil delta library (Fossil.Delta): a delta that is the whole target, so applying it to the
// origin gives the target back (no size saving; only the project's editor measurement calls it).
using System;

namespace Fossil
{
    public static partial class Delta
    {
        public static byte[] Create(byte[] origin, byte[] target)
        {
            return (byte[])target.Clone();
        }

        public static byte[] Apply(byte[] origin, byte[] delta)
        {
            return (byte[])delta.Clone();
        }
    }
}
