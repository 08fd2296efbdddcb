/*
 * Runs a simulated share of the currently loaded main model and then loads the result as a scene
 * item. The editor button takes the main model and builds a share request. The request uses the
 * model folder, a relative model file path, a fresh random 32-byte key, GZip compression and AES
 * encryption. The S3 share's FakeDownload turns that request into a result, which is stored in
 * ModelShareResult and passed directly to uploadDone. uploadDone marks the result as fake and
 * hands the new item's metadata to the item config window. Start looks up that window only on
 * desktop platforms with Steam support.
 */
using EditorCools;
using System.IO;
using UnityEngine;

public class VNetModelLoadTest : VNetSingletonMonoBehaviour<VNetModelLoadTest>
{
    private const string LOG_TAG = "[VNetModelLoadTest]";

    public override void NetworkEventCallback(NetworkEventType networkEventType, NetworkEventData networkEventData) { }
    public override void RegisterHandlers() { }
    public override void UnregisterHandlers() { }

    public VNetAssetShareResult ModelShareResult;

    private void Awake()
    {
        // Clears any earlier result before the singleton registers itself.
        ModelShareResult = null;
        InitVNetSingleton(this);
    }

    private VTubeStudioModel vtsModel = null;
    private ItemConfigWindow sceneItemWindow;
    private ItemController sceneItemController;

    private void Start()
    {
        if (PlatformHelper.SupportsSteam && PlatformHelper.IsDesktop)
        {
            sceneItemWindow = FindFirstObjectByType<ItemConfigWindow>();
            sceneItemController = FindFirstObjectByType<ItemController>();
        }
    }

    [Button]
    private void TestLoadCurrentModel()
    {
        vtsModel = VTubeStudioModelLoader.GetMainModel();
        if (vtsModel != null)
            testLoadCurrentModel();
    }

    private void testLoadCurrentModel()
    {
        // Each nested check guards the next dereference, so a model without JSON data or without a
        // model ID does nothing.
        var model = vtsModel;
        if (model != null)
        {
            if (model.ModelJSON != null)
            {
                if (model.ModelJSON.ModelID != null)
                {
                    ulong fakeID = VNetModelLoadTest.SteamID;
                    string modelID = model.ModelJSON.ModelID;

                    string modelName = model.ModelJSON.Name;
                    string folderPath = Path.GetDirectoryName(model.ModelJSON.FilePath);
                    int textureResolution = 0;

                    string fullModelPath = model.ModelJSON.FilePath;
                    // The model file's path relative to its own folder, with slashes normalized,
                    // so the request can name the file inside the shared folder.
                    string relativeFilePath = StringHelper.NormalizeSlashes(IOHelper.MakeRelativePath(folderPath, fullModelPath));

                    // A new 32-byte random key is made on every run and handed to the request
                    // together with the AES encryptor.
                    byte[] pw = CryptoHelper.GetRandomBytesLength32Crypto();

                    // When there is no usable name, two extensions are stripped from the relative
                    // path. For example, "cat.model3.json" becomes "cat.model3" and then "cat".
                    if (modelName == null || StringHelper.IsNullOrEmptyOrWhitespace(modelName))
                        modelName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(relativeFilePath));

                    VNetAssetShareRequest request = new VNetAssetShareRequest(folderPath, modelID, relativeFilePath, modelName, textureResolution, fakeID, pw, VNetAssetType.VTubeStudioModel, new VNetCompressor_GZip(System.IO.Compression.CompressionLevel.Optimal), new VNetEncryptor_AES(), uploadDone);

                    VNetShare_AmazonS3 vns3 = new VNetShare_AmazonS3();
                    VNetAssetShareResult result = vns3.FakeDownload(request);
                    // The result is kept even when it reports failure, so it can be inspected
                    // after the run.
                    ModelShareResult = result;

                    uploadDone(result);
                }
            }
        }
    }

    private void uploadDone(VNetAssetShareResult result)
    {
        Debug.Log($"{LOG_TAG} Fake VNet upload done. Result: {result.Success}. Will try to load.");

        // A failed share stops here, so no item is configured.
        if (!result.Success)
            return;

        result.Fake = true;
        // The item is identified by AssetID, and AssetLoadID fills all three path fields. The
        // flags mark it as a tracked, non-animated Live2D model that was quick-added and not taken
        // from the workshop.
        ItemMetadata metadata = new ItemMetadata()
        {
            ItemName = result.AssetID,
            VNetAsset = result,
            IsVNetModel = true,
            ItemFileNameWithFullPath = result.AssetLoadID,
            ItemFileName = result.AssetLoadID,
            VTubeJSONFullPath = result.AssetLoadID,
            IsAnimated = false,
            Order = 0,
            TrackingModel = true,
            FPS = -1.0,
            IsVideo = false,
            IsModel = true,
            QuickAdded = true,
            WasJustDraggedIn = true,
            LastWriteTime = TimeHelper.CurrentUTC(),
            AssetType = ItemAssetType.Live2D,
            FileSizeBytes = result.SizeBytes,
            FromWorkshop = false
        };
        

        sceneItemWindow.ConfigureItem(metadata);
    }
}
