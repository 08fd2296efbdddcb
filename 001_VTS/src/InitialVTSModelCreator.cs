/// <summary>
/// Searches model folder for Live2D models and creates and saves a VTS model if one hasn't been created yet.
/// </summary>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// This script makes sure a VTS model exists for every Live2D model that the user has.
/// </summary>
public class InitialVTSModelCreator : MonoBehaviour
{

	public VTubeStudioModelLoader modelPersistence;
    const string LOG_TAG = "[InitialVTSModelCreator]";


    void Start()
	{
		// Runs once at startup, so the model list below already sees every Live2D model on disk.
		CreateMissingVTSModels();
	}

	void createVTSModelsForLive2DModel(string modelName, string live2DModelFilePath)
	{
		// The new .vtube.json file is written into the same folder as the Live2D model file.
		string live2DFolderPath = Directory.GetParent(live2DModelFilePath).FullName;

		ModelDefinitionJSON modelDefinition = new ModelDefinitionJSON();

		modelDefinition.FilePath = Path.Combine(live2DFolderPath, modelName + ".vtube.json");
		modelDefinition.FileReferences = new FileReferences();
		modelDefinition.FileReferences.Icon = string.Empty;
		// Example: for "Hiyori.model3.json" the model name is "Hiyori", so this reference rebuilds
		// the original file name.
		modelDefinition.FileReferences.Model = modelName + ".model3.json";
		modelDefinition.Name = modelName;
		modelDefinition.FileReferences.IdleAnimation = string.Empty;
		modelDefinition.FileReferences.IdleAnimationWhenTrackingLost = string.Empty;
		modelDefinition.Version = 1;
		// The definition starts with no parameter mappings, expressions or hotkeys.
		modelDefinition.ParameterSettings = new List<ParameterSetting>();
		modelDefinition.SavedActiveExpressions = new List<string>();
		modelDefinition.Hotkeys = new List<HotkeyEntry>();
		modelDefinition.HotkeySettings = new HotkeySettings();
		modelDefinition.SavedModelPosition = new SavedModelPosition();
		modelDefinition.ModelSaveMetadata = new ModelSaveMetadata();
		// Each created definition gets a fresh ID from the loader.
		modelDefinition.ModelID = VTubeStudioModelLoader.GenerateModelID();
		modelDefinition.PhysicsSettings = new();
		modelDefinition.PhysicsSettings.UseLegacyPhysics = false;
		modelDefinition.GeneralSettings = new();
		modelDefinition.GeneralSettings.WorkshopSharingForbidden = true;

		modelPersistence.SaveModel(modelDefinition);

	}

	public void CreateMissingVTSModels()
	{
		List<string> modelsToCreate = new();

		string[] fileNamesVTS = FindAllVTSModels();
		List<string> vtsModels = new List<string>(fileNamesVTS);

		string[] fileNamesLive2D = FindAllLive2DModels();
		List<string> live2dModels = new List<string>(fileNamesLive2D);

		// Models are matched by folder, so a Live2D model counts as covered when any .vtube.json
		// file sits in the same folder.
		var vtsModelFolders = vtsModels.Select((model) => Directory.GetParent(model).FullName);

		var live2dModelFolders = live2dModels.Select((model) => Directory.GetParent(model).FullName);

		int i = 0;
		// Select keeps the order, so i indexes the Live2D file that produced each folder.
		foreach (var live2dFolder in live2dModelFolders)
		{
			if (!vtsModelFolders.Contains(live2dFolder))
			{
				// we found a live2d model without a vts model

				modelsToCreate.Add(live2dModels[i]);
			}

			i++;
		}

		foreach (var modelTocreate in modelsToCreate)
		{
			// The extension is stripped twice to drop both parts, for example "Hiyori.model3.json"
			// becomes "Hiyori.model3" and then "Hiyori".
			string modelName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(modelTocreate));
			string live2dModelFileName = Path.GetFileName(modelTocreate);

			// Happens on macOS.
			if (modelName.StartsWith("._"))
			{
				Debug.LogWarning($"{LOG_TAG} Ignoring macOS metadata file: \"{live2dModelFileName}\". No VTS model file will be created for this file.");
			}
			else
			{
				createVTSModelsForLive2DModel(modelName, modelTocreate);

				Debug.Log($"{LOG_TAG} Found Live2D model without VTS model: \"{modelName}\". Created VTS model.");
			}
		}

	}
    

    private string[] FindAllLive2DModels()
    {
        string searchString = "*.model3.json";

        // Searches every subfolder of the model folder. A file is dropped when
        // IOHelper.GetLastFolderNameInPath returns IOHelper.ModelFolderName, compared without
        // regard to case.
        return Directory.GetFiles(IOHelper.GetModelFolderPath(), searchString, SearchOption.AllDirectories).Where((x) => !IOHelper.GetLastFolderNameInPath(x).Equals(IOHelper.ModelFolderName, StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    private string[] FindAllVTSModels()
	{
		string searchString = "*.vtube.json";

		return Directory.GetFiles(IOHelper.GetModelFolderPath(), searchString, SearchOption.AllDirectories).Where((x) => !IOHelper.GetLastFolderNameInPath(x).Equals(IOHelper.ModelFolderName, StringComparison.OrdinalIgnoreCase)).ToArray();
	}
}
