// The start's core objects, created in the order the engine's first scene creates them.
using UnityEngine;

public static partial class Program
{
    const string EmptyManifest = "{\"folders\":[],\"files\":[]}";

    static partial void StartCore()
    {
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

    static partial void StartCoreLate()
    {
        Create<InitialVTSModelCreator>();
    }
}
