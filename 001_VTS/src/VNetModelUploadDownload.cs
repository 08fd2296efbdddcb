using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Shares the user's loaded model with the collab session: uploads its folder (compressed, encrypted)
/// and tells MessageHandler_ModelChanged when the upload is done.
/// </summary>
public class VNetModelUploadDownload : SingletonMonoBehaviour<VNetModelUploadDownload>
{
    private void Awake()
    {
        InitializeSingleton(this);
    }

    public bool UploadModel(VTubeStudioModel model)
    {
        CollabState collabState = CollabState.Instance();
        if (model == null || model.ModelJSON == null || model.ModelJSON.FilePath == null || collabState == null)
        {
            return false;
        }

        string folderPath = Path.GetDirectoryName(model.ModelJSON.FilePath);
        string relativeFilePath = StringHelper.NormalizeSlashes(IOHelper.MakeRelativePath(folderPath, model.ModelJSON.FilePath));
        string modelName = StringHelper.IsNullOrEmptyOrWhitespace(model.ModelJSON.Name)
            ? Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(relativeFilePath))
            : model.ModelJSON.Name;

        Debug.Log($"{VNetID.LOG_ID} Uploading model \"{modelName}\" for the collab session.");
        VNetAssetShareRequest request = new VNetAssetShareRequest(folderPath, model.ModelJSON.ModelID, relativeFilePath, modelName,
            collabState.GetLocalUserRegionID(), collabState.GetOwnSteamID(), collabState.GetSessionID(), VNetAssetType.VTubeStudioModel,
            new VNetCompressor_GZip(CompressionLevel.Optimal), new VNetEncryptor_AES(), MessageHandler_ModelChanged.Instance().ModelUploadDone);
        return new VNetShare_AmazonS3().Upload(request);
    }
}
