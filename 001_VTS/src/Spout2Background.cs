/*
 * Singleton background that shows a live Spout2 texture on Windows. Awake restores the saved
 * source name, clearing it in the config if that source is not running. Load either reuses it
 * during the first seconds of runtime or opens a source picker whose callbacks set
 * currentSourceName. Those callbacks, like Load and Unload, raise needsUpdate. LateUpdate then
 * points the receiver at the current name on one frame and, on later frames, copies and width-fits
 * the received texture.
 */
using System;
using InfoWindowNamespace;
using UnityEngine;
using UnityEngine.UI;

public class Spout2Background : SingletonMonoBehaviour<Spout2Background>
{
	private const string LOG_TAG = "[Spout2 Background]";

	/// <summary>
	/// Load calls before this many seconds of runtime are treated as restoring a saved setup, so
	/// the picker is not shown.
	/// </summary>
	private const float STARTUP_TIME = 6.1f;

	public const string SPOUT_INPUT_BG_NAME = "Spout2 Input";



	SpoutInputHelper spoutInputHelper;
	private bool backgroundActive;

	private bool needsUpdate;

	public string currentSourceName = String.Empty;



	public Klak.Spout.SpoutReceiver spoutReceiver;

	public RectTransform BackgroundImageRectTransform;
	public RawImage Spout2BackgroundImage;
	public RawImage Spout2BackgroundImageRenderer;

	public GameObject BaseObject;



#region SETUP
	public void Awake()
	{
		SingletonMonoBehaviour<Spout2Background>.InitializeSingleton(this);
		this.gameObject.SetActive(false);

		if(!PlatformHelper.IsWindows)
		{
			Destroy(this.Spout2BackgroundImage);
			Destroy(this.Spout2BackgroundImageRenderer);
			return;
		}

		// being here, we are running windows with native plugin integrated

		this.currentSourceName = SpoutInputHelper.Spout2InputAvailable() ? ConfigManager.GetString(ConfigManager.C_SPOUT_BG_SOURCE, string.Empty) : string.Empty;
		// Normalizes whitespace-only names to empty, so the later checks only need to compare with
		// String.Empty.
		if(this.currentSourceName == null || StringHelper.IsNullOrEmptyOrWhitespace(this.currentSourceName))
			currentSourceName = string.Empty;



		if(SpoutInputHelper.Spout2InputAvailable())
		{
			bool currentSourceNameEmpty = this.currentSourceName.Equals(String.Empty);

			// disable based on windows & spout, will only be loaded if chosen as BG
			spoutReceiver.enabled = false;

			var sourceList = SpoutInputHelper.GetAllSpoutSources();
			if(currentSourceNameEmpty)
			{
				Debug.Log(LOG_TAG + " No Spout2 source selected for Spout2 background.");
				return;
			}

			// Names with the fixed prefix are kept even when not in the current source list.
			if(!sourceList.Contains(this.currentSourceName) && !this.currentSourceName.StartsWith("VTubeStudioSpout"))
			{
				Debug.LogError(LOG_TAG + " Spout2 source \"" + this.currentSourceName + "\" not found. Will not show this source as background. Start the source and re-select.");

				// set currently selected source to null as a fallback
				ConfigManager.SetString(ConfigManager.C_SPOUT_BG_SOURCE, string.Empty);
				this.currentSourceName = string.Empty;
				return;
			}

			Debug.Log(LOG_TAG + " Spout2 source \"" + this.currentSourceName + "\" found. Will show this source as background when Spout2 background is selected.");

			// clear texture on startup to get rid of artifacts
			clearTexture();
		}
		else
		{
			this.spoutReceiver.enabled = false;
			Destroy(this.spoutReceiver);
		}
	}

	public void Start()
	{
	}

	public void LateUpdate()
	{
		if(!backgroundActive || !SpoutInputHelper.Spout2InputAvailable())
			return;

		// Nothing is received during roughly the first 6.2 seconds of runtime.
		if(Time.time < 6.2f)
		{
			return;
		}


		if(this.currentSourceName == null)
			this.currentSourceName = string.Empty;


		// Applying a new source takes one frame of its own; texture reading starts on the
		// following LateUpdate.
		if(needsUpdate)
		{
			this.needsUpdate = false;
			this.gameObject.SetActive(true);
			Spout2BackgroundImage.gameObject.SetActive(true);
			spoutReceiver.sourceName = currentSourceName;

			spoutReceiver.enabled = true;
			clearTexture();
			return;
		}


		var s = spoutReceiver.receivedTexture;
		if(s == null)
		{
			return;
		}

		this.Spout2BackgroundImage.texture = s;

		// adjust render width to current height
		int sourceWidth = s.width;
		int sourceHeight = s.height;
		float sourceRatio = (float) sourceWidth/ (float) sourceHeight;

		float setHeight = this.BackgroundImageRectTransform.rect.height;
		// For a 1920x1080 source in a 1080-high rect, the width becomes 1080 * 1.777… = 1920.
		float targetWidth = setHeight * sourceRatio;

		this.BackgroundImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
	}

	public void Load()
	{
		if(!SpoutInputHelper.Spout2InputAvailable())
			return;

		// show
		this.gameObject.SetActive(true);
		this.backgroundActive = true;

		// update content
		this.needsUpdate = true;



		// After startup, choosing this background always opens the source picker and a warning,
		// even when a source was saved before.
		if(!loadedOnStartup())
		{
			Debug.Log(LOG_TAG + " User selected Spout2 input background. Showing list of currently active Spout2 sources.");

			// The helper is looked up once, on the first user-initiated Load.
			this.spoutInputHelper ??= SingletonMonoBehaviour<SpoutInputHelper>.Instance();
			this.spoutInputHelper.StartSpoutSelection(
				this.sourceSelected,
				this.selectionCanceled,
				this.clickedSource);

			InfoWindow.Instance().ShowInfo(L.GetString("spout2_inp_warning_bg"), null, true, false);
		}
	}

	public void Unload()
	{
		if(!SpoutInputHelper.Spout2InputAvailable())
			return;

		// hide
		this.backgroundActive = false;

		// Set so that the next Load reapplies the source to the receiver.
		this.needsUpdate = true;

		this.gameObject.SetActive(false);
		this.Spout2BackgroundImage.gameObject.SetActive(false);

		clearTexture();

		// disable
		if(this.spoutReceiver != null && this.spoutReceiver.enabled)
			this.spoutReceiver.enabled = false;
	}
#endregion				// SETUP



#region CALLBACKS

	private void sourceSelected(string sourceName)
	{
		this.currentSourceName = sourceName;
		// Only a confirmed choice is saved; clickedSource changes the live source without saving
		// it.
		ConfigManager.SetString(ConfigManager.C_SPOUT_BG_SOURCE, this.currentSourceName ?? String.Empty);

		// force update
		needsUpdate = true;
		clearTexture();
	}

	private void selectionCanceled()
	{
		// Cancel falls back to the saved source, undoing any source previewed through
		// clickedSource.
		this.currentSourceName = ConfigManager.GetString(ConfigManager.C_SPOUT_BG_SOURCE, string.Empty);

		// force update
		needsUpdate = true;
		clearTexture();
	}

	private void clickedSource(string sourceName)
	{
		this.currentSourceName = sourceName;

		// force update
		needsUpdate = true;
		clearTexture();
	}

#endregion					// CALLBACKS


#region HELPER

	private bool loadedOnStartup()
	{
		float duration = STARTUP_TIME;
		return Time.time < duration;
	}

	private void clearTexture()
	{
		// TextureHelper paints the current texture white, so an old frame is not shown while the
		// source changes.
		if(SpoutInputHelper.Spout2InputAvailable() && this.spoutReceiver != null && this.spoutReceiver.receivedTexture != null)
		{
			Debug.Log(LOG_TAG + " Clearing Spout2 background receiver texture.");
			TextureHelper.ClearTextureWhite(this.spoutReceiver.receivedTexture);
		}
	}

#endregion					// HELPER

}
