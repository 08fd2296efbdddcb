// Stand-in for burningmime.curves' fit settings (BezierSettings): whether fitted curves keep their control
// points within the 0-1 range. The stand-in's straight segments already lie between their end points.
namespace burningmime.curves
{
    public static partial class BezierSettings
    {
        public static bool RestrictBeziers;
    }
}
