// The start's core objects, created in the order the engine's first scene creates them, after the data folder's
// layout (the folders the engine's streaming-assets folder ships, empty here).
using System.IO;
using UnityEngine;

public static partial class Program
{
    const string EmptyManifest = "{\"folders\":[],\"files\":[]}";

    static partial void StartCore()
    {
        Directory.CreateDirectory(IOHelper.GetModelFolderPath());
        Directory.CreateDirectory(IOHelper.GetItemFolderPath());
        Directory.CreateDirectory(IOHelper.GetBackgroundFolderPath());
        Create<Logger>();
        Create<ConfigManager>();
        Create<FileBasedPrefsQuitListener>();
        Create<LogFinalizer>();
        // The drag-and-drop hook of the second part; it only hooks into a browser build (WebGL).
        Melrirex.Utility.UniDragAndDrop.Initialize();
        // The bundled manifests: this build ships no starter files and lists no leftovers to remove.
        GameObject copyObject = new GameObject(nameof(InitialFileCopy));
        copyObject.SetActive(false);
        InitialFileCopy copy = copyObject.AddComponent<InitialFileCopy>();
        copy.fileCopyManifest = new TextAsset(EmptyManifest);
        copy.fileDeleteManifest = new TextAsset(EmptyManifest);
        copy.deleteOnceOnAndroidFiles = new TextAsset(EmptyManifest);
        copyObject.SetActive(true);
        Log("started InitialFileCopy");
    }

    // The model selection loads the remembered model in its Start, so it comes after the hotkey manager, whose Start
    // readies what the loaded model's hotkeys go into.
    static partial void StartCoreLate()
    {
        Create<InitialVTSModelCreator>();
        StartModelSelection();
    }
}
