using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using Live2D.Cubism.Framework.MotionFade;
using Live2D.Cubism.Framework.Physics;
using Live2D.Cubism.Framework.Raycasting;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Finds, loads, unloads and saves the VTS models (.vtube.json beside a .model3.json in the model folder).
/// Loading reads the Live2D model through Live2DModelLoader and builds the VTubeStudioModel with its mixers.
/// </summary>
public class VTubeStudioModelLoader : SingletonMonoBehaviour<VTubeStudioModelLoader>
{
    private const string LOG_TAG = "[VTubeStudioModelLoader]";
    public const string VTS_MODEL_EXTENSION = ".vtube.json";

    public UnityEvent<ModelDefinitionJSON> modelLoadStarted;
    public UnityEvent<VTubeStudioModel> modelLoaded;
    public UnityEvent<VTubeStudioModel> modelUnloaded;
    public UnityEvent<long, ModelDefinitionJSON, string> modelSaved;
    public Camera Live2DCamera;
    public Live2DModelAnimator ModelAnimator;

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
    /// IDs are made of letters, digits, '-' and '_', at most 64 of them.
    /// </summary>
    public static bool CheckModelIDValid(string modelID)
    {
        return !string.IsNullOrWhiteSpace(modelID) && modelID.Length <= 64 && modelID.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_');
    }

    #region Saving

    public void SaveModel(ModelDefinitionJSON model)
    {
        if (writeModelFile(model))
        {
            Debug.Log($"{LOG_TAG} Saved model \"{model.Name}\" to \"{model.FilePath}\".");
            modelSaved?.Invoke(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), model, model.JSONText);
        }
    }

    public void SaveModelNoLog(ModelDefinitionJSON model, bool updateUI = false)
    {
        if (writeModelFile(model))
        {
            modelSaved?.Invoke(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), model, model.JSONText);
        }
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

    #endregion

    #region Finding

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

    #endregion

    #region Loading and unloading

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

        LoadModel(model, positionType);
        return ModelLoadRequestResult.LoadingStarted;
    }

    /// <summary>
    /// Joined to the model selection's modelSelectedEvent.
    /// </summary>
    public void LoadModel(ModelDefinitionJSON model)
    {
        LoadModel(model, ModelLoadPositionType.LoadAtPreviousPositionForThisModel);
    }

    /// <summary>
    /// Unloads the main model and loads the given one in its place. On failure no main model is left.
    /// </summary>
    public VTubeStudioModel LoadModel(ModelDefinitionJSON model, ModelLoadPositionType positionType)
    {
        if (model == null || loadingMainModel)
        {
            return null;
        }

        loadingMainModel = true;

        Debug.Log($"{LOG_TAG} Loading model \"{model.Name}\" from \"{model.FilePath}\".");
        PlayerPrefs.SetString(IOHelper.LOADING_MODEL_PP_KEY, model.Name ?? string.Empty);
        PlayerPrefs.SetString(IOHelper.LOADING_FILE_PP_KEY_MODEL, model.FileReferences?.Model ?? string.Empty);
        PlayerPrefs.Save();

        modelLoadStarted?.Invoke(model);
        UnoadModelFast();
        if (ModelAnimator != null)
        {
            ModelAnimator.NewMainModelLoadStarted();
        }

        VTubeStudioModel vtsModel = null;
        try
        {
            vtsModel = buildModel(model, VTubeStudioModelType.MainModel, null);
        }
        finally
        {
            PlayerPrefs.DeleteKey(IOHelper.LOADING_MODEL_PP_KEY);
            PlayerPrefs.DeleteKey(IOHelper.LOADING_FILE_PP_KEY_MODEL);
            PlayerPrefs.Save();
            loadingMainModel = false;
        }

        if (vtsModel == null)
        {
            return null;
        }

        // The main model sits under the TransformController's object, which moves, scales and turns it and restores
        // its saved position.
        Transform t = vtsModel.transform;
        t.SetParent(TransformController.Instance.transform, false);

        vtsModel.InitialPosition = t.localPosition;
        vtsModel.CurrentPosition = t.localPosition;
        mainModel = vtsModel;
        vtsModel.ExpressionMixer.LoadPreviouslyActiveExpressions(vtsModel, false);
        SaveModelNoLog(model);
        ModelHistoryTracker.ModelLoadedTrackNow(vtsModel, false);
        Debug.Log($"{LOG_TAG} Loaded model \"{model.Name}\" with {vtsModel.Live2DModel.Parameters.Length} parameters.");
        modelLoaded?.Invoke(vtsModel);
        return vtsModel;
    }

    public static VTubeStudioModel LoadLive2DItem(ModelDefinitionJSON modelJSON, ItemMetadata itemInfo)
    {
        return buildModel(modelJSON, VTubeStudioModelType.ItemModel, itemInfo);
    }

    private static VTubeStudioModel buildModel(ModelDefinitionJSON json, VTubeStudioModelType type, ItemMetadata itemInfo)
    {
        string folder = Path.GetDirectoryName(json.FilePath);
        string model3Path = Path.Combine(folder, json.FileReferences?.Model ?? string.Empty);
        Live2DModelLoadResult result = Live2DModelLoader.LoadCubismModelFromModel3Json(model3Path, itemInfo?.VNetAsset);
        if (result.result != Live2DModelLoadResult.Live2DModelLoadResultState.Success || result.model == null)
        {
            Debug.LogError($"{LOG_TAG} Failed to load model \"{json.Name}\": {result.result}. Missing files: {string.Join(", ", result.missingFiles)}. Missing folders: {string.Join(", ", result.missingFolders)}.");
            return null;
        }

        json.ModelFolder = folder;
        json.ItemSettings ??= new Live2DItemSettings();
        json.ItemSettings.ItemInfo = itemInfo;
        json.GeneralSettings ??= new GeneralSettings();
        json.PhysicsSettings ??= new PhysicsSettings();
        json.ModelPositionMovement ??= new ModelPositionMovement();
        json.ParameterSettings ??= new List<ParameterSetting>();
        json.PhysicsCustomizationSettings ??= new PhysicsCustomizationSettings();
        json.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup ??= new List<StringFloatTuple>();
        json.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup ??= new List<StringFloatTuple>();
        json.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup ??= new List<StringFloatTuple>();
        json.SavedActiveExpressions ??= new List<string>();
        json.ParameterCustomization ??= new ParameterDetails();
        json.ParameterCustomization.ParametersExcludedFromVNetSmoothing ??= new List<string>();
        json.Hotkeys ??= new List<HotkeyEntry>();
        json.ArtMeshDetails ??= new ArtMeshDetails();
        json.ArtMeshDetails.ModelArtMeshGroups ??= new List<ArtMeshGroup>();
        json.FolderInfo ??= new FolderInfo();
        json.FolderInfo.HotkeyFolders ??= new List<Folder>();
        json.FolderInfo.ConfigItemFolders ??= new List<Folder>();

        CubismModel live2DModel = result.model;
        GameObject go = live2DModel.gameObject;
        go.AddComponent<CubismRaycaster>();
        foreach (CubismDrawable drawable in live2DModel.Drawables)
        {
            drawable.gameObject.AddComponent<CubismRaycastable>().enabled = false;
        }

        // The model's own components come before VTubeStudioModel, so that its fields of these types find them
        // instead of new blank objects being made for them.
        ModelParamStateController paramStateController = go.AddComponent<ModelParamStateController>();
        Live2DAnimationMixer animationMixer = go.AddComponent<Live2DAnimationMixer>();
        Live2DExpressionMixer expressionMixer = go.AddComponent<Live2DExpressionMixer>();
        VTubeStudioModel vtsModel = go.AddComponent<VTubeStudioModel>();
        vtsModel.ModelType = type;
        vtsModel.ModelJSON = json;
        vtsModel.Live2DModel = live2DModel;
        vtsModel.Live2DModelJson = result.json;
        vtsModel.ValidPhysicsFile = result.validPhysicsFile;
        vtsModel.BiggestTextureLength = result.biggestTextureLength;
        vtsModel.ExpressionFolderPath = folder;
        vtsModel.AnimationFolderPath = folder;
        vtsModel.ModelDistanceScaleTransform = go.transform;
        vtsModel.ModelRaycastCamera = Instance() != null ? Instance().Live2DCamera : null;
        vtsModel.ModelAnimator = Instance() != null ? Instance().ModelAnimator : FindFirstObjectByType<Live2DModelAnimator>();

        vtsModel.NamedParams = new Dictionary<string, CubismParameter>();
        vtsModel.IndexedParameters = new Dictionary<string, int>();
        for (int i = 0; i < live2DModel.Parameters.Length; i++)
        {
            vtsModel.NamedParams[live2DModel.Parameters[i].Id] = live2DModel.Parameters[i];
            vtsModel.IndexedParameters[live2DModel.Parameters[i].Id] = i;
        }

        vtsModel.NamedParts = new Dictionary<string, CubismPart>();
        foreach (CubismPart part in live2DModel.Parts)
        {
            vtsModel.NamedParts[part.Id] = part;
        }

        vtsModel.IndexedArtMeshes = new Dictionary<string, int>();
        for (int i = 0; i < live2DModel.Drawables.Length; i++)
        {
            vtsModel.IndexedArtMeshes[live2DModel.Drawables[i].Id] = i;
        }

        vtsModel.Renderers = live2DModel.Drawables.Select(d => d.GetComponent<MeshRenderer>()).Where(r => r != null).ToList();
        vtsModel.RepeatParameters = new List<string>();
        vtsModel.ModelVolume = json.GeneralSettings.ModelVolume;
        vtsModel.UsePhysics = json.PhysicsSettings.Use;
        vtsModel.UseLegacyPhysics = json.PhysicsSettings.UseLegacyPhysics;
        vtsModel.PhysicsStrength = json.PhysicsSettings.PhysicsStrength;
        vtsModel.WindStrength = json.PhysicsSettings.WindStrength;
        vtsModel.DraggingPhysicsStrength = json.PhysicsSettings.DraggingPhysicsStrength;
        vtsModel.UsePositionMovement = json.ModelPositionMovement.Use;
        vtsModel.PositionMovementMultiplier = new Vector3Int(json.ModelPositionMovement.X, json.ModelPositionMovement.Y, json.ModelPositionMovement.Z);
        vtsModel.PhysicsMultipliers = IOHelper.DictFromJSONDict(json.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup);
        vtsModel.WindMultipliers = IOHelper.DictFromJSONDict(json.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup);
        vtsModel.WorldSpacePhysicsMultipliers = IOHelper.DictFromJSONDict(json.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup);
        vtsModel.LightingMultipliers = IOHelper.DictFromJSONDict(json.ArtMeshDetails.ArtMeshSceneLightingMultipliers);
        vtsModel.ColorMultiplyScreenOverrides = new Dictionary<string, Tuple<Color, Color>>();

        vtsModel.SmoothingFilters = new Dictionary<string, OneEuroFilter>();
        foreach (ParameterSetting setting in json.ParameterSettings)
        {
            if (!string.IsNullOrEmpty(setting.OutputLive2D) && vtsModel.NamedParams.TryGetValue(setting.OutputLive2D, out CubismParameter parameter) && !vtsModel.SmoothingFilters.ContainsKey(setting.OutputLive2D))
            {
                float paramSize = Mathf.Abs(parameter.MaximumValue - parameter.MinimumValue);
                vtsModel.SmoothingFilters.Add(setting.OutputLive2D, new OneEuroFilter(new OneEuroFilter.OneEuroParams(setting.Smoothing, paramSize)));
            }
        }

        foreach (string axis in new[] { "X", "Y", "Z" })
        {
            int smoothing = axis == "X" ? json.ModelPositionMovement.SmoothingX : axis == "Y" ? json.ModelPositionMovement.SmoothingY : json.ModelPositionMovement.SmoothingZ;
            vtsModel.SmoothingFilters[$"SpecialParameter-Face{axis}-Position"] = new OneEuroFilter(new OneEuroFilter.OneEuroParams(smoothing, 20f));
        }

        vtsModel.PhysicsOutputParameters = new List<CubismParameter>();
        string physics3Json = result.validPhysicsFile ? result.json.Physics3Json : null;
        if (physics3Json != null)
        {
            CubismPhysicsController physics = go.AddComponent<CubismPhysicsController>();
            physics.Initialize(CubismPhysicsRig.FromPhysics3Json(physics3Json));
            physics.SetVTubeStudioModel(vtsModel);
            foreach (CubismPhysicsOutput output in physics.Rig.SubRigs.SelectMany(s => s.Output))
            {
                if (output.DestinationId != null && vtsModel.NamedParams.TryGetValue(output.DestinationId, out CubismParameter parameter) && !vtsModel.PhysicsOutputParameters.Contains(parameter))
                {
                    vtsModel.PhysicsOutputParameters.Add(parameter);
                }
            }

            PhysicsCustomization.SetPhysicsCustomizationForModel(vtsModel, type == VTubeStudioModelType.ItemModel);
        }

        vtsModel.BlinkController = go.AddComponent<CubismEyeBlinkController>();
        vtsModel.BlinkInput = go.AddComponent<CubismAutoEyeBlinkInput>();

        vtsModel.ParameterNameAndGroupInfo = go.AddComponent<ParameterFolderInfo>();
        foreach (var group in result.json.DisplayInfo3Json.ParameterGroups)
        {
            vtsModel.ParameterNameAndGroupInfo.AddFolder(group);
        }

        vtsModel.ParameterNameAndGroupInfo.AddParameters(result.json.DisplayInfo3Json.Parameters, live2DModel.Parameters);

        vtsModel.ParamStateController = paramStateController;
        vtsModel.ParamStateController.Initialize(vtsModel, live2DModel);
        vtsModel.AnimationMixer = animationMixer;
        vtsModel.AnimationMixer.InitializeForModel(vtsModel);
        vtsModel.ExpressionMixer = expressionMixer;
        vtsModel.ExpressionMixer.InitializeForModel(vtsModel);
        vtsModel.ParameterDataCompressor = go.AddComponent<ModelParameterDataCompressor>();
        vtsModel.ParameterDataCompressor.Initialize(vtsModel);
        vtsModel.ArtMeshOrders = go.AddComponent<ArtMeshOrderInfo>();
        vtsModel.ArtMeshOrders.Initialize(vtsModel, type == VTubeStudioModelType.ItemModel);
        vtsModel.VNetSyncFlags = new VNetModelDataSyncFlags();
        vtsModel.ParamSoundTriggerManager = go.AddComponent<ModelParameterSoundManager>();
        vtsModel.UserCustomizationHelper = go.AddComponent<UserCustomizationHelper>();
        vtsModel.UserCustomizationHelper.SanityCheckLocalizationInfo(vtsModel, json.UserCustomization);
        go.AddComponent<CubismTextureReplacer>();

        UpdateExpressionsForModel(vtsModel);
        UpdateAnimationsForModel(vtsModel);

        if (vtsModel.ModelAnimator != null)
        {
            vtsModel.ModelAnimator.UpdateModel(vtsModel);
            if (json.FileReferences != null && !string.IsNullOrEmpty(json.FileReferences.IdleAnimation) && vtsModel.Animations.TryGetValue(json.FileReferences.IdleAnimation, out Live2DAnimation idle))
            {
                vtsModel.ModelAnimator.PlayAnimation(vtsModel, idle, Live2DAnimationType.IdleAnimation);
            }
        }

        vtsModel.ParamSoundTriggerManager.LoadParameterSoundTriggers(vtsModel, type == VTubeStudioModelType.ItemModel);
        return vtsModel;
    }

    /// <summary>
    /// Reads every .exp3.json below the model's folder again, keyed by file name.
    /// </summary>
    public static void UpdateExpressionsForModel(VTubeStudioModel model)
    {
        if (model == null)
        {
            return;
        }

        VNetAssetShareResult asset = model.ModelJSON.ItemSettings?.ItemInfo?.VNetAsset;
        model.Expressions = new Dictionary<string, Live2DExpression>();
        foreach (string file in asset == null ? Live2DExpressionLoader.FindAllLive2DExpressions(model) : new string[0])
        {
            Live2DExpression expression = Live2DExpressionLoader.LoadCubismExpressionFromExp3Json(file, asset);
            if (expression == null || model.Expressions.ContainsKey(expression.name))
            {
                continue;
            }

            expression.fullFilePathIncludingName = file;
            expression.model = model;
            expression.SyncParamsWithModel(model);
            model.Expressions.Add(expression.name, expression);
        }

        if (model.ExpressionMixer != null)
        {
            model.ExpressionMixer.ExpressionsForModelWereUpdated();
        }
    }

    /// <summary>
    /// Reads every .motion3.json below the model's folder again, keyed by file name.
    /// </summary>
    public static void UpdateAnimationsForModel(VTubeStudioModel model)
    {
        if (model == null)
        {
            return;
        }

        VNetAssetShareResult asset = model.ModelJSON.ItemSettings?.ItemInfo?.VNetAsset;
        model.Animations = new Dictionary<string, Live2DAnimation>();
        foreach (string file in asset == null ? Live2DAnimationLoader.FindAllLive2DAnimations(model) : new string[0])
        {
            Live2DAnimation animation = Live2DAnimationLoader.LoadCubismAnimationFromMotion3Json(file, asset);
            if (animation != null && !model.Animations.ContainsKey(animation.name))
            {
                model.Animations.Add(animation.name, animation);
            }
        }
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

        modelLoadStarted?.Invoke(null);
        UnoadModelFast();
        return ModelUnloadRequestResult.UnloadingStarted;
    }

    public void UnoadModel()
    {
        UnoadModelFast();
    }

    public void UnoadModelFast()
    {
        if (mainModel == null)
        {
            mainModel = null;
            return;
        }

        VTubeStudioModel unloaded = mainModel;
        mainModel = null;
        if (ModelAnimator != null)
        {
            ModelAnimator.NewMainModelLoadStarted();
        }

        modelUnloaded?.Invoke(unloaded);
        Destroy(unloaded.gameObject);
        Debug.Log($"{LOG_TAG} Unloaded model \"{unloaded.ModelJSON?.Name}\".");
    }

    // The main model's file keeps what changed in memory, such as the position the TransformController stored.
    public void OnApplicationQuit()
    {
        SaveModelNoLog(mainModel?.ModelJSON);
    }

    public void OnDestroy()
    {
        mainModel = null;
        loadingMainModel = false;
    }

    #endregion
}
