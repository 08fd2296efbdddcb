/*
 * Singleton component that holds scene references for loading and configuring a model and keeps
 * per-session caches of model text and float overrides. On Awake it registers itself as the
 * singleton and hides and destroys the config button holder. APILoad reports failure for every
 * input. A helper accepts a string only as a bare file name ending in a particular extension.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class IvyLoader : SingletonMonoBehaviour<IvyLoader>
{
	/// <summary>
	/// A compile-time constant, so checks against it are fixed at build time.
	/// </summary>
	public const bool USE_IVY = false;

	private const string LOG_TAG = "[Ivy]";

	private const string MODEL_RENDER_LAYER_NAME = "IveLayer";

	public UnityEngine.Camera ModelRenderCam;

	public GameObject IvyConfigButtonHolder;

	public TextMeshProUGUI IvyConfigButtonText;

	public GameObject NoModelSelectedButton;

	public ConfigWindowController ConfigController;

	public Live2DModelAnimator ModelAnimator;

	public GameObject IvyPrefab;

	/// <summary>
	/// Keyed by string, holding model text; loadModel_Immediate receives a cached entry alongside
	/// its URL.
	/// </summary>
	private Dictionary<string, string> ivyModelCache = new Dictionary<string, string>();

	/// <summary>
	/// Shared mutable state: GetTempOverrides hands out this same instance.
	/// </summary>
	private Dictionary<string, float> ivyTempOverwrites = new Dictionary<string, float>();

	private MultiSelectionWindowRequest ivyParameterRequest;

	private GameObject loadedIvyModelObject;

	/// <summary>
	/// This function is used to initialize the object when it is added to the scene
	/// </summary>
	private void Awake()
	{
		SingletonMonoBehaviour<IvyLoader>.InitializeSingleton(this);
		loadedIvyModelObject = null;
		if (IvyConfigButtonHolder != null)
		{
			IvyConfigButtonHolder.SetActive(false);
			// The holder is deactivated first so it disappears this frame, since Destroy takes
			// effect only at the end of the frame.
			Destroy(IvyConfigButtonHolder);
		}
	}

	protected void Start()
	{
	}

	private void loadLastModel()
	{
	}

	protected void Update()
	{
	}

	public void ShowURLPrompt()
	{
	}

	private void showModelLoadPrompt(bool preFillWithPreviousURL)
	{
	}

	private void selectedURL(TextInputResult selectionResult)
	{
	}

	/// <summary>
	/// Returns false for all arguments; unloadAfterSeconds defaults to -1.
	/// </summary>
	public bool APILoad(string modelURL, bool fromCacheIfAvailable, int unloadAfterSeconds = -1)
	{
		return false;
	}

	private IEnumerator loadModel_Immediate(string modelURL, string cachedModel)
	{
		// Waits until rendering of the current frame finishes before parsing the cached text.
		yield return new WaitForEndOfFrame();
		loadFromString(cachedModel, modelURL);
	}

	private bool couldBeLocalFile(string modelFileURL)
	{
		// Null or strings of three characters or fewer are rejected before trimming.
		if (modelFileURL == null || modelFileURL.Length <= 3)
		{
			return false;
		}
		string trimmedURL = StringHelper.TrimAndLower(modelFileURL);
		// Accepts only names with no path separators, colon or "http" that contain ".icr"
		// anywhere. For example, "model.icr" passes, while "C:\model.icr" fails on both the colon
		// and the backslash.
		return !StringHelper.ContainsCaseInsensitive(trimmedURL, "\\")
			&& !StringHelper.ContainsCaseInsensitive(trimmedURL, "/")
			&& !StringHelper.ContainsCaseInsensitive(trimmedURL, ":")
			&& !StringHelper.ContainsCaseInsensitive(trimmedURL, "http")
			&& StringHelper.ContainsCaseInsensitive(trimmedURL, ".icr");
	}

	private IEnumerator downloadThenLoadModel(string modelFileURL)
	{
		yield return null;
	}

	private void loadFromString(string modelJsonText, string modelFileURL)
	{
	}

	public void DestroyModelNow()
	{
	}

	private void StartAutoUnload(int seconds)
	{
	}

	private void cancelAutoUnload()
	{
	}

	private IEnumerator autoUnloadAfterSeconds(int seconds)
	{
		// The int seconds is converted to float for WaitForSeconds.
		yield return new WaitForSeconds(seconds);
	}

	/// <summary>
	/// This function is called when the config button is clicked
	/// </summary>
	public void IvyModelConfigButtonClicked()
	{
	}

	private void showConfigForCurrentModel()
	{
	}

	public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
	{
	}

	public Dictionary<string, float> GetTempOverrides()
	{
		// Returns the live dictionary rather than a copy, so callers' changes affect this loader's
		// state.
		return ivyTempOverwrites;
	}
}
