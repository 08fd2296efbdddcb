/*
 * Builds and runs the model picker bar. On Start it may auto-load the model remembered from the
 * last session, unless a leftover crash marker or the remember-scene setting rules this out.
 * ToggleModelSelectionBar rebuilds one VTubeStudioModelSelectionEntry per model definition
 * returned by vtsModelLoader, keys each by a generated "model_N" id, and drives show and hide
 * animation triggers. ModelSelected hides the bar and raises modelSelectedEvent, sometimes only
 * after a yes/no prompt during a collab. A shared animationActive flag blocks further clicks until
 * a delayed ModelSelectionClickCooldown clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Linq;
using Live2D.Cubism.Framework.MotionFade;
using Live2D.Cubism.Framework.UserData;

public class VTubeStudioModelSelection : MonoBehaviour
{
	private const string LOG_TAG = "[ModelSelection]";

	[SerializeField]
	public VTSModelSelectedEvent modelSelectedEvent;

	[SerializeField]
	public GameObject ModelSelectionPrefabWithText;

	[SerializeField]
	public GameObject ModelSelectionPrefab;

	[SerializeField]
	public Animator modelSelectionBarAnimator;

	[SerializeField]
	public Animator IAPIconAnimator;

	[SerializeField]
	public Animator NoModelIconAnimator;

	[SerializeField]
	public Animator URLLoadIconAnimator;  // Not used at the moment, but should not crash, so leave it here

	[SerializeField]
	public VTubeStudioModelLoader vtsModelLoader;

	[SerializeField]
	public ControlsExplanation controlsExplanation;

	[SerializeField]
	public InitialVTSModelCreator initialVTSModelCreator;

	[SerializeField]
	public IAPManager inAppPurchaseManager;

	[SerializeField]
	public FileHashContainer validFileHashes;

	[SerializeField]
	public InfoWindowNamespace.InfoWindow infoWindow;

	[SerializeField]
	public TMP_InputField filterInput;

	/// <summary>
	/// Keyed by the "model_N" id given in build order. Only ClearAll empties it, when the bar
	/// opens; closing merely schedules each entry's self-destruction, so those entries stay listed
	/// until the next opening.
	/// </summary>
	private Dictionary<string, VTubeStudioModelSelectionEntry> modelSelectionEntries = new Dictionary<string, VTubeStudioModelSelectionEntry>();

	/// <summary>
	/// Whether the bar is meant to be open. The toggle flips it; a selection or an immediate hide
	/// forces it to false.
	/// </summary>
	private bool modelSelectionBarVisible;

	/// <summary>
	/// Click lock. It is set whenever a toggle, a selection or an immediate hide goes ahead, and
	/// only ModelSelectionClickCooldown clears it, 0.35 s or 1.5 s later. While it is set, all
	/// three of those methods return without doing anything.
	/// </summary>
	private bool animationActive;

	/// <summary>
	/// Set by ModelLoaded and passed to every newly built entry, so only the loaded model's entry
	/// keeps its frog marker.
	/// </summary>
	private VTubeStudioModel currentlyLoadedVTSModel;

	private string openModelFolderEventID = ItemSelectionWindow.EventID("OpenModelFolderEvent");

	private string ExternalModelImportGuideUrl = "https://vendor-docs.example/documentation/";

	/// <summary>
	/// Holds the entry id between asking the collab question and receiving the yes/no answer;
	/// either answer clears it.
	/// </summary>
	private string askedToLoadThisModelDuringCollab;

	private string currentModelTextFilter = string.Empty;

	public void Start()
	{
		if (URLLoadIconAnimator != null)
		{
			Destroy(URLLoadIconAnimator.gameObject);
			URLLoadIconAnimator = null;
		}

		bool remember_scene_setup_enabled = ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP, false);
		string lastLoadedModelPath = ConfigManager.GetString(ConfigManager.C_LAST_MODEL_PATH, "");

		// The presence of this PlayerPrefs key is read as a sign that the previous session stopped
		// during a model load. The keys are deleted below once the crash has been reported.
		bool crashedLastTimeWhileLoading = PlayerPrefs.HasKey("vts_currently_loading_model");
		// A crash marker or a disabled remember setting clears the remembered path, both in memory
		// and in config, so later launches will not retry that model.
		if (crashedLastTimeWhileLoading || !remember_scene_setup_enabled)
		{
			lastLoadedModelPath = string.Empty;
			ConfigManager.SetString(ConfigManager.C_LAST_MODEL_PATH, string.Empty);
			if (crashedLastTimeWhileLoading)
			{
				// Crash Prävention
				string name = PlayerPrefs.GetString("vts_currently_loading_model", "Unknown");
				string file = PlayerPrefs.GetString("vts_currently_loading_file_model", "Unknown");

				string msg = $"Logs indicate there has been a crash when loading the model \"{name}\" last time when attempting to load the file \"{file}\". If this is a model texture, the crash is most likely the result of this device not supporting textures with a resolution that high. Please export your model from Live2D Cubism at a lower resolution. On smartphones, one 16k texture or multiple 8k textures can cause crashes.";

				Debug.LogError(LOG_TAG + " " + msg);
				this.infoWindow.ShowInfo(string.Format(L.GetString("load_model_crash_m"), name, file), null, false, true);

				// Deleting the markers and saving right away means the warning appears on only one
				// launch.
				PlayerPrefs.DeleteKey("vts_currently_loading_model");
				PlayerPrefs.DeleteKey("vts_currently_loading_file_model");
				PlayerPrefs.Save();
			}
		}

		if (StringHelper.IsNotNullOrEmpty(lastLoadedModelPath) && remember_scene_setup_enabled)
		{
			bool lastModelFoundInDirectory = false;
			// Find Model And Load
			List<ModelDefinitionJSON> allModels = vtsModelLoader.FindAllVTSModelFiles();
			foreach (ModelDefinitionJSON vTSModelInfo in allModels)
			{
				// Matches the exact path string. The first hit is flagged LoadedOnStartup and sent
				// through the same modelSelectedEvent a click uses, without touching the bar or
				// its animations.
				if (lastLoadedModelPath.Equals(vTSModelInfo.FilePath))
				{
					vTSModelInfo.LoadedOnStartup = true;
					modelSelectedEvent.Invoke(vTSModelInfo);
					lastModelFoundInDirectory = true;
					Debug.Log(LOG_TAG + " Auto-loading last model: \"" + vTSModelInfo.Name + "\"");
					break;
				}
			}

			if (!lastModelFoundInDirectory)
			{
				Debug.LogWarning(LOG_TAG + " Auto-loading model failed. Not found at path: " + lastLoadedModelPath);
			}
		}
	}

	public void ToggleModelSelectionBar()
	{
		// Calls made while the lock is set are dropped, not queued.
		if (!animationActive)
		{
			animationActive = true;

			modelSelectionBarVisible = !modelSelectionBarVisible;

			bool showModelsWithMissingFiles = true;


			if (!modelSelectionBarVisible)
			{
				// Closing only schedules deletion. The entries remain in the dictionary and still
				// receive the hide trigger further down before they destroy themselves about 1.1 s
				// later.
				modelSelectionEntries.Values.ToList().ForEach(entry => {
					entry.DeleteDelayed();
				});
			}
			else if (modelSelectionBarVisible)
			{
				// Opening first unloads anything left in the dictionary and then rebuilds from
				// scratch, so ids restart at model_0 on every opening.
				ClearAll();

				// This runs before the model list is read, so models it creates show up in this
				// opening.
				initialVTSModelCreator.CreateMissingVTSModels();

				List<ModelDefinitionJSON> allModels = vtsModelLoader.FindAllVTSModelFiles();

				int modelIDCounter = 0;
				foreach(ModelDefinitionJSON vTSModelInfo in allModels)
				{
					if (!showModelsWithMissingFiles)
					{
						if (this.containsInvalidFiles(vTSModelInfo))
						{
							continue;
						}
					}

					// Ids follow list order; for example, the third model becomes "model_2".
					// Dictionary.Add throws on a duplicate key, which is why ClearAll has to run
					// first.
					string modelIDString = string.Format("model_{0}", modelIDCounter++);

					// A null icon reference becomes an empty string because Path.Combine rejects
					// null. An empty icon then just yields the folder path, and iconPathExists
					// stays false.
					if (vTSModelInfo.FileReferences.Icon == null)
					{
						vTSModelInfo.FileReferences.Icon = string.Empty;
					}

					// Icon paths are relative to the folder that holds the model definition file.
					string iconFullPath = Path.Combine(Directory.GetParent(vTSModelInfo.FilePath).FullName, vTSModelInfo.FileReferences.Icon);

					bool nameExists = StringHelper.IsNotNullOrEmpty(vTSModelInfo.Name);
					bool iconPathExists = StringHelper.IsNotNullOrEmpty(vTSModelInfo.FileReferences.Icon);
					bool iconFileExists = iconPathExists && IOHelper.CheckIfFileExists(iconFullPath);


					// Named models get the prefab with a text label; models without a name get the
					// icon-only prefab.
					GameObject menuItemObj = Instantiate<GameObject>(nameExists ? ModelSelectionPrefabWithText : ModelSelectionPrefab, transform);

					VTubeStudioModelSelectionEntry msControl = menuItemObj.AddComponent<VTubeStudioModelSelectionEntry>();
					msControl.EntryObject = menuItemObj;
					modelSelectionEntries.Add(modelIDString, msControl);

					menuItemObj.name = modelIDString;

					// The delegate captures this iteration's id string, so each button reports its
					// own entry.
					menuItemObj.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
					{
						this.ModelSelected(modelIDString, false);
					});
					msControl.ModelID = modelIDString;
					msControl.ModelID_Internal = vTSModelInfo.ModelID;

					if (nameExists)
					{
						menuItemObj.GetComponentInChildren<TextMeshProUGUI>().text = vTSModelInfo.Name;
						msControl.ModelNameText = menuItemObj.GetComponentInChildren<TextMeshProUGUI>();
						msControl.ModelName = vTSModelInfo.Name;
						msControl.HasName = true;
					}
					else
					{
						msControl.ModelName = string.Empty;
						msControl.HasName = false;
					}

					// A declared icon that is missing is only logged and marked invalid; the entry
					// is still built.
					if (iconPathExists && !iconFileExists)
					{
						Debug.LogError(LOG_TAG + " Icon file not found: " + iconFullPath);
						msControl.IconValid = false;
					}
					else if (iconPathExists & iconFileExists)
					{
						try
						{
							// LoadImage resizes the 1x1 texture to the file's image size. The
							// texture is kept on the entry so that Unload can destroy it.
							Texture2D icon = new Texture2D(1, 1);
							byte[] data = File.ReadAllBytes(iconFullPath);
							icon.LoadImage(data);
							msControl.IconValid = true;
							msControl.ModelButtonTexture = icon;
							menuItemObj.GetComponentInChildren<RawImage>().texture = icon;
						}
						catch (Exception)
						{
							Debug.LogError(LOG_TAG + " Icon file found but loading failed: " + iconFullPath);
							msControl.IconValid = false;
						}
					}

					msControl.VTSModelDefinitionJSON = vTSModelInfo;
					// The first active Animator drives this entry's show, hide and select
					// triggers. HideFrogIfNotLoadedModel separately uses the second Animator,
					// counting inactive ones, as the frog.
					msControl.ModelAnimator = menuItemObj.GetComponentsInChildren<Animator>()[0];

					// This runs before the entry's Start, so ModelSelectionFrog is still null here
					// and the frog is located by index.
					msControl.HideFrogIfNotLoadedModel(this.currentlyLoadedVTSModel);

					msControl.ShowOrHideSteamWorkshopIndicator();

					msControl.IconImage = menuItemObj.GetComponentInChildren<RawImage>();
				}
			}

			string showOrHide = modelSelectionBarVisible ? "show" : "hide";
			IAPIconAnimator.SetTrigger(showOrHide);
			NoModelIconAnimator.SetTrigger(showOrHide);

			modelSelectionEntries.ToList().ForEach(entry => {
				entry.Value.ModelAnimator.SetTrigger(showOrHide);
			});

			modelSelectionBarAnimator.SetBool("show", modelSelectionBarVisible);

			// A filter typed earlier stays in effect: a freshly built list is filtered straight
			// away, and the filter also runs when the bar closes.
			if (!StringHelper.IsNullOrEmptyOrWhitespace(currentModelTextFilter))
			{
				this.applyModelFilter();
			}

			if (modelSelectionBarVisible)
			{
				// Invoke looks methods up by name string, so renaming FocusFilterBar,
				// UnfocusFilterBar or ModelSelectionClickCooldown silently stops these delayed
				// calls.
				Invoke(nameof(this.FocusFilterBar), 0.12f);
			}
			else
			{
				Invoke(nameof(this.UnfocusFilterBar), 0.12f);
			}

			// This 0.35 s cooldown is the only thing that re-enables clicks after a toggle.
			Invoke("ModelSelectionClickCooldown", 0.35f);
		}
	}


	private void FocusFilterBar()
	{
		// Keyboard focus moves to the filter field only on desktop builds.
		if (PlatformHelper.IsDesktop)
		{
			filterInput.ActivateInputField();
		}
	}

	private void UnfocusFilterBar()
	{
		if (PlatformHelper.IsDesktop)
		{
			filterInput.DeactivateInputField(false);
		}
	}

	private bool containsInvalidFiles(ModelDefinitionJSON modelJSON)
	{
		Live2D.Cubism.Framework.Json.CubismModel3Json model3Files = Live2DModelLoader.LoadCubismJson(modelJSON.FileReferences.Model);

		string sampleFileHash1 = HashHelper.ComputeMD5Hash(model3Files.Moc3);
		if (!this.validFileHashes.fileHashes.Contains(sampleFileHash1))
		{
			Debug.LogError(LOG_TAG + $" Couldn't load model because file was changed without permission: \"{model3Files.FileReferences.Moc}\".");
			return true;
		}

		return false;
	}

	public void ModelSelected(string modelID, bool loadEvenDuringCollab)
	{
		if (animationActive)
		{
			return;
		}

		// The collab prompt is considered only on Steam-capable desktop builds. The answer
		// callback passes loadEvenDuringCollab as true to skip this block.
		if (!loadEvenDuringCollab && PlatformHelper.SupportsSteam && PlatformHelper.IsDesktop)
		{
			MultiplayerGeneralConfigWindow mpConfigWindow = SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance();
			if (mpConfigWindow != null && mpConfigWindow.Config_AskBeforLoadingModel)
			{
				// Show Question If Loading Should Be Done
				CollabState collabState = SingletonMonoBehaviour<CollabState>.Instance();
				YesNo yesNo = SingletonMonoBehaviour<YesNo>.Instance();

				// Asking requires all of the following: both singletons exist, a collab is active,
				// the session was joined more than 1 s ago, and more than 12 s have passed since
				// startup. If any fails, loading goes ahead directly.
				if (collabState != null && yesNo != null && collabState.IsActive() && collabState.GetSessionJoinedSeconds() > 1 && Time.time > 12)
				{
					// Currently In Collab
					ModelDefinitionJSON modelToLoad = this.modelSelectionEntries[modelID].VTSModelDefinitionJSON;
					string loadingThisModelInnerName = StringHelper.IsNotNullOrEmpty(modelToLoad.Name) ? modelToLoad.Name : modelToLoad.FileReferences.Model;
					string loadModelQuestion = L.GetString("coll_currently_in_collab") + "\n"
						+ L.GetString("are_you_sure_load_model_m") + "\n\n"
						+ StringHelper.SizePercent(StringHelper.Emphasis("\"" + loadingThisModelInnerName + "\""), 124) + "\n";

					Debug.Log(LOG_TAG + $" Tried to load a model during a collab (\"{loadingThisModelInnerName}\"). Will ask user if model should be loaded.");

					// The id is stored because the YesNo callback receives only the answer.
					// animationActive is not set here, so the bar stays usable while the question
					// is open.
					this.askedToLoadThisModelDuringCollab = modelID;
					yesNo.Ask(this.askLoadModelDuringCollab, loadModelQuestion);

					return;
				}
			}
		}

		animationActive = true;

		modelSelectionBarVisible = false;

		IAPIconAnimator.SetTrigger("hide");

		this.NoModelIconAnimator.SetTrigger("hide");

		// hide others
		modelSelectionEntries.ToList().ForEach(entry => {
			// The chosen entry plays its select animation and every other entry hides.
			entry.Value.ModelAnimator.SetTrigger(entry.Value.ModelID.Equals(modelID) ? "select" : "hide");

		});

		modelSelectionBarAnimator.SetBool("show", false);
		modelSelectionBarAnimator.SetBool("loading", true);

		// Every entry, the selected one included, is scheduled for deletion. The selected entry
		// can still be read below because its Unload runs only 1.1 s later.
		this.modelSelectionEntries.Values.ToList().ForEach(entry => {
			entry.DeleteDelayed();
		});

		// trigger loading
		VTubeStudioModelSelectionEntry entryThatWasSelected = this.modelSelectionEntries[modelID];

		modelSelectedEvent.Invoke(entryThatWasSelected.VTSModelDefinitionJSON);

		// Clicks stay blocked for 1.5 s. The desktop controls explanation appears after 1.1 s.
		Invoke("ModelSelectionClickCooldown", 1.5f);
		Invoke("ShowModelMoveExplanation", 1.1f);

		// Storing the path here is what lets Start auto-load this model on the next launch,
		// provided the remember setting is on.
		ConfigManager.SetString(ConfigManager.C_LAST_MODEL_PATH, entryThatWasSelected.VTSModelDefinitionJSON.FilePath);

		// When the definition has no name, the log falls back to the model file reference.
		string modelName = StringHelper.IsNotNullOrEmpty(entryThatWasSelected.VTSModelDefinitionJSON.Name) ? entryThatWasSelected.VTSModelDefinitionJSON.Name : entryThatWasSelected.VTSModelDefinitionJSON.FileReferences.Model;
		Debug.Log(LOG_TAG + $" Selected model: \"{modelName}\"");

		if (PlatformHelper.IsAndroid || PlatformHelper.IsIphone)
		{
			this.infoWindow.ShowInfo(L.GetString("warning_big_model"), "https://vendor-docs.example/documentation/", true, false);
		}
	}

	private void askLoadModelDuringCollab(YesNoResult loadModelYesNoResult)
	{
		// Any answer clears the stored id. A Yes re-enters ModelSelected with the collab check
		// bypassed, but that call still returns early if the click lock was set in the meantime.
		if (loadModelYesNoResult == YesNoResult.Yes && this.askedToLoadThisModelDuringCollab != null)
		{
			string stringToModelID = this.askedToLoadThisModelDuringCollab;
			this.askedToLoadThisModelDuringCollab = null;

			// continue loading the model
			this.ModelSelected(stringToModelID, true);
		}
		else
		{
			this.askedToLoadThisModelDuringCollab = null;
		}
	}

	public void HideModelBarImmediately()
	{
		// Closes without selecting anything. It sets loading to false, unlike ModelSelected, which
		// leaves loading true until ModelLoaded clears it.
		if (animationActive) return;

		// Show model back
		if (modelSelectionBarVisible)
		{
			IAPIconAnimator.SetTrigger("hide");

			NoModelIconAnimator.SetTrigger("hide");
		}

		animationActive = true;

		modelSelectionBarVisible = false;

		// hide models again
		modelSelectionEntries.ToList().ForEach(entry => {
			// These null checks cover entries that already destroyed themselves after an earlier
			// close, since destroyed Unity objects compare equal to null.
			if (entry.Value != null && entry.Value.ModelAnimator != null)
			{
				entry.Value.ModelAnimator.SetTrigger("hide");
			}
		});

		modelSelectionBarAnimator.SetBool("show", false);
		modelSelectionBarAnimator.SetBool("loading", false);

		this.UnfocusFilterBar();

		this.modelSelectionEntries.Values.ToList().ForEach(entry => {
			if (entry != null)
			{
				entry.DeleteDelayed();
			}
		});

		Invoke("ModelSelectionClickCooldown", 1.5f);
	}

	/**
		Called by VTubeStudioModelLoader.cs when model is loaded.
	*/
	public void ModelLoaded(VTubeStudioModel loadedModel)
	{
		// Stored so the next opening of the bar can mark the loaded model. Clearing loading ends
		// the loading state that ModelSelected started.
		this.currentlyLoadedVTSModel = loadedModel;
		this.modelSelectionBarAnimator.SetBool("loading", false);
	}

	private void ModelSelectionClickCooldown()
	{
		animationActive = false;
	}

	private void ShowModelMoveExplanation()
	{
		if (PlatformHelper.IsDesktop)
		{
			controlsExplanation.Show();
		}
	}

	private void ClearAll()
	{
		// Unloads at once instead of after DeleteDelayed's delay, then empties the dictionary so
		// ids can be reused without collisions.
		modelSelectionEntries.Values.ToList().ForEach(entry => {
			entry.Unload();
		});

		modelSelectionEntries.Clear();
	}

	public bool IsModelSelectionBarVisible()
	{
		return this.modelSelectionBarVisible;
	}

	public void ShowVTSModelPathInfo()
	{
		string msg = string.Empty;
		string url = string.Empty;
		string urlBtn = string.Empty;

		// Mobile platforms get the external guide link. Windows and Mac get
		// openModelFolderEventID, which InfoWindowCallback recognises to open the model folder. On
		// any other platform the message, target and button key all stay empty.
		if (PlatformHelper.IsAndroid)
		{
			msg = string.Format(L.GetString("modelpath_main_message"), L.GetString("modelpath_android"));
			url = this.ExternalModelImportGuideUrl;
			urlBtn = string.Empty;
		}
		else if (PlatformHelper.IsIphone)
		{
			msg = L.GetString("modelpath_iphone");
			url = this.ExternalModelImportGuideUrl;
			urlBtn = string.Empty;
		}
		else if (PlatformHelper.IsWindows)
		{
			msg = string.Format(L.GetString("modelpath_main_message"), L.GetString("modelpath_windows"));
			url = this.openModelFolderEventID;
			urlBtn = "open_model_folder";
		}
		else if (PlatformHelper.IsMac)
		{
			msg = string.Format(L.GetString("modelpath_main_message"), L.GetString("modelpath_mac"));
			url = this.openModelFolderEventID;
			urlBtn = "open_model_folder";
		}

		this.infoWindow.ShowInfo(msg, url, false, false, -1, urlBtn);
	}

	public void InfoWindowCallback(string eventID)
	{
		// Only the open-folder event id is acted on; any other id is ignored.
		if (eventID.Equals(this.openModelFolderEventID))
		{
			OpenFolder.OpenInFileBrowser(IOHelper.GetModelFolderPath());
		}
	}

	public void ApplyFilter(string newFilter)
	{
		// The filter is stored as well as applied, so a later rebuild of the bar can apply it
		// again.
		this.currentModelTextFilter = newFilter;
		this.applyModelFilter();
	}

	private void applyModelFilter()
	{
		foreach (VTubeStudioModelSelectionEntry entry in this.modelSelectionEntries.Values)
		{
			// Each entry is shown or hidden according to its own Matches result.
			bool doesMatch = entry.Matches(this.currentModelTextFilter);

			entry.SetVisible(doesMatch);
		}
	}

	[Serializable]
	public class VTSModelSelectedEvent : UnityEvent<ModelDefinitionJSON>
	{
	}

}



/// <summary>
/// Per-button state and behaviour, added at runtime. VTubeStudioModelSelection fills these fields
/// before the entry's Start runs.
/// </summary>
public class VTubeStudioModelSelectionEntry : MonoBehaviour
{
	public string ModelID;
	public string ModelID_Internal;
	public string ModelName;
	public bool HasName;
	public bool IconValid;
	public Animator ModelAnimator;
	public GameObject EntryObject;
	public ModelDefinitionJSON VTSModelDefinitionJSON;
	public Texture2D ModelButtonTexture;
	public RawImage IconImage;
	public Camera UICamera;
	public TextMeshProUGUI ModelNameText;
	public RectTransform ThisTransform;
	/// <summary>
	/// True while the filter hides this entry, so showing it again can replay the quickShow
	/// trigger.
	/// </summary>
	public bool IsFiltered;
	public Animator ModelSelectionFrog;
	/// <summary>
	/// Set by DeleteDelayed; it stops Update from touching the icon and text while the entry waits
	/// to be destroyed.
	/// </summary>
	public bool WasUnloaded;
	/// <summary>
	/// Ensures that every jump is followed by at least one check without a jump.
	/// </summary>
	public bool SkipNextJumpCheck;

	public bool Matches(string filter)
	{
		// An empty or whitespace filter matches everything.
		if (StringHelper.IsNullOrEmptyOrWhitespace(filter))
		{
			return true;
		}

		if (this.HasName)
		{
			// The test is a case-insensitive substring check against the trimmed filter. For
			// example, " ALI " becomes "ali" and matches "Alice". A nameless entry never matches a
			// non-empty filter.
			string trimmedModelName = this.ModelName.ToLowerInvariant();
			string trimmedFilter = filter.Trim().ToLowerInvariant();

			return trimmedModelName.Contains(trimmedFilter);
		}

		return false;
	}

	public void SetVisible(bool match)
	{
		this.EntryObject.SetActive(match);

		// quickShow fires only when an entry that was filtered out becomes visible again, not on
		// every match.
		if (this.IsFiltered && match)
		{
			// Select Entry Only Animation for Visibility: Show Object Again
			this.ModelAnimator.SetTrigger("quickShow");
		}

		this.IsFiltered = !match;
	}

	public void Unload()
	{
		// Destroys the icon texture, then the entry's GameObject, then this component. Nulling the
		// references makes a repeated call skip the first two steps.
		if (this.ModelButtonTexture != null)
		{
			Destroy(this.ModelButtonTexture);
			this.ModelButtonTexture = null;
		}
		if (this.EntryObject != null)
		{
			Destroy(this.EntryObject);
			this.EntryObject = null;
		}
		Destroy(this);
	}

	private void Update()
	{
		if (!this.WasUnloaded)
		{
			// Turns the icon and name rendering off whenever IsVisibleFrom reports the rect as not
			// visible to UICamera.
			bool visibleInLayer = this.ThisTransform.IsVisibleFrom(this.UICamera);
			this.IconImage.enabled = visibleInLayer;
			if (this.ModelNameText != null)
			{
				this.ModelNameText.enabled = visibleInLayer;
			}
		}
	}

	private void Start()
	{
		// The camera is found by GameObject name, so the scene must contain an object called "UI
		// Front Camera" that has a Camera component.
		this.UICamera = GameObject.Find("UI Front Camera").GetComponent<Camera>();
		this.ThisTransform = (RectTransform)this.gameObject.transform;

		// Jump checks begin after 2.5 s and repeat every 2.157 s until deleteModelActiveIndicator
		// cancels them.
		InvokeRepeating(nameof(checkJumpAnimation), 2.5f, 2.157f);
	}

	private void checkJumpAnimation()
	{
		// ModelSelectionFrog is set only on the loaded model's entry, so every other entry does
		// nothing here.
		if (this.ModelSelectionFrog != null)
		{
			System.Random rnd = new System.Random();
			int randomBool = rnd.Next(2);

			// Each tick jumps with a 1-in-2 chance unless the previous tick jumped. For example, a
			// jump is followed by a forced skip, and the tick after that rolls fresh.
			if (!SkipNextJumpCheck && randomBool == 1)
			{
				// roll jump animation
				ModelSelectionFrog.SetTrigger("jump");
				SkipNextJumpCheck = true;
			}
			else if (SkipNextJumpCheck)
			{
				SkipNextJumpCheck = false;
			}
		}
	}

	/**
	Returns true if the currently loaded model is on this selection entry
	 */
	public bool HideFrogIfNotLoadedModel(VTubeStudioModel currentlyLoadedModel)
	{
		// hide frog -> is indicator for currently loaded model
		bool isLoadedModel = true;
		// With no stored frog, the second Animator in the hierarchy, inactive ones included, is
		// taken as the frog, so the prefab must contain at least two Animators.
		Animator frogAnimator = this.ModelSelectionFrog == null ? this.GetComponentsInChildren<Animator>(true)[1] : this.ModelSelectionFrog;
		GameObject frog = frogAnimator.gameObject;

		// Any missing or blank id on either side counts as not loaded. Otherwise the ids are
		// compared with exact, case-sensitive Equals.
		if (currentlyLoadedModel == null ||
				currentlyLoadedModel.ModelJSON == null ||
				currentlyLoadedModel.ModelJSON.ModelID == null ||
				this.ModelID_Internal == null ||
				StringHelper.IsNullOrEmptyOrWhitespace(currentlyLoadedModel.ModelJSON.ModelID) ||
				StringHelper.IsNullOrEmptyOrWhitespace(this.ModelID_Internal))
		{
			isLoadedModel = false;
		}

		if (isLoadedModel && !this.ModelID_Internal.Equals(currentlyLoadedModel.ModelJSON.ModelID))
		{
			isLoadedModel = false;
		}

		// The loaded entry keeps its frog active and stores it so that jump checks can run; every
		// other entry destroys its frog immediately.
		if (isLoadedModel)
		{
			frog.SetActive(true);
			this.ModelSelectionFrog = frogAnimator;
		}
		else
		{
			this.deleteModelActiveIndicator();
		}

		return isLoadedModel;
	}

	public void DeleteDelayed()
	{
		// The frog is removed after 1 s and the whole entry after 1.1 s. "Unload" is passed as a
		// plain string, so renaming that method silently stops the deletion.
		this.WasUnloaded = true;
		Invoke(nameof(this.deleteModelActiveIndicator), 1);
		Invoke("Unload", 1.1f);
	}

	private void deleteModelActiveIndicator()
	{
		Animator animator = null;
		// The stored frog is used when there is one; otherwise the second Animator found is used,
		// inactive ones included. With fewer than two Animators, nothing happens.
		if (this.ModelSelectionFrog != null)
		{
			// Prefer Old Reference
			animator = this.ModelSelectionFrog;
		}
		else
		{
			// Use New Search Method
			Animator[] animators = this.GetComponentsInChildren<Animator>(true);
			if (animators != null && animators.Length >= 2)
			{
				animator = animators[1];
			}
		}

		if (animator != null && animator.gameObject != null)
		{
			// The repeating jump check is cancelled before the frog object is disabled and
			// destroyed.
			this.CancelInvoke(nameof(this.checkJumpAnimation));
			animator.gameObject.SetActive(false);
			Destroy(animator.gameObject);
			this.ModelSelectionFrog = null;
		}
	}

	public void ShowOrHideSteamWorkshopIndicator()
	{
		VTubeStudioModelSelectionEntryWorkshopIndicator workshopIndicator = this.gameObject.GetComponentInChildren<VTubeStudioModelSelectionEntryWorkshopIndicator>();
		// Without an indicator child, a definition or a file path, the indicator is left as the
		// prefab set it.
		if (workshopIndicator != null && this.VTSModelDefinitionJSON != null && this.VTSModelDefinitionJSON.FilePath != null)
		{
			bool modelIsFromWorkshop = WorkshopUploadRestrictedFileChecker.IsWorkshopModel(this.VTSModelDefinitionJSON);
			workshopIndicator.SetFromWorkshop(modelIsFromWorkshop);
			if (modelIsFromWorkshop)
			{
				string workshopID = WorkshopUploadRestrictedFileChecker.GetWorkshopModelID(this.VTSModelDefinitionJSON);
				workshopIndicator.SetWorkshopID(workshopID);
			}
		}
	}
}

/// <summary>
/// Marks entries of workshop models. Clicking it opens the info window with a link built from the
/// stored workshop id.
/// </summary>
public class VTubeStudioModelSelectionEntryWorkshopIndicator : MonoBehaviour
{
	private string workshopURL;

	public void SetFromWorkshop(bool fromWorkshop)
	{
		this.gameObject.SetActive(fromWorkshop);
	}

	public void SteamWorkshopIndicatorClicked()
	{
		InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("info_file_downloaded_from_workshop_e"), this.workshopURL, false, false, -1, "steam_workshop_general_short");
	}

	public void SetWorkshopID(string workshopID)
	{
		// workshopURL stays null until this runs, and the entry calls it only for workshop models.
		this.workshopURL = WorkshopHelper.GetWorkshopLinkFor(workshopID);

	}
}
