// Stand-in for the screen recorder kit (VoxelBusters.ScreenRecorderKit): the recorder interface, its builder and
// settings; no screen recorder is present here.
namespace VoxelBusters.ScreenRecorderKit
{
    public partial interface IScreenRecorder
    {
    }

    public partial class VideoRecorderRuntimeSettings
    {
    }

    public static partial class ScreenRecorderBuilder
    {
    }
}
