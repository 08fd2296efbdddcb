// Stand-in for imobiledevice-net's NativeLibraries: there are no native USB libraries here.
namespace iMobileDevice
{
    public static partial class NativeLibraries
    {
        public static bool LibraryFound => false;

        public static void Load()
        {
        }
    }
}
