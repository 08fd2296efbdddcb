// Stand-in for imobiledevice-net's NativeLibraries: the stand-in library is found once loaded (and lists no USB device).
namespace iMobileDevice
{
    public static partial class NativeLibraries
    {
        public static bool LibraryFound { get; private set; }

        public static void Load()
        {
            LibraryFound = true;
        }
    }
}
