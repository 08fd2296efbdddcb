/*
 * Builds small square PNG thumbnails for item images on desktop platforms and keeps each one three
 * ways: as a file in the thumbnail folder, as a base64 string, and as a texture in a cache with a
 * size limit. Start reads the cache size, schedules a poll of a flag that a FileSystemWatcher on
 * the items folder sets, and starts the scan coroutine. The scan matches existing thumbnail files
 * to items by name and by the item size encoded in the file name. It reuses thumbnails that still
 * match, renders missing or stale ones through a square-fit material, and reads each one back from
 * the GPU. OnCompleteReadback writes and registers each rendered thumbnail, and the scan then
 * deletes files that no item claimed. thumbnailScanOngoing prevents overlapping scans and is only
 * cleared two seconds after a scan ends. CreateWorkshopPreviewForItemBlocking separately composes
 * a 512x512 JPG preview over a background texture.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using TMPro;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Events;

public class ItemThumbnailCreator : MonoBehaviour
{
    private const string LOG_TAG = "[ItemThumbnailCreator]";

    public Material SquareFitShaderMaterial;
    public Material SquareFitShaderMaterialWorkshop;
    public Material AlphaBlendMaterial;
    public Texture WorkshopPreviewBackgroundTexture;

    /// <summary>
    /// Persistent readback buffers, one per rendered thumbnail; they stay allocated until cleanup
    /// because the GPU readback writes into them after the request call returns.
    /// </summary>
    public List<NativeArray<byte>> NativeArrays = new List<NativeArray<byte>>();
    /// <summary>
    /// Lets OnCompleteReadback find which item a finished request belongs to, so it can build the
    /// file name from that item's name and size.
    /// </summary>
    public Dictionary<AsyncGPUReadbackRequest, ItemMetadata> AsyncRequestItems = new Dictionary<AsyncGPUReadbackRequest, ItemMetadata>();
    /// <summary>
    /// Keyed by the base item file name parsed from each thumbnail file name; filled at the start
    /// of every scan and emptied by cleanup at its end.
    /// </summary>
    public Dictionary<string, ItemThumbnailInfo> thumbnailMetadata = new Dictionary<string, ItemThumbnailInfo>();

    public const int THUMB_CACHE_SIZE_DEFAULT = 1024;
    /// <summary>
    /// Start accepts 0 to 2048 and otherwise resets this to 1024; with 0 no textures are cached,
    /// but base64 strings are still stored.
    /// </summary>
    private int thumbnailCacheSize = THUMB_CACHE_SIZE_DEFAULT; // Feels okay-ish with 100 items that have thumbnails, 50 takes a bit of time

    public const int STEAM_PREVIEW_PIXEL_SIZE = 512;
    /// <summary>
    /// Edge length of thumbnails in pixels; at 128 each readback buffer is 128*128*4 = 65536 bytes.
    /// </summary>
    private int targetSize = 128;
    private string thumbnailFolder;

    /// <summary>
    /// Taken from whichever render texture is created first, thumbnail or workshop preview, and
    /// then used by both the PNG and the JPG encoders.
    /// </summary>
    private GraphicsFormat graphicsFormat;

    private bool thumbnailScanOngoing;

    /// <summary>
    /// Holds every registered thumbnail with no size limit, unlike textureCache.
    /// </summary>
    private Dictionary<string, string> thumbnailsBase64 = new Dictionary<string, string>();

    /// <summary>
    /// Decoded textures, at most thumbnailCacheSize entries; an entry is destroyed when it is
    /// replaced and in OnDestroy.
    /// </summary>
    private Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();

    public UnityEvent<string> ItemFileChangedEvent = new UnityEvent<string>();

    private FileSystemWatcher fileSystemWatcher;
    private bool hasSetWatcher = false;
    /// <summary>
    /// Volatile because FileSystemWatcher raises its events on a worker thread, while
    /// fileSystemCheckLoop reads the flag on Unity's main thread.
    /// </summary>
    private volatile bool fileSystemChangeDetected = false;
    private FileSystemEventHandler fileSystemEventHandler;

    /// <summary>
    /// Cleared in OnDestroy so that a running scan stops between items and skips the deletion pass.
    /// </summary>
    private bool appRunning = true;

    void Start()
    {
        thumbnailFolder = IOHelper.GetItemThumbnailFolderPath();

        bool isDesktop = PlatformHelper.IsDesktop;

        thumbnailCacheSize = ConfigManager.GetInt(ConfigManager.C_ITEM_THUMBNAIL_TEXTURE_CACHE_SIZE, THUMB_CACHE_SIZE_DEFAULT);
        // For example, a configured 5000 logs an error and falls back to 1024.
        if (thumbnailCacheSize < 0 || thumbnailCacheSize > 1024 * 2)
        {
            Debug.LogError($"{LOG_TAG} Invalid value for thumbnail texture cache size: " +
                $"\"{thumbnailCacheSize}\". " +
                $"Resetting to default value \"{THUMB_CACHE_SIZE_DEFAULT}\".");
            thumbnailCacheSize = THUMB_CACHE_SIZE_DEFAULT;
        }
        else
        {
            Debug.Log($"{LOG_TAG} Thumbnail texture cache size: {thumbnailCacheSize} texture{thumbnailCacheSize.Plural()}. " +
                $"Thumbnail resolution is {targetSize}x{targetSize} pixel.");
        }


        if (isDesktop)
        {
            // First check after 2 seconds, then every 0.41 seconds.
            InvokeRepeating("fileSystemCheckLoop", 2, 0.41f);
        }


        RunThumbnailScanIfNotOngoing();
    }

    private void fileSystemCheckLoop()
    {
        if (fileSystemChangeDetected)
        {
            // Cleared before the scan is requested; if a scan is still running, that request is
            // only logged.
            fileSystemChangeDetected = false;
            Debug.Log($"{LOG_TAG} Detected file changes in \"Items\" folder.");
            RunThumbnailScanIfNotOngoing();
        }
    }

    /// <summary>
    /// Desktop only. The watcher is created on the first call and lives until OnDestroy, and only
    /// Changed, Created and Deleted are subscribed.
    /// </summary>
    public void RunThumbnailScanIfNotOngoing()
    {
        if (PlatformHelper.IsDesktop)
        {
            if (!thumbnailScanOngoing)
            {
                thumbnailScanOngoing = true;
                IOHelper.CreateFolderIfItDoesntExist(thumbnailFolder);
                StartCoroutine(doThumbnailScan());
            }
            else
            {
                Debug.Log($"{LOG_TAG} Not starting thumbnail scan because scan is still ongoing.");
            }


            if (!hasSetWatcher)
            {
                hasSetWatcher = true;
                fileSystemWatcher = new FileSystemWatcher(IOHelper.GetItemFolderPath());

                fileSystemWatcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastAccess | NotifyFilters.LastWrite;

                // Add event handlers.
                fileSystemEventHandler = new FileSystemEventHandler(fileInItemsFolderChanged);
                fileSystemWatcher.Changed += fileSystemEventHandler;
                fileSystemWatcher.Created += fileSystemEventHandler;
                fileSystemWatcher.Deleted += fileSystemEventHandler;
                fileSystemWatcher.EnableRaisingEvents = true;
            }

        }


    }

    // Define the event handler.
    private void fileInItemsFolderChanged(System.Object sender, FileSystemEventArgs e)
    {
        // Runs on the watcher's thread, so it touches no Unity API and only sets the flag for the
        // main-thread poll.
        fileSystemChangeDetected = true;
    }

    /// <summary>
    /// A coroutine on the main thread: it waits 0.5 s, loads metadata from existing PNGs, then
    /// renders one item at a time and waits for each readback before the next, deletes unclaimed
    /// files, and frees buffers.
    /// </summary>
    private IEnumerator doThumbnailScan()
    {
        // Jumping to thumb_scan_end still waits on readbacks and schedules
        // thumbnailScanDoneDelayed, so the ongoing flag is released.
        if (!appRunning) { goto thumb_scan_end; }

        Debug.Log($"{LOG_TAG} Starting asynchronous item thumbnail scan.");
        yield return new WaitForSeconds(.5f);

        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();

        int itemsDeleted = 0;
        int itemsCreated = 0;

        List<ItemMetadata> items = GameObject.FindFirstObjectByType<ItemController>().FindAvailableItems();

        WebpConvert.Instance().ConvertWebPsInItemsFolder();

        string[] thumbnails = IOHelper.GetFilesWithExtensionInFolder(thumbnailFolder, "png");
        // Every existing PNG starts marked for deletion; only a match to a current item clears the
        // mark. For two files with the same base name, such as "hat.png___2048.png" and
        // "hat.png___4096.png", whichever is listed second is deleted at once.
        for (int i = 0; i < thumbnails.Length; i++)
        {
            ItemThumbnailInfo info = new ItemThumbnailInfo(thumbnails[i]);
            info.MarkedForDeletion = true;

            if (!thumbnailMetadata.ContainsKey(info.BaseFileName))
            {
                thumbnailMetadata.Add(info.BaseFileName, info);
            }
            else
            {
                itemsDeleted++;
                info.DeleteFile();
            }
        }


        foreach (ItemMetadata item in items)
        {
            if (!appRunning) { break; }


            // The temporary SceneItem exists only so LoadSpriteManual can run with this item's
            // info; every path through the loop destroys it.
            GameObject tempItemObject = new GameObject("TempItemObject_Thumbnail_" + TimeHelper.UnixTimestampMilliseconds());
            tempItemObject.transform.SetParent(this.gameObject.transform);

            SceneItem vtsItem = tempItemObject.AddComponent<SceneItem>();
            vtsItem.ItemInfo = item;
            // Lookup by ItemFileName works because OnCompleteReadback names files
            // "{ItemFileName}___{FileSizeBytes}.png", which ItemThumbnailInfo parses back into
            // BaseFileName.
            bool hadMetadata = thumbnailMetadata.TryGetValue(vtsItem.ItemInfo.ItemFileName, out ItemThumbnailInfo data);

           

            // Metadata said item may have changed
            if ((hadMetadata && vtsItem.ItemInfo.LastWriteTime > data.ThumbnailCreationTime)

                // Metadata said the file size changed
                || (hadMetadata && data.BaseFileSizeAccordingToThumbnail != item.FileSizeBytes))
            {
                
            }
            else if (hadMetadata && data.BaseFileSizeAccordingToThumbnail == item.FileSizeBytes)
            {
                // WE CAN SKIP THE ITEM (We know it is OKAY - both datestamp AND filesize match up!)

                data.MarkedForDeletion = false;
                // Reads the existing PNG from disk into base64 and the texture cache.
                registerThumbnail(item.ItemFileName, data);
                Destroy(tempItemObject);
                continue;
            }

            // File size mentioned in metadata does not match -> mark data for deletion.
            if (hadMetadata)
            {
                // If only the timestamp changed, the new file gets the same name and overwrites
                // the old one, so deleting the old one later would remove the fresh thumbnail. A
                // size change gives a new name, so the old file must go.
                data.MarkedForDeletion = (data.BaseFileSizeAccordingToThumbnail != item.FileSizeBytes);
            }


            Texture2D texture = vtsItem.LoadSpriteManual();
            // When the sprite can't be loaded, the item is skipped; any stale metadata keeps the
            // mark set above and is handled in the final deletion pass.
            if (texture == null) { Destroy(tempItemObject); continue; }

            texture.wrapMode = TextureWrapMode.Clamp;

            // For example, a 300x150 image gives an aspect of 2.0 for the square-fit material.
            float aspect = ((float)texture.width / (float)texture.height);
            SquareFitShaderMaterial.SetFloat("_Aspect", aspect);
            SquareFitShaderMaterial.SetFloat("_Fit", 1);

            RenderTexture renderTex = new RenderTexture(targetSize, targetSize, 0, RenderTextureFormat.ARGB32);
            renderTex.wrapMode = TextureWrapMode.Clamp;

            Graphics.Blit(texture, renderTex, SquareFitShaderMaterial);
            // The source is no longer needed once its image has been blitted into renderTex.
            Destroy(texture);

            if (graphicsFormat == GraphicsFormat.None)
            {
                graphicsFormat = renderTex.graphicsFormat;
            }

            // Four bytes per pixel match the ARGB32 render texture.
            NativeArray<byte> arr = new NativeArray<byte>(targetSize * targetSize * 4, Allocator.Persistent);
            NativeArrays.Add(arr);

            AsyncGPUReadbackRequest request = AsyncGPUReadback.RequestIntoNativeArray(ref arr, renderTex, 0, OnCompleteReadback);
            AsyncRequestItems.Add(request, item);


            // Polling done every 0.1 s keeps at most one thumbnail readback pending at a time.
            while (!request.done)
            {
                yield return new WaitForSeconds(.1f);
            }

            yield return new WaitForSeconds(.01f);
            yield return new WaitForEndOfFrame();

            Destroy(tempItemObject);
            Destroy(renderTex);
            itemsCreated++;


            // Removes the old file whose name carried the previous size; the new file has already
            // been written under the new size.
            if (data != null && data.MarkedForDeletion)
            {
                data.DeleteFile();
            }


            // Tells listeners that this item's thumbnail was regenerated, passing the item's full
            // path.
            if (ItemFileChangedEvent != null)
            {
                ItemFileChangedEvent.Invoke(item.ItemFileNameWithFullPath);
            }

            
        }




        // Waits for any outstanding readback before the deletion pass.
        AsyncGPUReadback.WaitAllRequests();

        // On shutdown, deletion and the summary log are skipped.
        if (!appRunning) { goto thumb_scan_late_end; }


        // Wait a bit before file operations to "save" time at the beginning of thumbnail scan.
        yield return new WaitForSeconds(.5f);

        // Deletes thumbnails that no current item claimed, plus those whose item size changed;
        // DeleteFile skips files it has already deleted.
        foreach (KeyValuePair<string, ItemThumbnailInfo> kvp in thumbnailMetadata)
        {
            if (kvp.Value != null && kvp.Value.MarkedForDeletion)
            {
                kvp.Value.DeleteFile();
                itemsDeleted++;
            }
         }

        // All items now have a thumbnail, so no need to store the raw data in memory
        cleanup();

        timer.Stop();
        // Milliseconds converted to seconds, e.g. 3456 ms gives "3.46".
        float elapsedTimeInSeconds = (float)(timer.ElapsedMilliseconds / 1000.0f);
        string elapsedTimeString = elapsedTimeInSeconds.ToString("0.00");

        Debug.Log($"{LOG_TAG} Item thumbnail scan done. " +
            $"Created {itemsCreated} new thumbnail{itemsCreated.Plural()} " +
            $"and deleted {itemsDeleted} old thumbnail{itemsDeleted.Plural()} " +
            $"in {elapsedTimeString} seconds.");

        thumb_scan_late_end:
        timer = null;


        thumb_scan_end:

        AsyncGPUReadback.WaitAllRequests();

        // The two-second delay means calls in that window, including those from the file watcher
        // poll, are refused as "still ongoing".
        Invoke(nameof(thumbnailScanDoneDelayed), 2);
    }

    private void thumbnailScanDoneDelayed()
    {
        thumbnailScanOngoing = false;
    }

    /// <summary>
    /// Readback errors are dropped silently, so that item simply gets no new thumbnail. For
    /// example, an item "hat.png" of 2048 bytes is written as "hat.png___2048.png".
    /// </summary>
    void OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        if (request.hasError)
        {
            return;
        }

        if (!AsyncRequestItems.TryGetValue(request, out ItemMetadata item))
        {
            Debug.LogError($"{LOG_TAG} Unknown AsyncGPUReadbackRequest ID for created thumbnail.");
            return;
        }

        // Encodes with the captured graphicsFormat, so this relies on a render texture having set
        // it before the callback runs.
        NativeArray<byte> array = ImageConversion.EncodeNativeArrayToPNG<byte>(request.GetData<byte>(), graphicsFormat, (uint)targetSize, (uint)targetSize);


        byte[] bytes = array.ToArray();

        IOHelper.CreateFolderIfItDoesntExist(thumbnailFolder);

        string newFileName = $"{item.ItemFileName}___{item.FileSizeBytes}.png";
        File.WriteAllBytes(Path.Combine(thumbnailFolder, newFileName), bytes);

        string base64 = System.Convert.ToBase64String(bytes);
        registerThumbnail(item.ItemFileName, null, base64);
    }

    /// <summary>
    /// Has two modes. With thumbnailInfo, the PNG is read from disk only if the item is not yet
    /// registered; with an existing key nothing changes, because thumbnailString stays null. With
    /// thumbnailString, coming from a readback, the entry is always replaced and its cached texture
    /// rebuilt.
    /// </summary>
    private void registerThumbnail(string itemName, ItemThumbnailInfo thumbnailInfo = null, string thumbnailString = null)
    {
        bool containsKey = thumbnailsBase64.ContainsKey(itemName);
        
        if (thumbnailInfo != null && !containsKey)
        {
            byte[] raw = IOHelper.ReadRawFile(thumbnailInfo.FullThumbnailFilePath);

            if (raw != null)
            {
                thumbnailString = System.Convert.ToBase64String(raw);
            }
        }

        if (thumbnailString != null)
        {
            if (containsKey)
            {
                thumbnailsBase64[itemName] = thumbnailString;
            }
            else
            {
                thumbnailsBase64.Add(itemName, thumbnailString);
            }

            // If there was thumbnail cached, re-cache it.
            if (textureCache.TryGetValue(itemName, out Texture2D texture))
            {
                Destroy(texture);
                textureCache.Remove(itemName);
            }

            // If space in cache, cache out new thumbnail.
            if (textureCache.Count < thumbnailCacheSize)
            {
                Texture2D newTexture = TextureHelper.TextureFromStringOrNull(thumbnailString);
                if (newTexture != null)
                {
                    newTexture.wrapMode = TextureWrapMode.Clamp;
                    textureCache.Add(itemName, newTexture);
                }
            }

        }
    }

    public string GetItemThumbnailBase64(string itemName)
    {
        if (thumbnailsBase64.TryGetValue(itemName, out string thumbnail))
        {
            return thumbnail;
        }
        return null;
    }

    /// <summary>
    /// Returns null for items not in the cache even when GetItemThumbnailBase64 has data for them.
    /// </summary>
    public Texture2D GetItemThumbnailCached(string itemName)
    {
        if (textureCache.TryGetValue(itemName, out Texture2D thumb))
        {
            return thumb;
        }

        return null;
    }

    /// <summary>
    /// Desktop only. It stops any running scan, frees readback buffers, unhooks and disposes the
    /// watcher, and destroys cached textures.
    /// </summary>
    private void OnDestroy()
    {
        if (PlatformHelper.IsDesktop)
        {
            appRunning = false;
            cleanup();

            if (fileSystemWatcher != null && fileSystemWatcher.EnableRaisingEvents)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Changed -= fileSystemEventHandler;
                fileSystemWatcher.Created -= fileSystemEventHandler;
                fileSystemWatcher.Deleted -= fileSystemEventHandler;

                fileSystemWatcher.Dispose();
            }

            if (textureCache != null && textureCache.Count > 0)
            {
                foreach (Texture2D value in textureCache.Values)
                {
                    Destroy(value);
                }
            }

            textureCache.Clear();
        }
    }

    /// <summary>
    /// Iterates over a copy because the loop removes items from the list it walks. Clearing
    /// thumbnailMetadata makes the next scan rebuild it from disk.
    /// </summary>
    private void cleanup()
    {
        foreach (NativeArray<byte> arr in NativeArrays.ToArray())
        {
            NativeArrays.Remove(arr);
            if (arr.IsCreated)
            {
                arr.Dispose();
            }
        }
        AsyncRequestItems.Clear();
        NativeArrays.Clear();

        thumbnailMetadata.Clear();
    }

    /// <summary>
    /// Feed the item preview image to Steam. 512x512 square jpg file
    /// </summary>
    public string CreateWorkshopPreviewForItemBlocking(SceneItem vtsItem)
    {
        // Blocks until the readback finishes. It returns null only when the sprite can't be
        // loaded; otherwise it returns the path that OnSteamPreviewDoneCallback writes the JPG to.
        string previewFilePath = WorkshopHelper.GetAutoGeneratedVTSItemPreviewFilePath();

        // Removed first so a previous preview is not left at the returned path.
        IOHelper.DeleteIfExists(previewFilePath);

        Texture2D texture = vtsItem.LoadSpriteManual();

        if (texture == null) { return null; }

        texture.wrapMode = TextureWrapMode.Clamp;

        float aspect = texture.width / (float)texture.height;
        SquareFitShaderMaterialWorkshop.SetFloat("_Aspect", aspect);
        SquareFitShaderMaterialWorkshop.SetFloat("_Fit", 1);

        RenderTexture backgroundTexture = new RenderTexture(STEAM_PREVIEW_PIXEL_SIZE, STEAM_PREVIEW_PIXEL_SIZE, 0, RenderTextureFormat.ARGB32);
        backgroundTexture.wrapMode = TextureWrapMode.Clamp;

        RenderTexture renderTex = new RenderTexture(STEAM_PREVIEW_PIXEL_SIZE, STEAM_PREVIEW_PIXEL_SIZE, 0, RenderTextureFormat.ARGB32);
        renderTex.wrapMode = TextureWrapMode.Clamp;

        RenderTexture mergedTexture = new RenderTexture(STEAM_PREVIEW_PIXEL_SIZE, STEAM_PREVIEW_PIXEL_SIZE, 0, RenderTextureFormat.ARGB32);
        mergedTexture.wrapMode = TextureWrapMode.Clamp;

        Graphics.Blit(WorkshopPreviewBackgroundTexture, backgroundTexture);
        Graphics.Blit(texture, renderTex, SquareFitShaderMaterialWorkshop);
        // The background is copied into the target, then the fitted item is drawn over it with the
        // alpha blend material.
        Graphics.Blit(backgroundTexture, mergedTexture);
        Graphics.Blit(renderTex, mergedTexture, AlphaBlendMaterial); // Merge the background and thumbnail texture

        if (graphicsFormat == GraphicsFormat.None)
        {
            graphicsFormat = mergedTexture.graphicsFormat;
        }

        // 512*512*4 = 1,048,576 bytes.
        NativeArray<byte> array = new NativeArray<byte>(STEAM_PREVIEW_PIXEL_SIZE * STEAM_PREVIEW_PIXEL_SIZE * 4, Allocator.Persistent);

        AsyncGPUReadback.RequestIntoNativeArray(ref array, mergedTexture, 0, OnSteamPreviewDoneCallback);
        AsyncGPUReadback.WaitAllRequests();

        Destroy(backgroundTexture);
        Destroy(renderTex);
        Destroy(mergedTexture);

        // Safe to dispose only because WaitAllRequests above has completed the readback.
        if (array.IsCreated)
        {
            array.Dispose();
        }

        return previewFilePath;
    }

    private void OnSteamPreviewDoneCallback(AsyncGPUReadbackRequest request)
    {
        if (request.hasError)
        {
            return;
        }

        // JPG quality on the encoder's 0 to 100 scale.
        int jpgQuality = 95;

        NativeArray<byte> array = ImageConversion.EncodeNativeArrayToJPG<byte>(request.GetData<byte>(), graphicsFormat, STEAM_PREVIEW_PIXEL_SIZE, STEAM_PREVIEW_PIXEL_SIZE, quality: jpgQuality);


        byte[] bytes = array.ToArray();

        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetWorkshopPreviewsFolderPath());
        // Writes to the same path that CreateWorkshopPreviewForItemBlocking returns.
        File.WriteAllBytes(WorkshopHelper.GetAutoGeneratedVTSItemPreviewFilePath(), bytes);

    }
}
