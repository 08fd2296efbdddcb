/*
 * Hosts a browser view on a scene item, builds it from the settings stored in MainItem.ItemInfo,
 * and draws it through a custom cutoff material. InitWebViewAtURL stores the URL and starts
 * StartWebViewWithCurrentConfig, which creates the Vuplex prefab, wires its events and applies
 * resolution, mute, interactivity, flip, crop and background settings before loading the URL
 * through urlInputDone_Text. Config_SetResolution runs a coroutine that rebuilds the render
 * texture and materials and sets initialized; only after that do Update and LateUpdate act. Load
 * failures, crashes and blocked local URLs all end in pageLoadError, which blanks the page and
 * injects a localized error page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using UnityEngine;
using Vuplex.WebView;
using UnityEngine.Rendering;

public class WebItem : MonoBehaviour {

	public SceneItem MainItem;
	public WebItemButtonContainer WebItemButtons;
	public WebItemController WebItemManager;

	public SortingGroup SortingLayerGroup_Item;
	public SortingGroup SortingLayerGroup_ItemControls;
	public Shader CutoffShader;

	public TextAsset ErrorPageHTML;
	public Texture2D ErrorPageImage;

	public Color Color_Highlight;
	public Color Color_Highlight_Interactable;
	public Color Color_Highlight_InteractableOff;
	public Color Color_Highlight_Find;

	public Color Color_CropColorA;
	public Color Color_CropColorB;

	/// <summary>
	/// Written by InitWebViewAtURL and read once by StartWebViewWithCurrentConfig to pick the first
	/// URL to load.
	/// </summary>
	string initialURL = string.Empty;
	/// <summary>
	/// Set only at the end of resolutionUpdatedRebuildRenderSetup; until then Update and LateUpdate
	/// return at once, so no key or button handling happens before the first render setup.
	/// </summary>
	private bool initialized = false;
	/// <summary>
	/// Set by RemovalTriggered and never cleared; it makes LateUpdate re-render every second frame
	/// and makes the crop helper fade 2.2 times faster.
	/// </summary>
	private bool currentlyDeletingThisItem = false;
	/// <summary>
	/// Negative or zero means no highlight. Highlight sets it to π times the blink count, and each
	/// render counts it down while |sin| of it drives the highlight alpha, so every π of time is
	/// one blink.
	/// </summary>
	private float highlightTimer = -1f;
	private float StripeSize = 15f;
	/// <summary>
	/// -1 means idle. SetCrop sets 2.314, but the first render clamps it into 0..1, so the shader
	/// sees 1 and then a fade down to 0.
	/// </summary>
	private float cropHelperSeconds = -1f;

	/// <summary>
	/// Null until StartWebViewWithCurrentConfig runs; most public methods here dereference it
	/// without a check, so they expect the view to have been started.
	/// </summary>
	private WebViewPrefab mainWebViewPrefab;
	/// <summary>
	/// Blit target sized at 1.5 times the web view's pixel size; replaced and the old one destroyed
	/// on every resolution change.
	/// </summary>
	private RenderTexture WebItemRenderTexture;
	/// <summary>
	/// Material made by the web view itself; used only as the blit material that copies the view
	/// texture into WebItemRenderTexture.
	/// </summary>
	private Material webItemMaterial;
	/// <summary>
	/// Built from CutoffShader on each resolution rebuild; it samples WebItemRenderTexture and
	/// carries crop, alpha, highlight, stripe and fade parameters set each render.
	/// </summary>
	private Material cutoffMaterial;

	[SerializeField]
	private ProgressChangeType webViewProgress;
	[SerializeField]
	private List<string> loadScripts;

	/// <summary>
	/// Shared by every instance: the first error page encodes ErrorPageImage to a base64 image
	/// string and later errors reuse it.
	/// </summary>
	private static string errorPageImageStringBase64 = null;

	/// <summary>
	/// Static, so SetForwardKey and SetBackwardKey change navigation keys for every web item at
	/// once.
	/// </summary>
	private static KeyCode keyForward = KeyCode.Mouse4;
	private static KeyCode keyBackward = KeyCode.Mouse3;

	/// <summary>
	/// QuickInput is cached before the platform check; when web items are unsupported Unity
	/// destroys the object at the end of the frame, and Update and LateUpdate also check the
	/// platform flag.
	/// </summary>
	private void Awake() {
		quickInput = QuickInput.Instance();
		if ( !PlatformHelper.SupportsWebItems ) {
			Destroy( gameObject );
		}
	}

	private void Start() {
	}

	private void Update() {
		if ( !PlatformHelper.SupportsWebItems ) {
			return;
		}
		if ( !initialized || mainWebViewPrefab == null ) {
			return;
		}
		checkBackForwardButtons();
	}

	private void LateUpdate() {
		if ( !PlatformHelper.SupportsWebItems ) {
			return;
		}
		if ( !initialized || mainWebViewPrefab == null ) {
			return;
		}
		// While the item is being removed the item is re-rendered every second frame so its fading
		// sprite alpha and the faster crop-helper fade keep reaching the shader.
		if ( currentlyDeletingThisItem && Time.frameCount % 2 == 0 ) {
			OnRenderWebItem();
		}
		scaleWebItemButtons();
	}

	/// <summary>
	/// Rendering entry point; the rebuild coroutine calls it once after creating the materials and
	/// LateUpdate calls it during removal.
	/// </summary>
	public void OnRenderWebItem() {
		setShaderVariablesAndBlit();
	}

	/// <summary>
	/// Two stages: first push per-frame parameters into the cutoff material, then clear the render
	/// texture and blit the browser texture into it through the web view's own material.
	/// </summary>
	private void setShaderVariablesAndBlit() {
		if ( cutoffMaterial != null ) {
			float currentFinalHighlightAlpha = 0;
			// Example: Highlight(2, c) sets the timer to 2π ≈ 6.28; each render subtracts
			// deltaTime·9·TIME_FACTOR and alpha is |sin(timer)| minus 0.1, clamped to 0..1, giving
			// two peaks. At 0 the clamp holds it there and this branch stops running.
			if ( highlightTimer > 0 ) {
				updateCutoffMaterialColors();
				highlightTimer -= Time.deltaTime * 9f * WebItemRenderTrigger.TIME_FACTOR;
				highlightTimer = highlightTimer.ClampBetween( 0, 1000 );
				currentFinalHighlightAlpha = (Mathf.Abs( Mathf.Sin( highlightTimer ) ) - 0.1f).Clamp01();
			}
			Color renderSpriteColor = MainItem.GetSpriteRendererColor();
			cutoffMaterial.SetColor( "_Color", renderSpriteColor );
			cutoffMaterial.SetFloat( "_AlphaMultiplier", MainItem.ItemInfo.WebItemAlphaMultiplier );
			// Subtracting 0.001 before clamping turns near-zero alpha into exactly 0.
			cutoffMaterial.SetFloat( "_Highlight", (currentFinalHighlightAlpha - 0.001f).Clamp01() );
			cutoffMaterial.SetVector( "_Cutoff", MainItem.ItemInfo.WebItemCropLeftRightTopBottom );
			if ( cropHelperSeconds >= 0 ) {
				// Once SetCrop has armed it this stays at or above 0, so the branch keeps running;
				// the clamp holds it at 0 after the fade ends.
				cropHelperSeconds -= Time.deltaTime * (currentlyDeletingThisItem ? 2.2f : 1f) * WebItemRenderTrigger.TIME_FACTOR;
				cropHelperSeconds = cropHelperSeconds.Clamp01();
			}
			cutoffMaterial.SetFloat( "_ShowCropHelper", cropHelperSeconds.Clamp01() );
			// Approximate on-screen width derived from world scale and screen height, e.g. a lossy
			// x scale of 0.2 on a 1080-pixel-high screen gives 216.
			float xScaleInPixels = (transform.lossyScale.x * Screen.height) / 1000f;
			// Below 230 the first mapping applies (10..100 onto 7..1), above 230 the second
			// (230..800 onto 1..0.3); the result is then multiplied by 1.5.
			float pixelFadeoutBasedOnScale = xScaleInPixels.MapAndClamp( 10f, 100f, 7, 1 );
			if ( xScaleInPixels > 230f ) {
				pixelFadeoutBasedOnScale = xScaleInPixels.MapAndClamp( 230, 800, 1f, 0.3f );
			}
			pixelFadeoutBasedOnScale *= 1.5f;
			cutoffMaterial.SetFloat( "_PixelFadeout", pixelFadeoutBasedOnScale );
			// Both branches give 21 at exactly 126, so stripe size changes continuously across the
			// split.
			if ( xScaleInPixels <= 126 ) {
				StripeSize = xScaleInPixels.MapAndClamp( 15f, 126f, 7f, 21f );
			}
			else {
				StripeSize = xScaleInPixels.MapAndClamp( 126f, 1228f, 21f, 41f );
			}
			cutoffMaterial.SetFloat( "_StripeSize", StripeSize );

			// The buttons follow the item sprite's alpha, so they fade with the item.
			WebItemButtons.Alpha = renderSpriteColor.a;
		}

		if ( webItemMaterial != null ) {
			// Swaps in the render texture only to clear its color and depth to transparent, then
			// restores whatever target was active so other rendering is not redirected.
			RenderTexture prevTex = RenderTexture.active;
			RenderTexture.active = WebItemRenderTexture;
			GL.Clear( true, true, Color.clear );
			RenderTexture.active = prevTex;

			// Copies the live browser texture into WebItemRenderTexture, which the cutoff material
			// displays.
			Graphics.Blit( mainWebViewPrefab.WebView.Texture, WebItemRenderTexture, webItemMaterial );
		}
	}

	/// <summary>
	/// Pushes the inspector colors into the shader; needed after Highlight changes Color_Highlight
	/// and whenever the material has been rebuilt.
	/// </summary>
	void updateCutoffMaterialColors() {
		if ( cutoffMaterial != null ) {
			cutoffMaterial.SetColor( "_HighlightColor", Color_Highlight );
			cutoffMaterial.SetColor( "_CropColorA", Color_CropColorA );
			cutoffMaterial.SetColor( "_CropColorB", Color_CropColorB );
		}
	}

	/// <summary>
	/// Resizes the prefab to the unit size from ItemInfo (1 unit per 1000 pixels), waits for the
	/// end of the frame, then reads WebView.Size and builds a fresh cutoff material and render
	/// texture. It ends by rendering once, enabling the mesh renderer and setting initialized.
	/// </summary>
	private System.Collections.IEnumerator resolutionUpdatedRebuildRenderSetup() {
		mainWebViewPrefab.Resize( MainItem.ItemInfo.WebItemSizeInUnityUnits.x, MainItem.ItemInfo.WebItemSizeInUnityUnits.y );
		mainWebViewPrefab.Resolution = 1000f; // Web Item Rendering resolution is set here.
		mainWebViewPrefab.PixelDensity = 1.5f;

		// The web view size and collider scale are read only after this wait, not in the same step
		// as the resize.
		yield return new WaitForEndOfFrame();
		MainItem.SetColliderScaleMultiplier( MainItem.ItemInfo.WebItemSizeInUnityUnits.x, MainItem.ItemInfo.WebItemSizeInUnityUnits.y );
		cutoffMaterial = new Material( CutoffShader );

		// Example: a web view size of 1280×720 gives a 1920×1080 render texture after the 1.5
		// multiplier and int truncation.
		Vector2Int finalWebItemSize = mainWebViewPrefab.WebView.Size;
		float webItemResMultiplier = 1.5f;
		finalWebItemSize.x = (int)(finalWebItemSize.x * webItemResMultiplier);
		finalWebItemSize.y = (int)(finalWebItemSize.y * webItemResMultiplier);

		if ( WebItemRenderTexture != null ) {
			Destroy( WebItemRenderTexture );
		}

		WebItemRenderTexture = new RenderTexture( finalWebItemSize.x, finalWebItemSize.y, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default );
		cutoffMaterial.mainTexture = WebItemRenderTexture;
		mainWebViewPrefab.Material = cutoffMaterial;

		webItemMaterial = mainWebViewPrefab.WebView.CreateMaterial();

		// Trilinear filtering with mipmaps keeps the page readable when the item is scaled down.
		WebItemRenderTexture.filterMode = FilterMode.Trilinear;
		WebItemRenderTexture.anisoLevel = 0;
		WebItemRenderTexture.useMipMap = true;
		WebItemRenderTexture.antiAliasing = 1;

		// The shader receives the render texture's pixel size, used alongside stripe size and
		// pixel fadeout.
		cutoffMaterial.SetFloat( "_WidthPixels", finalWebItemSize.x );
		cutoffMaterial.SetFloat( "_HeightPixels", finalWebItemSize.y );

		updateCutoffMaterialColors();
		OnRenderWebItem();

		// The mesh renderer is enabled only after the first blit, so the prefab is not shown
		// before the render texture holds content.
		mainWebViewPrefab.GetComponentInChildren<MeshRenderer>().enabled = true;
		initialized = true;
	}

	/// <summary>
	/// Example: sortingOrder 5 on an item not pinned within the model gives 6 for both groups; the
	/// collider z becomes 100 − 6/65535 ≈ 99.99991, so higher sorting orders sit slightly closer to
	/// z below 100. The world position sets that z, then the local x and y are reset to 0.5 and 0
	/// while keeping the resulting local z.
	/// </summary>
	public void SetItemSpriteSortingOrder( int sortingOrder ) {
		int computedSortingOrder = sortingOrder + (MainItem.ItemInfo.WithinModelPin_On ? 0 : 1);
		if ( SortingLayerGroup_Item.sortingOrder != computedSortingOrder ) {
			SortingLayerGroup_Item.sortingOrder = computedSortingOrder;
		}
		if ( SortingLayerGroup_ItemControls.sortingOrder != computedSortingOrder ) {
			SortingLayerGroup_ItemControls.sortingOrder = computedSortingOrder;
		}
		float webItemXForZDimension = 100 - ((float)SortingLayerGroup_Item.sortingOrder / 65535);
		Transform ColliderTransform = mainWebViewPrefab.Collider.transform;
		ColliderTransform.position = new Vector3( 0, 0, webItemXForZDimension );
		ColliderTransform.localPosition = new Vector3( 0.5f, 0, ColliderTransform.localPosition.z );
	}

	/// <summary>
	/// When both keys are equal, including both None, checkBackForwardButtons ignores them
	/// entirely.
	/// </summary>
	public static void SetForwardKey( KeyCode pressedKey ) {
		keyForward = pressedKey;
	}

	public static void SetBackwardKey( KeyCode pressedKey ) {
		keyBackward = pressedKey;
	}

	/// <summary>
	/// Called each LateUpdate after initialization so the button container tracks the item's unit
	/// size and current world scale.
	/// </summary>
	private void scaleWebItemButtons() {
		float scaledLoosyX = transform.lossyScale.x;
		WebItemButtons.WebItemAspectOrScaleUpdated( MainItem.ItemInfo.WebItemSizeInUnityUnits.x, MainItem.ItemInfo.WebItemSizeInUnityUnits.y, scaledLoosyX );
	}

	/// <summary>
	/// The buttons are activated even when the platform lacks web items or the game is not playing;
	/// only the view creation is skipped then.
	/// </summary>
	public async void InitWebViewAtURL( string newInitialURL ) {
		initialURL = newInitialURL;
		WebItemButtons.Activate( this );
		if ( !PlatformHelper.SupportsWebItems || !Application.isPlaying ) {
			return;
		}
		await StartWebViewWithCurrentConfig();
	}

	/// <summary>
	/// Order matters: the prefab must finish WaitUntilInitialized before WebView members are
	/// touched, and the URL is loaded last, after every setting is applied.
	/// </summary>
	private async Task StartWebViewWithCurrentConfig() {
		if ( PlatformHelper.SupportsWebItems ) {
			var itemInfo = MainItem.ItemInfo;

			WebItemController.SetUserAgentIfNotSetAndClearDataIfRequestedAndSetWebViewFPS();

			mainWebViewPrefab = WebViewPrefab.Instantiate( itemInfo.WebItemSizeInUnityUnits.x, itemInfo.WebItemSizeInUnityUnits.y );
			mainWebViewPrefab.PixelDensity = 1.5f;

			mainWebViewPrefab.transform.parent = transform;
			mainWebViewPrefab.transform.localPosition = new Vector3( 0, 0, 0 );
			mainWebViewPrefab.transform.localEulerAngles = new Vector3( 0, 180, 0 );
			mainWebViewPrefab.transform.localScale = new Vector3( 1f, 1f, 1f );

			// The stored sensitivity is clamped to 0..1 before the mapping in
			// Config_SetScrollSensitivity.
			Config_SetScrollSensitivity( itemInfo.WebItemScrollSensitivity.Clamp01() );

			// Only one task is awaited here; everything after this line relies on WebView being
			// ready.
			await Task.WhenAll( mainWebViewPrefab.WaitUntilInitialized() );

			// Setup event listeners
			mainWebViewPrefab.WebView.Terminated += ( sender, eventArgs ) => webItemProcessCrashed( eventArgs == null ? TerminationType.Unknown : eventArgs.Type );

			// Inject custom CSS if set
			bool isCustomCSSEnabled = setPageLoadScriptFromCustomCSS();
			// The hash is computed only for the log line below.
			string customCSSHash = HashHelper.ComputeMD5Hash( MainItem.ItemInfo.WebItemCustomCSS == null ? string.Empty : MainItem.ItemInfo.WebItemCustomCSS.Trim() );
			if ( isCustomCSSEnabled ) {
				Debug.Log( "[WebItem] Loading custom CSS for Web Item. CSS hash: " + customCSSHash );
			}
			else {
				Debug.Log( "[WebItem] Web Item has no custom CSS set." );
			}

			// Setup event listeners
			mainWebViewPrefab.WebView.UrlChanged += ( sender, eventArgs ) => {
				// Every navigation writes the new URL into ItemInfo. When local URLs are
				// disallowed, a file: URL is replaced by the invalid-URL error page with the
				// local-file hint.
				pageLoadedSetURL( eventArgs.Url );
				if ( !itemInfo.WebItemAllowLocalURLs && eventArgs.Url.StartsWith( "file:", StringComparison.InvariantCultureIgnoreCase ) ) {
					pageLoadError( null, true, eventArgs.Url, false, true );
				}
			};

			string urlToLoad = "";
			if ( initialURL != null && StringHelper.TrimAndLower( initialURL ).StartsWith( "file:" ) && !itemInfo.WebItemAllowLocalURLs ) {
				urlToLoad = "https://" + initialURL;
			}
			else {
				urlToLoad = initialURL;
			}

			// On Page Load Progress Changed
			mainWebViewPrefab.WebView.LoadProgressChanged += ( sender, eventArgs ) => {
				if ( WebItemConstants.DETAILED_LOG ) {
					Debug.Log( "[WebItem] Page load progress changed: " + eventArgs.Type.ToString() + "(" + eventArgs.Progress.ToString() + ")" );
				}

				// Zoom is reapplied on every progress event, and the first event also allows the
				// item to be deleted when dragged off screen.
				Config_SetZoomLevel( MainItem.ItemInfo.WebItemZoomPercent );
				canNowBeDeletedIfDraggedOffScreen();
				webViewProgress = eventArgs.Type;
			};
			// Turned off here; Config_SetBackgroundTransparent later sets it from the item setting
			// and reloads.
			mainWebViewPrefab.WebView.SetDefaultBackgroundEnabled( false );
			mainWebViewPrefab.DragMode = DragMode.DragWithinPage;
			mainWebViewPrefab.DragThreshold = 0f;
			mainWebViewPrefab.Resolution = 1000;
			// Network load failures go to pageLoadError through loadFailed.
			mainWebViewPrefab.WebView.LoadFailed += loadFailed;

			// Downloads
			bool doDownloads = false;
			var iwd = ( mainWebViewPrefab.WebView as IWithDownloads );
			iwd.SetDownloadsEnabled( doDownloads );
			if ( doDownloads ) {
				iwd.DownloadProgressChanged += ( sender, eventArgs ) => {
					Debug.Log( "[WebItem] " + string.Format( @"DownloadProgressChanged:
                    Type: {0},
                    Url: {1},
                    Progress: {2},
                    Id: {3},
                    FilePath: {4},
                    ContentType: {5}", eventArgs.Type, eventArgs.Url, eventArgs.Progress, eventArgs.Id, eventArgs.FilePath, eventArgs.ContentType ) );
					if ( eventArgs.Type == ProgressChangeType.Finished ) {
						Debug.Log( "[WebItem] Download finished." );
					}
				};
			}

			// Setup Other

			mainWebViewPrefab.gameObject.layer = gameObject.layer;
			// The prefab and its children move to this object's layer so the item camera renders
			// them like the rest of the item.
			mainWebViewPrefab.transform.SetChildLayers( gameObject.layer );

			// Only the first MeshCollider found under this object is adjusted; its local y is set
			// to 0 while x and z are kept.
			Component webCollider = gameObject.GetComponentInChildren<MeshCollider>();
			Vector3 webColliderPosition = webCollider.transform.localPosition;
			webColliderPosition.y = 0;
			webCollider.transform.localPosition = webColliderPosition;

			Camera currentCam = ItemController.Instance().ItemCamera;
			mainWebViewPrefab.SetCamera( currentCam );

			mainWebViewPrefab.WebView.MessageEmitted += ( sender, eventArgs ) => {
				if ( eventArgs == null || eventArgs.Value == null ) {
					return;
				}
				// Length·2 approximates the UTF-16 byte size, e.g. 700,000 characters count as
				// 1,400,000 bytes; messages above 1.3 MB by this measure, or empty ones, are
				// dropped before webItemReceivedMessage.
				long rawMessageBytes = eventArgs.Value.Length * 2;
				float maxMBytes = 1.3f;
				bool payloadTooLarge = rawMessageBytes > maxMBytes.MegabytesToBytes();
				bool payloadEmpty = rawMessageBytes < 1;
				if ( payloadTooLarge || payloadEmpty ) {
					return;
				}
				webItemReceivedMessage( sender, eventArgs );
			};

			// Setup config
			await SingletonMonoBehaviour<AsyncHelper>.Instance().WaitOneFrameAsync();

			// Pixel sizes are clamped to the min/max constants before Config_SetResolution, which
			// also starts the render rebuild coroutine that sets initialized.
			Config_SetResolution( SetResolutionType.Both,
				itemInfo.WebItemSizeInPixels.x.ClampBetween( WebItemConstants.MIN_WEB_ITEM_RES_XY.x, WebItemConstants.MAX_WEB_ITEM_RES_XY.x ),
				itemInfo.WebItemSizeInPixels.y.ClampBetween( WebItemConstants.MIN_WEB_ITEM_RES_XY.y, WebItemConstants.MAX_WEB_ITEM_RES_XY.y )
			);
			Set_Mute( itemInfo.WebItemMuted );
			// No highlight blink when the item is first set up.
			Set_Interactable( itemInfo.WebItemInteractable, doHighlighting: false );

			// Flipped
			if ( itemInfo.IsFlipped ) {
				// Only a flip is applied; a new prefab starts with positive x scale, which already
				// means unflipped.
				SetFlipped( true );
			}

			// Crop
			SetCrop( Direction.Left, itemInfo.WebItemCropLeftRightTopBottom.x.Clamp01() );
			// Each SetCrop writes one edge and re-sends all four as the input dead zone. Items
			// younger than 0.673 seconds skip the crop helper, so it does not flash when an item
			// is created.
			SetCrop( Direction.Right, itemInfo.WebItemCropLeftRightTopBottom.y.Clamp01() );
			SetCrop( Direction.Top, itemInfo.WebItemCropLeftRightTopBottom.z.Clamp01() );
			SetCrop( Direction.Bottom, itemInfo.WebItemCropLeftRightTopBottom.w.Clamp01() );
			// This triggers a Reload before the first LoadUrl below.
			Config_SetBackgroundTransparent( itemInfo.WebItemAllowTransparentBackground );
			MainItem.SetWebItemSortingOrderBasedOnMainItem();
			mainWebViewPrefab.LogConsoleMessages = false;

			urlInputDone_Text( urlToLoad );
		}
	}

	/// <summary>
	/// Cancelled input dialogs are ignored.
	/// </summary>
	private void urlInputDone_TextInputResult( TextInputResult obj ) {
		if ( obj.Success ) {
			urlInputDone_Text( obj.TextResultTrimmed );
		}
	}

	private void urlInputDone_Text( string textResultTrimmed ) {
		try {
			bool isCrashURL = WebItemHelper.IsCrashURL( textResultTrimmed );
			if ( !textResultTrimmed.StartsWith( "http://", StringComparison.InvariantCultureIgnoreCase ) && !textResultTrimmed.StartsWith( "https://", StringComparison.InvariantCultureIgnoreCase ) && !MainItem.ItemInfo.WebItemAllowLocalURLs ) {
				textResultTrimmed = "https://" + textResultTrimmed;
			}
			MainItem.ItemInfo.WebItemURL = textResultTrimmed;
			if ( !isCrashURL ) {
				mainWebViewPrefab.WebView.LoadUrl( textResultTrimmed );
			}
			else {
				webItemProcessCrashed( TerminationType.Crashed );
			}
		}
		catch {
			pageLoadError( null, true, textResultTrimmed, false, false );
			MainItem.ItemInfo.WebItemURL = textResultTrimmed;
		}
		checkIfUnregisterDiscordReactiveItem( textResultTrimmed );
	}

	private void pageLoadedSetURL( string url ) {
		MainItem.ItemInfo.WebItemURL = url;
	}

	/// <summary>
	/// Reloads by loading the stored URL again through urlInputDone_Text rather than calling
	/// WebView.Reload.
	/// </summary>
	public void ReloadWebItemPage() {
		urlInputDone_Text( MainItem.ItemInfo.WebItemURL );
	}

	/// <summary>
	/// Acts only while the pointer is over this item and it is interactable; the backward key is
	/// checked first, so only one navigation happens per frame.
	/// </summary>
	private void checkBackForwardButtons() {
		if ( keyForward == keyBackward ) {
			return;
		}
		if ( PointerIsOverThisItemAndItemIsInteractable() ) {
			if ( keyBackward != KeyCode.None && Input.GetKeyDown( keyBackward ) ) {
				mainWebViewPrefab.WebView.GoBack();
				return;
			}
			else if ( keyForward != KeyCode.None && Input.GetKeyDown( keyForward ) ) {
				mainWebViewPrefab.WebView.GoForward();
				return;
			}
		}
	}

	/// <summary>
	/// The termination type is not used; every termination shows the same crash page.
	/// </summary>
	private void webItemProcessCrashed( TerminationType terminationType ) {
		Debug.LogError( "[WebItem] Web item process crashed." );
		mainWebViewPrefab.WebView.LoadUrl( "about:blank" );
		pageLoadError( null, false, null, true, false );
	}

	private void loadFailed( object sender, LoadFailedEventArgs e ) {
		pageLoadError( e, false, null, false, false );
	}

	/// <summary>
	/// The current URL is saved before loading about:blank because the UrlChanged handler would
	/// overwrite ItemInfo with about:blank; ten frames later the saved URL is restored. This keeps
	/// reloads and saved state pointing at the failing page, not the error page.
	/// </summary>
	private async void pageLoadError( LoadFailedEventArgs loadErrorArgs, bool isURLError, string urlErrorURL, bool isCrash, bool mayBeLocalFile ) {
		string url = MainItem.ItemInfo.WebItemURL;

		mainWebViewPrefab.WebView.LoadUrl( "about:blank" );
		for ( int i = 0; i < 10; i++ ) {
			await SingletonMonoBehaviour<AsyncHelper>.Instance().WaitOneFrameAsync();
		}

		MainItem.ItemInfo.WebItemURL = url;
		if ( errorPageImageStringBase64 == null ) {
			errorPageImageStringBase64 = TextureExtensions.HTML_IMG_BASE64_PREFIX + (ErrorPageImage.EncodeToBase64String( TextureExtensions.EncodeTextureTo.PNG ));
		}

		string stringError1;
		string stringError2;
		string stringError3;
		string stringError4;
		string thrownExceptionsLink1;
		string theJSDoingImageLinkA;
		string theJSDoingImageLinkB;
		string isLocalFileString;
		// Priority is URL error, then crash, then load failure; only that last branch reads
		// loadErrorArgs, so it needs non-null args.
		if ( isURLError ) {
			Debug.LogWarning( "[WebItem] Web Item tried to load invalid URL: " + urlErrorURL );

			stringError1 = L.GetString( "web_item_html_error_1" );
			stringError2 = L.GetString( "web_item_html_error_alt_2" );
			stringError3 = string.Empty;
			stringError4 = "Code: INVALID_URL";

			theJSDoingImageLinkA = "";
			thrownExceptionsLink1 = "<a href='https://callelin.com/web-items/'>" + "";
			theJSDoingImageLinkB = "</a>";
			isLocalFileString = L.GetString( "web_item_local_file" );
		}
		else if ( isCrash ) {
			Debug.LogWarning( "[WebItem] Web Item crashed while trying to load page." );
			stringError1 = L.GetString( "web_item_html_error_tab_crash" );
			stringError2 = string.Empty;
			stringError3 = string.Empty;
			stringError4 = string.Empty;

			theJSDoingImageLinkA = "";
			thrownExceptionsLink1 = "<a href='https://callelin.com/web-items/'>" + "";
			theJSDoingImageLinkB = "</a>";
			isLocalFileString = "";
		}
		else {
			Debug.LogWarning( "[WebItem] Web Item tried to load URL but failed with error \"" + loadErrorArgs.NativeErrorCode + "\". URL was: " + loadErrorArgs.Url );

			stringError1 = L.GetString( "web_item_html_error_1" );
			stringError2 = L.GetString( "web_item_html_error_2" );
			stringError3 = L.GetString( "web_item_html_error_3" );
			stringError4 = "Code: " + loadErrorArgs.NativeErrorCode;

			theJSDoingImageLinkA = "";
			thrownExceptionsLink1 = "<a href='https://callelin.com/web-items/'>" + "";
			theJSDoingImageLinkB = "</a>";
			isLocalFileString = L.GetString( "web_item_local_file" );
		}

		// Fills the placeholders in the HTML template; VTS_REPLACE_1 always gets the generic error
		// title, whichever case applies.
		string theJSdoingTheImageSubstitution = ErrorPageHTML.text.Replace( "VTS_REPLACE_1", L.GetString( "web_item_html_error_1" ) )
			.Replace( "VTS_REPLACE_2", stringError1 )
			.Replace( "VTS_REPLACE_3", stringError2 )
			.Replace( "VTS_REPLACE_4", stringError3 )
			.Replace( "VTS_REPLACE_5", stringError4 )
			.Replace( "VTS_REPLACE_6", L.GetString( "reset_general_b" ) )
			.Replace( "VTS_REPLACE_JS", theJSDoingImageLinkA )
			.Replace( "VTS_REPLACE_LOCAL_FILE", isLocalFileString )
			.Replace( "VTS_LINK_A", thrownExceptionsLink1 )
			.Replace( "VTS_LINK_B", theJSDoingImageLinkB )
			.Replace( "VTS_REPLACE_IMG", errorPageImageStringBase64 );

		// The helper wraps the finished HTML in script that replaces the blank page's content.
		await mainWebViewPrefab.WebView.ExecuteJavaScript( WebItemHelper.GetReplacementJavascript( theJSdoingTheImageSubstitution ) );
	}

	/// <summary>
	/// Requires a DefaultPointerInputDetector on the prefab's collider; a disabled collider
	/// (non-interactable item) is handled by that detector.
	/// </summary>
	public bool PointerIsOverThisItemAndItemIsInteractable() {
		return mainWebViewPrefab.Collider.GetComponent<DefaultPointerInputDetector>().IsInteractableAndPointerHovering();
	}

	/// <summary>
	/// The sign of x scale encodes the flip, so the call is idempotent: scale.x 1 with flipped true
	/// becomes −1, and a second call leaves it at −1.
	/// </summary>
	public void SetFlipped( bool flipped ) {
		Vector3 localScaleNonHR = mainWebViewPrefab.transform.localScale;
		if ((localScaleNonHR.x < 0) != flipped) {
			localScaleNonHR.x *= -1;
			mainWebViewPrefab.transform.localScale = localScaleNonHR;
		}
		MainItem.ItemInfo.IsFlipped = flipped;
	}

	/// <summary>
	/// Blink count is clamped to 1..10, e.g. 3 gives a timer of 3π ≈ 9.42.
	/// </summary>
	public void Highlight( int blinks, Color highlightColor ) {
		Color_Highlight = highlightColor;
		highlightTimer = Mathf.PI * (blinks.ClampBetween( 1, 10 ));
		updateCutoffMaterialColors();
	}

	/// <summary>
	/// Cached in Awake; every Clicked_ handler returns early unless it reports ready.
	/// </summary>
	QuickInput quickInput;

	public void Clicked_Config() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		WebItemController.Instance().ShowWebItemConfigForItem( this );
	}

	public void Clicked_Interaction() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		Set_Interactable( !MainItem.ItemInfo.WebItemInteractable, doHighlighting: true );
	}

	/// <summary>
	/// Disabling the collider stops pointer input to the page; SyncToggles updates the manager's
	/// toggles to the new state.
	/// </summary>
	public void Set_Interactable( bool newInteractable, bool doHighlighting = true ) {
		MainItem.ItemInfo.WebItemInteractable = newInteractable;
		mainWebViewPrefab.Collider.enabled = newInteractable;
		if ( doHighlighting ) {
			Highlight( 1, newInteractable ? Color_Highlight_Interactable : Color_Highlight_InteractableOff );
		}
		WebItemManager.SyncToggles();
	}

	public void Clicked_Lock() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		MainItem.ToggleLock();
		WebItemManager.SyncToggles();
	}

	public void Clicked_Mute() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		MainItem.ItemInfo.WebItemMuted = !MainItem.ItemInfo.WebItemMuted;
		Set_Mute( MainItem.ItemInfo.WebItemMuted );
		WebItemManager.SyncToggles();
	}

	/// <summary>
	/// Muting works only when the web view is a StandaloneWebView. Once removal has been triggered
	/// on MainItem, or MainItem is missing, the view is muted whatever the argument says.
	/// </summary>
	public void Set_Mute( bool muted ) {
		IWithMutableAudio mutableAudio = mainWebViewPrefab.WebView as StandaloneWebView;
		if ( MainItem != null && !MainItem.RemovalTriggered() ) {
			if ( mutableAudio != null ) {
				mutableAudio.SetAudioMuted( muted );
			}
		}
		else {
			if ( mutableAudio != null ) {
				mutableAudio.SetAudioMuted( true );
			}
		}
	}

	public void Clicked_URL() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		string currentURL = MainItem.ItemInfo.WebItemURL;
		// The -1 character limit is passed as is; the dialog reports its result to
		// urlInputDone_TextInputResult.
		QuickInput.Instance().AskForText( "WebItemURLRequest", urlInputDone_TextInputResult, characterLimit: -1,
			prefillText: currentURL, topText: L.GetString( "webitem_input_url" ), showWhenEmpty: L.GetString( "webitem_input_url" ) );
	}

	public void Clicked_Reload() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		ReloadWebItemPage();
	}

	public void Clicked_Forward() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		mainWebViewPrefab.WebView.GoForward();
	}

	public void Clicked_Backward() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		mainWebViewPrefab.WebView.GoBack();
	}

	public void Clicked_Delete() {
		if ( !quickInput.IsReadyAndCanBeOpened() ) {
			return;
		}
		MainItem.RemoveItem();
	}

	/// <summary>
	/// The 0..1 input maps to an offset of ±0.14837022 around 0.148222. Examples: 0.5 gives
	/// 0.148222, 1 gives 0.29659222, and 0 gives −0.00014822, which the 0..5 clamp turns into 0.
	/// </summary>
	public void Config_SetScrollSensitivity( float newScrollSensitivityBetweenZeroAndOne ) {
		float scrollSensitivityMin = 0.148222f;
		float scrollSensitivityMaxOffset = 0.14837022f;
		float scrollSensitivityLerped = (scrollSensitivityMin + newScrollSensitivityBetweenZeroAndOne.MapAndClamp( 0f, 1f, -scrollSensitivityMaxOffset, scrollSensitivityMaxOffset )).ClampBetween( 0, 5 );
		if ( scrollSensitivityLerped > 0.7f ) {
			float diffAbove = scrollSensitivityLerped - 0.7f;
			scrollSensitivityLerped = 0.7f + (diffAbove * 1.236f);
		}
		else if ( scrollSensitivityLerped <= 0.00001f ) {
			scrollSensitivityLerped = 0;
		}
		mainWebViewPrefab.ScrollingSensitivity = scrollSensitivityLerped;
	}

	/// <summary>
	/// The page is reloaded so the background change shows at once.
	/// </summary>
	public void Config_SetBackgroundTransparent( bool transparent ) {
		MainItem.ItemInfo.WebItemAllowTransparentBackground = transparent;
		mainWebViewPrefab.WebView.SetDefaultBackgroundEnabled( !transparent );
		mainWebViewPrefab.WebView.Reload();
	}

	/// <summary>
	/// ItemInfo keeps the value clamped to 25..500, while the web view receives the value as
	/// passed.
	/// </summary>
	public void Config_SetZoomLevel( int newZoomPercent ) {
		var sw = ( mainWebViewPrefab.WebView as Vuplex.WebView.StandaloneWebView );
		MainItem.ItemInfo.WebItemZoomPercent = newZoomPercent.ClampBetween( 25, 500 );
		sw.SetZoomPercent( newZoomPercent );
	}

	/// <summary>
	/// Pixels are clamped to the min/max constants, but unit size is derived from the raw value at
	/// 1000 pixels per unit, e.g. 1920 gives 1.92 units. Every call rebuilds the render setup.
	/// </summary>
	public void Config_SetResolution( SetResolutionType resType, float resX, float resY ) {
		float pixels = 1000f;
		if ( resType == SetResolutionType.X || resType == SetResolutionType.Both ) {
			MainItem.ItemInfo.WebItemSizeInPixels.x = (int)(resX.ClampBetween( WebItemConstants.MIN_WEB_ITEM_RES_XY.x, WebItemConstants.MAX_WEB_ITEM_RES_XY.x ));
			MainItem.ItemInfo.WebItemSizeInUnityUnits.x = resX / pixels;
		}
		if ( resType == SetResolutionType.Y || resType == SetResolutionType.Both ) {
			MainItem.ItemInfo.WebItemSizeInPixels.y = (int)(resY.ClampBetween( WebItemConstants.MIN_WEB_ITEM_RES_XY.y, WebItemConstants.MAX_WEB_ITEM_RES_XY.y ));
			MainItem.ItemInfo.WebItemSizeInUnityUnits.y = resY / pixels;
		}
		StartCoroutine( resolutionUpdatedRebuildRenderSetup() );
	}

	/// <summary>
	/// The crop amount goes into the x/y/z/w slot for left/right/top/bottom, and all four are sent
	/// to the web view as its dead zone; other directions change nothing but still re-send the dead
	/// zone.
	/// </summary>
	public void SetCrop( Direction cropDirection, float cropAmount ) {
		updateCutoffMaterialColors();
		switch ( cropDirection ) {
			case Direction.Left:
				MainItem.ItemInfo.WebItemCropLeftRightTopBottom.x = cropAmount;
				break;
			case Direction.Right:
				MainItem.ItemInfo.WebItemCropLeftRightTopBottom.y = cropAmount;
				break;
			case Direction.Top:
				MainItem.ItemInfo.WebItemCropLeftRightTopBottom.z = cropAmount;
				break;
			case Direction.Bottom:
				MainItem.ItemInfo.WebItemCropLeftRightTopBottom.w = cropAmount;
				break;
			default:
				break;
		}
		((Vuplex.WebView.Internal.BaseWebView)mainWebViewPrefab.WebView).SetDeadZone( MainItem.ItemInfo.WebItemCropLeftRightTopBottom.x,
			MainItem.ItemInfo.WebItemCropLeftRightTopBottom.y, MainItem.ItemInfo.WebItemCropLeftRightTopBottom.z, MainItem.ItemInfo.WebItemCropLeftRightTopBottom.w );
		if ( MainItem.GetItemAgeSeconds() > 0.673f ) {
			cropHelperSeconds = 2.314f;
		}
	}

	/// <summary>
	/// Read by the cutoff material on the next render.
	/// </summary>
	public void SetAlpha( float newAlpha ) {
		MainItem.ItemInfo.WebItemAlphaMultiplier = newAlpha;
	}

	public void AllowLocalFiles( bool newLocalAllowed ) {
		MainItem.ItemInfo.WebItemAllowLocalURLs = newLocalAllowed;
	}

	private bool canBeDeletedByDraggingOffScreen = false; // Don't delete while loading...

	/// <summary>
	/// Reports true until the first load-progress event, so a loading item cannot be judged off
	/// screen.
	/// </summary>
	public bool IsOnScreen() {
		if ( !canBeDeletedByDraggingOffScreen ) {
			return true;
		}
		return mainWebViewPrefab.GetComponentInChildren<MeshRenderer>().isVisible;
	}

	/// <summary>
	/// Display time is clamped to 0.1..3 seconds.
	/// </summary>
	public void ShowButtonsForSeconds( float timeToShow ) {
		WebItemButtons.ShowForAtLeastSeconds( timeToShow.ClampBetween( 0.1f, 3 ) );
	}

	/// <summary>
	/// Replies only to the exact request string (after trimming, under 1024 characters) and only
	/// when the item has an instance UUID; the reply is a JSON message carrying that UUID.
	/// </summary>
	private void webItemReceivedMessage( object sender, EventArgs<string> message ) {
		if ( WebItemManager.ShouldLogWebMessages() ) {
			Debug.Log( "[WebItem] Received message from Web Item: " + message.Value );
		}
		if ( message.Value.Length < 1024 && StringHelper.EQ( message.Value.Trim(), "vts_web_item_request_item_id" ) && MainItem != null && MainItem.ItemInfo != null && MainItem.ItemInfo.ItemInstanceUUID != null ) {
			mainWebViewPrefab.WebView.PostMessage( "{\"apiName\": \"VTubeStudioWebItemAPI\", \"messageType\": \"ItemID\", \"value\": \"" + MainItem.ItemInfo.ItemInstanceUUID + "\"}" );
		}
	}

	/// <summary>
	/// The zoom value comes back asynchronously through the MessageEmitted listener, not as a
	/// return value.
	/// </summary>
	private void zoomLevelReadout() {
		getZoomLevel();
	}

	private async void getZoomLevel() {
		await mainWebViewPrefab.WebView.ExecuteJavaScript( "var browserZoomLevel = Math.round(window.devicePixelRatio * 100); vuplex.postMessage('\"vts_web_item_internal_zoom_feedback\":' + browserZoomLevel );" );
	}

	/// <summary>
	/// The script collects img elements whose src ends exactly in .jpg, .jpeg, .png or .webp
	/// (case-sensitive, so "a.PNG" or "a.png?x=1" are skipped), loads each to read its size, and
	/// posts a sorted list. Images that fail to load are left out.
	/// </summary>
	public void PageImageReadout() {
		checkImages();
	}

	private async void checkImages() {
		await mainWebViewPrefab.WebView.ExecuteJavaScript( @"(async () => {
                // Define the check function
                async function check() {
                    // Select all img elements on the page
                    var images = document.querySelectorAll('img');
            
                    // Initialize an array to store the formatted image strings
                    var formattedImageStrings = [];

                    // Function to preload images and get their dimensions
                    function preloadImage(url) {
                        return new Promise(function(resolve, reject) {
                            var img = new Image();
                            img.onload = function() {
                                resolve({ src: url, width: img.width, height: img.height });
                            }
                            img.onerror = function() {
                                reject();
                            }
                            img.src = url;
                        });
                    }

                    // Array to store promises for image preloading
                    var preloadPromises = [];

                    // Loop through each img element
                    images.forEach(function(img) {
                        // Get the image source URL
                        var src = img.getAttribute('src');

                        // Check if the source ends with .jpg, .jpeg, .png, or .webp
                        if (src && (src.endsWith('.jpg') || src.endsWith('.jpeg') || src.endsWith('.png') || src.endsWith('.webp'))) {
                            // Construct absolute URL
                            var absoluteUrl = new URL(src, window.location.href).href;

                            // Preload the image and store its dimensions
                            preloadPromises.push(preloadImage(absoluteUrl).then(function(imageInfo) {
                                // Format the image string
                                var formattedImageString = absoluteUrl + ' ---x-x-x--- ' + imageInfo.width + 'x' + imageInfo.height;

                                // Add the formatted image string to the array
                                formattedImageStrings.push(formattedImageString);
                            }).catch(function() {
                                // Handle errors if image loading fails
                                console.error('Error loading image:', src);
                            }));
                        }
                    });

                    // Wait for all image preloading promises to resolve
                    await Promise.all(preloadPromises);

                    // Sort the array alphabetically
                    formattedImageStrings.sort();

                    // Return the array of formatted image strings
                    return formattedImageStrings;
                }

                // Call the check function and send the result back
                const result = await check();
                vuplex.postMessage('""vtube_studio_png_scan_result"":' + JSON.stringify(result) );
            })()" );
	}

	/// <summary>
	/// Returns early unless the selection window is ready. Entries are sorted by pixel area,
	/// largest first, e.g. 800×600 (480,000) comes before 1024×256 (262,144).
	/// </summary>
	private void showImageList() {
		if ( !MultiSelectionWindow.GetInstance().IsReady() ) {
			return;
		}

		var request = new MultiSelectionWindowRequest();
		request.AllowedItems = -1;
		request.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
		request.HideCancelButton = true;
		request.ShowHelp = true;
		request.HelpString = L.GetString( "webitem_config_help" );
		request.ExplanationString = L.GetString( "webitem_config_main" );
		request.GenericPerRequestData = "";
		request.DeactivateSecondaryBackground = true;

		imageInfoList.Sort( ( x, y ) => (y.Height * y.Width).CompareTo( x.Height * x.Width ) );

		foreach ( var item in imageInfoList ) {
			request.AddNewItemWithIDFromBuilder()
				.SetRequestType( MultiSelectionRequestUIEntryType.SingleSelectionWithIcon )
				.SetInfoType( MultiSelectionRequestUIInfoType.None )
				.SetFirstLine( item.URL )
				.SetSecondLine( item.Width.ToString() + "x" + item.Height.ToString() )
				.SetOnlyIntegers( true )
				.SetMinValue( 256 )
				.SetMaxValue( 2048 )
				.SetGenericData( "x" )
				.SetDefaultValue( 1024 )
				.SetCurrentValue( 1024 )
				.SetInitialValue( 1024 )
				.SetSelfDownloadingIconURL( item.URL )
				.SetIconScaling( SelfDownloadingImageScaling.ScaleDownAccordingToResolution )
				.SetIconType( MultiSelectionRequestUIIconType.Unmasked );
		}

		MultiSelectionWindow.GetInstance().ShowForResult( request );
	}

	private class ImageInfo {
		public string URL {
			get; set;
		}
		public int Width {
			get; set;
		}
		public int Height {
			get; set;
		}
	}
	private List<ImageInfo> imageInfoList = new List<ImageInfo>();

	/// <summary>
	/// Destroys the button container separately from this object before destroying this object.
	/// </summary>
	public void ThisIsNotAWebItemSoDestroyWebView() {
		if ( WebItemButtons != null ) {
			if ( WebItemButtons.gameObject != null ) {
				Destroy( WebItemButtons.gameObject );
			}
		}
		if ( gameObject != null ) {
			Destroy( gameObject );
		}
	}

	/// <summary>
	/// Only writes a log line.
	/// </summary>
	public void ReleaseResources() {
		Debug.Log( "[WebItem] Releasing Web Item resources." );
	}

	/// <summary>
	/// The delayed mute is invoked by method name, so renaming itemDeletedMuteAudio would silently
	/// stop it.
	/// </summary>
	public void RemovalTriggered() {
		currentlyDeletingThisItem = true;
		Invoke( "itemDeletedMuteAudio", 0.6f );
	}

	void itemDeletedMuteAudio() {
		Set_Mute( true );
	}

	/// <summary>
	/// Runs on every progress event; the flag set here is never cleared, and the off-screen delete
	/// is skipped while the item is being dragged.
	/// </summary>
	void canNowBeDeletedIfDraggedOffScreen() {
		canBeDeletedByDraggingOffScreen = true;
		if ( !IsOnScreen() && MainItem != null ) {
			if ( !MainItem.IsDragging() ) {
				MainItem.DeleteIfOffScreen( true );
			}
		}
	}

	/// <summary>
	/// CSS that is whitespace or 3 characters or fewer after trimming and removing newlines
	/// produces no script, e.g. "a{}". The untrimmed text is URI-encoded and decoded in the page,
	/// so quotes and newlines cannot break the JavaScript string literal.
	/// </summary>
	private static string getPageLoadScriptToInjectCSS( string css ) {
		if ( css == null || css.IsNullOrEmptyOrWhitespace() ) {
			return string.Empty;
		}
		string removeNewLines = System.Text.RegularExpressions.Regex.Replace( css.Trim(), @"\r\n?|\n", string.Empty );
		if ( removeNewLines.IsNullOrEmptyOrWhitespace() || removeNewLines.Length <= 3 ) {
			return string.Empty;
		}
		string encodedCSS = Uri.EscapeDataString( css ); // Fully encode URI to handle all edge cases
		return "" + "const VTubeStudioInjectedCustomCSS = document.createElement('style');" + "" + "VTubeStudioInjectedCustomCSS.innerHTML = decodeURIComponent('" + encodedCSS + "');" + "" + "document.querySelector('head').appendChild(VTubeStudioInjectedCustomCSS);";
	}

	/// <summary>
	/// Clears PageLoadScripts first so repeated calls do not stack scripts; the script is added
	/// only when custom CSS is on. The return value depends only on the script text, not on that
	/// switch.
	/// </summary>
	private bool setPageLoadScriptFromCustomCSS() {
		currentlyLoadedCSS = MainItem.ItemInfo.WebItemCustomCSS == null ? string.Empty : MainItem.ItemInfo.WebItemCustomCSS.Trim();
		string scriptCSS = getPageLoadScriptToInjectCSS( MainItem.ItemInfo.WebItemCustomCSS );

		mainWebViewPrefab.WebView.PageLoadScripts.Clear();
		if ( MainItem.ItemInfo.WebItemUseCustomCSS ) {
			mainWebViewPrefab.WebView.PageLoadScripts.Add( scriptCSS );
		}
		loadScripts = mainWebViewPrefab.WebView.PageLoadScripts;
		return !scriptCSS.IsNullOrEmptyOrWhitespace() && scriptCSS.Length > 4;
	}

	/// <summary>
	/// Both hashes are taken before setPageLoadScriptFromCustomCSS updates currentlyLoadedCSS,
	/// which is why the comparison sees the old text. Turning custom CSS on or off without changing
	/// its text reloads only when forced.
	/// </summary>
	public void CustomCSSMayHaveChanged( bool forcePageReload ) {
		string newCSS = MainItem.ItemInfo.WebItemCustomCSS == null ? string.Empty : MainItem.ItemInfo.WebItemCustomCSS.Trim();
		string hashCurrent = HashHelper.ComputeMD5Hash( currentlyLoadedCSS );
		string hashNew = HashHelper.ComputeMD5Hash( newCSS );
		bool hasCSSChanged = !hashCurrent.Equals( hashNew );
		bool isCurrentlyLoadingCustomCSS = setPageLoadScriptFromCustomCSS();
		Debug.Log( "[WebItem] Done editing custom CSS. CSS hash before/after: " + hashCurrent + " => " + hashNew + "." );
		string currentCSSUsageMessage = isCurrentlyLoadingCustomCSS ? "Currently, custom CSS is set and not empty." : "Currently, no custom CSS is set (custom CSS is empty).";
		if ( hasCSSChanged ) {
			Debug.Log( "[WebItem] CSS has changed. Will reload page to apply new custom CSS. " + currentCSSUsageMessage );
		}
		else {
			Debug.Log( "[WebItem] CSS has not changed. " + currentCSSUsageMessage );
		}
		Debug.Log( "[WebItem] Custom CSS is turned " + StringHelper.OnOff( MainItem.ItemInfo.WebItemUseCustomCSS ) + " for this Web Item." );
		if ( forcePageReload ) {
			Debug.Log( "[WebItem] Will reload page now (force-reload requested)." );
			urlInputDone_Text( MainItem.ItemInfo.WebItemURL );
		}
		else if ( hasCSSChanged ) {
			Debug.Log( "[WebItem] Will reload page now because custom CSS has changed." );
			urlInputDone_Text( MainItem.ItemInfo.WebItemURL );
		}
		else {
			Debug.Log( "[WebItem] No CSS change detected, page will not be reloaded." );
		}
	}

	/// <summary>
	/// The IsDiscordReactiveWebItem flag is cleared once a loaded URL lacks either the stored user
	/// ID or the fixed host string; it is never set back here.
	/// </summary>
	private void checkIfUnregisterDiscordReactiveItem( string fullURLNonNull ) {
		if ( MainItem.ItemInfo.IsDiscordReactiveWebItem && MainItem.ItemInfo.DiscordReactiveUserID != null && MainItem.ItemInfo.DiscordReactiveUserID.Length > 0 ) {
			if ( !(fullURLNonNull.ContainsCaseInsensitive( MainItem.ItemInfo.DiscordReactiveUserID ) && fullURLNonNull.ContainsCaseInsensitive( "reactive.fugi.tech" )) ) {
				MainItem.ItemInfo.IsDiscordReactiveWebItem = false;
			}
		}
	}

	/// <summary>
	/// Trimmed CSS text last installed as a page load script, compared by hash in
	/// CustomCSSMayHaveChanged.
	/// </summary>
	[SerializeField]
	private string currentlyLoadedCSS = string.Empty;
}
