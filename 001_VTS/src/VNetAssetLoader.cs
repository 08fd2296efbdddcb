using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the files of a downloaded collab asset from memory instead of disk: the Live2D loader asks for
/// model files by path, items ask for their images and GIFs.
/// </summary>
public static class VNetAssetLoader
{
    private static VNetAssetShareResult assetToLoadFrom;

    public static void SetAssetToLoadFrom(VNetAssetShareResult asset)
    {
        assetToLoadFrom = asset;
    }

    /// <summary>
    /// Same contract as the Cubism loader's file handler: text for string, bytes for byte[], a texture
    /// for Texture2D; null when the asset lacks the file.
    /// </summary>
    public static object CubismLoadAssetFromCollabSession(Type assetType, string absolutePath)
    {
        byte[] content = ReadRawFileFromVNetAsset(assetToLoadFrom, absolutePath);
        if (content == null)
        {
            return null;
        }
        if (assetType == typeof(string))
        {
            return Encoding.UTF8.GetString(content);
        }
        if (assetType == typeof(Texture2D))
        {
            return textureFrom(content);
        }
        return content;
    }

    public static byte[] ReadRawFileFromVNetAsset(VNetAssetShareResult asset, string path)
    {
        VNetAssetFile file = findFile(asset, path);
        return file?.FileContentRaw;
    }

    public static Texture2D ReadTexture2DFromVNetAsset(VNetAssetShareResult asset, string path)
    {
        byte[] content = ReadRawFileFromVNetAsset(asset, path);
        return content == null ? null : textureFrom(content);
    }

    private static Texture2D textureFrom(byte[] content)
    {
        Texture2D texture = new Texture2D(2, 2);
        return texture.LoadImage(content) ? texture : null;
    }

    /// <summary>
    /// A path matches a file when it is the file's relative path or ends with it after a separator, so
    /// absolute paths under any local root find their file.
    /// </summary>
    private static VNetAssetFile findFile(VNetAssetShareResult asset, string path)
    {
        if (asset == null || asset.Files == null || path == null)
        {
            return null;
        }
        string wanted = StringHelper.NormalizeSlashes(path).ToLowerInvariant();
        foreach (VNetAssetFile file in asset.Files)
        {
            if (file == null || file.RelativeFilePath == null)
            {
                continue;
            }
            string relative = StringHelper.NormalizeSlashes(file.RelativeFilePath).ToLowerInvariant();
            if (wanted == relative || wanted.EndsWith("/" + relative))
            {
                return file;
            }
        }
        return null;
    }
}
