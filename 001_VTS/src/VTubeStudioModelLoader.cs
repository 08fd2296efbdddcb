using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Finds, loads, unloads and saves the VTS models (.vtube.json beside a .model3.json in the model folder).
/// </summary>
public class VTubeStudioModelLoader : SingletonMonoBehaviour<VTubeStudioModelLoader>
{
    private const string LOG_TAG = "[VTubeStudioModelLoader]";
    public const string VTS_MODEL_EXTENSION = ".vtube.json";

    public UnityEvent<ModelDefinitionJSON> modelLoadStarted;
    public UnityEvent<VTubeStudioModel> modelLoaded;
    public Camera Live2DCamera;

    private static VTubeStudioModel mainModel;
    private static bool loadingMainModel;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public static VTubeStudioModel GetMainModel()
    {
        return mainModel;
    }

    public static bool IsCurrentlyLoadingMainModel()
    {
        return loadingMainModel;
    }

    public static string GenerateModelID()
    {
        return Guid.NewGuid().ToString("N");
    }

    public static string GenerateHotkeyID()
    {
        return Guid.NewGuid().ToString("N");
    }

    public static string GenerateItemSceneID()
    {
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// IDs are made of letters and digits only, at most 64 of them.
    /// </summary>
    public static bool CheckModelIDValid(string modelID)
    {
        return !string.IsNullOrWhiteSpace(modelID) && modelID.Length <= 64 && modelID.All(char.IsLetterOrDigit);
    }

    public void SaveModel(ModelDefinitionJSON model)
    {
        if (writeModelFile(model))
        {
            Debug.Log($"{LOG_TAG} Saved model \"{model.Name}\" to \"{model.FilePath}\".");
        }
    }

    public void SaveModelNoLog(ModelDefinitionJSON model, bool updateUI = false)
    {
        writeModelFile(model);
    }

    public void SaveItemModel(ModelDefinitionJSON model)
    {
        writeModelFile(model);
    }

    private static bool writeModelFile(ModelDefinitionJSON model)
    {
        if (model == null || model.DoNotSave || string.IsNullOrEmpty(model.FilePath))
        {
            return false;
        }

        model.ModelSaveMetadata ??= new ModelSaveMetadata();
        DateTime now = DateTime.Now;
        model.ModelSaveMetadata.LastSavedVTubeStudioVersion = Application.version;
        model.ModelSaveMetadata.LastSavedPlatform = Application.platform.ToString();
        model.ModelSaveMetadata.LastSavedDateUTC = now.ToUniversalTime().ToString("o");
        model.ModelSaveMetadata.LastSavedDateLocalTime = now.ToString("o");
        model.ModelSaveMetadata.LastSavedDateUnixMillisecondTimestamp = new DateTimeOffset(now).ToUnixTimeMilliseconds().ToString();
        model.ModelSaveMetadata.IncrementSaveCount();

        try
        {
            string json = JsonUtility.ToJson(model, true);
            File.WriteAllText(model.FilePath, json);
            model.JSONText = json;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"{LOG_TAG} Failed to save model \"{model.Name}\" to \"{model.FilePath}\": {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Every readable .vtube.json inside a subfolder of the model folder.
    /// </summary>
    public List<ModelDefinitionJSON> FindAllVTSModelFiles()
    {
        List<ModelDefinitionJSON> models = new List<ModelDefinitionJSON>();
        string modelFolder = IOHelper.GetModelFolderPath();
        if (!Directory.Exists(modelFolder))
        {
            return models;
        }

        foreach (string file in Directory.GetFiles(modelFolder, "*" + VTS_MODEL_EXTENSION, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        {
            if (IOHelper.GetLastFolderNameInPath(file).Equals(IOHelper.ModelFolderName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            ModelDefinitionJSON model = readModelFile(file);
            if (model != null)
            {
                models.Add(model);
            }
        }

        return models;
    }

    private static ModelDefinitionJSON readModelFile(string file)
    {
        string text;
        try
        {
            text = File.ReadAllText(file);
        }
        catch (Exception)
        {
            return null;
        }

        ModelDefinitionJSON model = ModelDefinitionJSON.FromJson(text);
        if (model == null)
        {
            Debug.LogWarning($"{LOG_TAG} Could not read model file \"{file}\".");
            return null;
        }

        model.FilePath = file;
        model.ModelFolder = Path.GetDirectoryName(file);
        return model;
    }

    public List<string> GetAllModelNames()
    {
        return FindAllVTSModelFiles().Select(m => Path.GetFileName(m.FilePath)).ToList();
    }

    public bool HasModelWithFileName(string fileName)
    {
        return findModel(fileName) != null;
    }

    private ModelDefinitionJSON findModel(string fileNameOrModelID)
    {
        if (string.IsNullOrWhiteSpace(fileNameOrModelID))
        {
            return null;
        }

        List<ModelDefinitionJSON> all = FindAllVTSModelFiles();
        return all.FirstOrDefault(m => string.Equals(m.ModelID, fileNameOrModelID, StringComparison.Ordinal))
            ?? all.FirstOrDefault(m => string.Equals(Path.GetFileName(m.FilePath), fileNameOrModelID, StringComparison.OrdinalIgnoreCase));
    }

    public ModelLoadRequestResult LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(string fileNameOrModelID, ModelLoadPositionType positionType)
    {
        ModelDefinitionJSON model = findModel(fileNameOrModelID);
        if (model == null)
        {
            return ModelLoadRequestResult.LoadingFailedBecauseModelNotFound;
        }

        if (loadingMainModel)
        {
            return ModelLoadRequestResult.LoadingFailedBecauseConfigWindowsOpen;
        }

        return ModelLoadRequestResult.LoadingStarted;
    }

    public ModelUnloadRequestResult UnloadModelIfPossibleAtThisMoment()
    {
        if (mainModel == null)
        {
            return ModelUnloadRequestResult.UnloadingFailedBecauseNoModelLoaded;
        }

        if (loadingMainModel)
        {
            return ModelUnloadRequestResult.UnloadingFailedBecauseConfigWindowsOpen;
        }

        UnoadModelFast();
        return ModelUnloadRequestResult.UnloadingStarted;
    }

    public void UnoadModel()
    {
        UnoadModelFast();
    }

    public void UnoadModelFast()
    {
        if (mainModel != null)
        {
            Destroy(mainModel.gameObject);
        }

        mainModel = null;
    }

    public static VTubeStudioModel LoadLive2DItem(ModelDefinitionJSON modelJSON, ItemMetadata itemInfo)
    {
        return null;
    }

    public static void UpdateExpressionsForModel(VTubeStudioModel model)
    {
    }

    public static void UpdateAnimationsForModel(VTubeStudioModel model)
    {
    }
}
