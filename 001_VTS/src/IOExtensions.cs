using System;
using System.IO;

public static class IOExtensions
{
    /// <summary>
    /// Copies the folder's files and subfolders into the target folder; with a whitelist, only
    /// files whose extension it accepts are copied.
    /// </summary>
    public static void CopyFilesRecursively(string sourcePath, string targetPath, bool overwriteExisting = false, bool useSymlinks = false, Func<string, bool> fileExtensionWhitelist = null)
    {
        Directory.CreateDirectory(targetPath);
        foreach (string directory in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.Combine(targetPath, Path.GetRelativePath(sourcePath, directory)));
        }
        foreach (string file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
        {
            if (fileExtensionWhitelist != null && !fileExtensionWhitelist(Path.GetExtension(file)))
            {
                continue;
            }
            string target = Path.Combine(targetPath, Path.GetRelativePath(sourcePath, file));
            if (useSymlinks)
            {
                if (File.Exists(target) && overwriteExisting)
                {
                    File.Delete(target);
                }
                if (!File.Exists(target))
                {
                    File.CreateSymbolicLink(target, file);
                }
                continue;
            }
            CopyFile(file, target, overwriteExisting);
        }
    }

    public static void CopyFile(string sourcePath, string targetPath, bool overwrite = false)
    {
        if (!overwrite && File.Exists(targetPath))
        {
            return;
        }
        string folder = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.Copy(sourcePath, targetPath, overwrite);
    }
}
