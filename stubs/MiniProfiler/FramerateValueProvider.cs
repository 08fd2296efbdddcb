// Stand-in for Mini Profiler's frame rate source (kleberswf.tools.miniprofiler): keeps the frame rate
// the app hands it; there is no profiler overlay to draw it.
namespace kleberswf.tools.miniprofiler
{
    public partial class FramerateValueProvider
    {
        public static float FPS { get; private set; }

        public static void SetFPS(float fps)
        {
            FPS = fps;
        }
    }
}
