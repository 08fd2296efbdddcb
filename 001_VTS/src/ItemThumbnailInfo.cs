/*
 * Parses a thumbnail file path into the item's base file name and the item size encoded after the
 * last "___". It records the thumbnail's last-write time and whether the file exists and is larger
 * than 16 bytes, and it tracks the deletion state used by the thumbnail scan.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using TMPro;

/// <summary>
/// Keeps track of thumbnail metadata
/// </summary>
[Serializable]
public class ItemThumbnailInfo
{
    public const string UNDERSCORE = "___";

    // Variables
    public string FullThumbnailFilePath;
    public string ThumbnailFileName;
    public string BaseFileName;
    public long BaseFileSizeAccordingToThumbnail;
    public bool IsValidFile;
    public bool MarkedForDeletion;
    public bool IsDeleted;
    public DateTime ThumbnailCreationTime;


    public ItemThumbnailInfo(string filePath)
    {
        // With an empty or whitespace path every field keeps its default, including a null
        // BaseFileName.
        if (StringHelper.IsNullOrEmptyOrWhitespace(filePath))
        {
            return;
        }

        FullThumbnailFilePath = filePath;

        ThumbnailFileName = Path.GetFileName(filePath);
        string thumbnailFileName = Path.GetFileNameWithoutExtension(filePath);
        // Uses the last separator, so "my___hat.png___2048" splits into base "my___hat.png" and
        // size 2048.
        int lastIndex = thumbnailFileName.LastIndexOf(UNDERSCORE);
        if (lastIndex == -1)
        {
            // A file with no size suffix keeps -1, which never equals a real item size, so its
            // thumbnail gets regenerated.
            BaseFileName = thumbnailFileName; // Assume no size information to be part of file name
            BaseFileSizeAccordingToThumbnail = -1;
        }
        else
        {
            BaseFileName = thumbnailFileName.Substring(0, lastIndex);
            string fileSizeString = thumbnailFileName.Substring(lastIndex + UNDERSCORE.Length);
            BaseFileSizeAccordingToThumbnail = -1;

            // TryParse writes 0 on failure, so an unparsable suffix such as "abc" leaves the size
            // at 0 rather than -1.
            long.TryParse(fileSizeString, out BaseFileSizeAccordingToThumbnail);
        }

        FileInfo info = new FileInfo(filePath);
        ThumbnailCreationTime = info.LastWriteTime;
        long fileSize = info.Exists ? info.Length : 0;

        IsValidFile = info.Exists && fileSize > 16;
    }

    public void DeleteFile()
    {
        if (StringHelper.IsNotNullOrEmpty(FullThumbnailFilePath) && !IsDeleted)
        {
            IOHelper.DeleteIfExists(FullThumbnailFilePath);
        }
        // Set even when there is no path, so calling again does nothing.
        IsDeleted = true;
    }
}
