// Stand-in for imobiledevice-net's NativeLibraries: the stand-in library is present (and lists no USB device).
namespace iMobileDevice
{
    public static partial class NativeLibraries
    {
        public static bool LibraryFound => true;

        public static void Load()
        {
        }
    }
}
