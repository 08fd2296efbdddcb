// Stand-in for SimpleDiskUtils (disk space plugin): drive names and free space from .NET's DriveInfo.
using System;
using System.IO;
using System.Linq;

namespace SimpleDiskUtils
{
    public static partial class DiskUtils
    {
        public static string[] GetDriveNames()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name).ToArray();
        }

        /// <summary>
        /// Free megabytes on the drive holding the path; -1 if it can't be read.
        /// </summary>
        public static int CheckAvailableSpace(string path)
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                return (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / (1024 * 1024));
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                return -1;
            }
        }
    }
}
