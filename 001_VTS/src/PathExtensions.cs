using System.IO;

public static class PathExtensions
{
    public static string GetRelativePath(this string basePath, string path)
    {
        return Path.GetRelativePath(basePath, path);
    }
}
