// Stand-in for imobiledevice-net's NativeLibraries: the stand-in library is found once loaded (and lists no USB device),
// until the engine resets (a new process loads it again).
namespace iMobileDevice
{
    public static partial class NativeLibraries
    {
        public static bool LibraryFound { get; private set; }

        static NativeLibraries() => UnityEngine.EngineHost.Resetting += () => LibraryFound = false;

        public static void Load()
        {
            LibraryFound = true;
        }
    }
}
