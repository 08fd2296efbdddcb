/*
 * Runs one item placed in the scene. Initialize loads its visuals through LoadSprite: a static
 * image, a frame folder, a GIF, a video, a web page or a Live2D model. It then swaps the collider
 * for a trigger box and computes render ordering in setItemOrder. Afterwards Update advances
 * animation frames and applies scroll rotation and scale, while LateUpdate applies colour effects
 * and re-runs ordering when the pinned-to model's layer orders change. A drag runs StartDrag then
 * StopDrag, which raycasts the main model and collab participants' models and either attaches a
 * CubismDrawableTracker to the hit ArtMesh or parents the item back to ItemContainer. Lasting
 * state lives in the shared ItemInfo, and latched flags record move, order, flip and pin changes
 * until checkIfVNetPositionSyncIsRequiredAndResetSyncState consumes them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Physics;
using Live2D.Cubism.Framework.Raycasting;
using Live2D.Cubism.Framework.UserData;
using Live2D.Cubism.Rendering;
using UnityEngine;
using UnityEngine.Video;
using ThreeDISevenZeroR.UnityGifDecoder;
using ThreeDISevenZeroR.UnityGifDecoder.Model;

/// <summary>
/// Main class for items in the scene.
/// </summary>
public class SceneItem : MonoBehaviour
{
    private const string LOG_TAG = "[SceneItem]";
    private const int MAIN_MODEL_MAX_LAYERS = 10000;
    /// <summary>
    /// Sorting-order spacing between adjacent Order values. setItemOrder multiplies Order by it and
    /// adds plus or minus 10000, so order 3 becomes 10000 + 1950 = 11950 and order -2 becomes
    /// -10000 - 1300 = -11300.
    /// </summary>
    private const int SORT_OFFSET_PER_ITEM = 650;
    /// <summary>
    /// raycastModel lowercases the ArtMesh ID or Cubism user-data value before testing for this
    /// substring. Any hit that contains it is dropped from the pin candidates but stays in the raw
    /// raycast.
    /// </summary>
    private const string VTS_IGNORE_RAYCAST = "vts_ignore_raycast";

    [SerializeField]
    public ItemMetadata ItemInfo;
    public InfoWindowNamespace.InfoWindow Info;
    public ScreenColorOverlay ColorOverlay;
    public Vector3 ItemPosition;
    public Vector3 ItemRotation;
    public TransformController ModelTransformController;
    /// <summary>
    /// Filled in the same order as itemSprites by LoadSprite, so index i of both lists is the same
    /// frame; Update cycles itemSprites using currentFrame as the index.
    /// </summary>
    private List<Texture2D> itemTextures = new List<Texture2D>();
    private List<Sprite> itemSprites = new List<Sprite>();
    public Transform ItemContainer;
    public ArtMeshDataAdder PinExclusionWindow;
    public GameObject Live2DModelHolder;
    public GameObject Live2DModelFlipHolder;

    /// <summary>
    /// mouseOver gates scroll input and ctrl-click flipping. dragging is set by StartDrag and
    /// cleared by StopDrag. justDropped keeps DoRotationAndScale running from Update for one second
    /// after an item is dropped off the model.
    /// </summary>
    private bool mouseOver, dragging, justDropped;
    /// <summary>
    /// Grandparent of this component, set in Initialize. This is the object that is moved, rotated,
    /// scaled, reparented onto ArtMeshes and finally destroyed.
    /// </summary>
    private Transform baseTransform;
    private Animator itemAnimator, itemAnimatorLive2D;
    private SpriteRenderer itemSpriteRenderer;
    private Collider2D itemCollider;
    private ParticleSystem lockParticles;
    private CubismDrawableTracker tracker;
    private VTubeStudioModel itemVTSModel;
    private Live2DItem live2DItem;
    private bool itemIsCurrentlyOnModel = false;
    public ItemController Controller;
    public ItemRecycleBin RecycleBin;
    public Material CensorMaterial, DissolveMaterial;
    public TouchScript.Behaviors.Transformer GestureTransformer;
    public Handler_ItemEvent itemAPIEventHandler;
    /// <summary>
    /// Scale and rotation are held here as well as on the transform. DoRotationAndScale writes them
    /// back onto baseTransform on every call, so a change made to the transform by something else
    /// is overwritten on the next call.
    /// </summary>
    private float scaleStorage = 9f;
    private bool interactionAllowedByScene = false;
    /// <summary>
    /// frameTime is seconds per animation frame and frameTimeCounter is the time gathered toward
    /// the next frame. float.MaxValue in frameTime means Update's frame loop never advances.
    /// </summary>
    private float frameTime, frameTimeCounter;
    private RenderTexture videoTexture;
    public VideoPlayer video;
    public WebItem webItem;
    /// <summary>
    /// Cache entries this instance took a reference on in LoadSprite. DeleteDelayed calls
    /// RemoveReference once on each and then clears the list.
    /// </summary>
    private List<TextureCacheEntry> textureCacheEntriesForThisItem = new List<TextureCacheEntry>();
    private int currentFrame;
    private bool attemptingAutoPin;
    /// <summary>
    /// Starts true, so the first sync query after spawning reports a change.
    /// itemMovementCheckForVNet only evaluates again after the sync consumer has reset it to false.
    /// </summary>
    private bool itemWasMovedSinceLastVNetSync = true;
    /// <summary>
    /// Starts true for the same reason. setItemOrder sets it again for own items, and
    /// itemMovementCheckForVNet reads and clears it.
    /// </summary>
    private bool itemOrderChangedForVNet = true;
    private float smoothedScrollDelta, scrollVelocity;
    private float currentSpriteBrightness = 1f;
    private float currentOpacity = 1f;
    private float rotationStorage;
    private bool initialized = false;
    private bool animationPlayState = true;
    private bool removalTriggered = false;
    private List<string> filePathsUsedWhenLoadingThisItem = new List<string>();
    /// <summary>
    /// Only SetItemPinOngoingFromAPI changes it, and only for the duration of an API pin that asked
    /// for no logging. It gates the pin and unpin log lines in attachItemBasedOnHit, itemNotOnModel
    /// and raycastModel.
    /// </summary>
    private bool logWhilePinning_SetByAPIPin = true;
    private Color colorBeforeDarken = Color.white;
    /// <summary>
    /// (-1, -1) means not yet captured. Initialize records the first box size of a web item only
    /// while x is still at or below zero.
    /// </summary>
    private Vector2 initColliderSize_WebItem = new Vector2(-1f, -1f);
    /// <summary>
    /// int.MinValue marks a layer order that does not apply. An item without a within-model pin
    /// produces exactly these initial values, so checkWithinModelOrderChanges finds no change and
    /// triggers no refresh for it.
    /// </summary>
    private int lastWithinOrder_front = int.MinValue, lastWithinOrder_back = int.MinValue, lastWithinOrder_split = int.MinValue;
    [MinMaxSlider(1, 80)]
    public MinMax ScaleLimit;
    public Sprite SpriteTransparent;
    public Sprite WebSprite;
    public ItemMovementTracker MovementTracker;
    private bool flipClickStarted = false, lastVNetFlipState;
    private float itemAgeSeconds;
    /// <summary>
    /// Frame indices at which playback pauses by itself. Update checks them after each frame
    /// advance, and SetAutoStopFrames replaces them with a de-duplicated list.
    /// </summary>
    private List<int> autoStopFrames;
    /// <summary>
    /// True only for GIF and frame-folder assets, set in Initialize. SetFPS, SetAnimationPlayState,
    /// SetFrame and IsAnimationPlaying ignore or zero their input while it is false.
    /// </summary>
    private bool animated = false;
    /// <summary>
    /// Once SetBrightness or SetOpacity has been called, LateUpdate applies currentSpriteBrightness
    /// and currentOpacity every frame. Nothing in this class sets the flag back to false.
    /// </summary>
    private bool itemBrightnessOrOpacityControlledByAPI = false;
    private bool currentlyAutoUnpinning = false;
    private CollabState collabState;
    private VNetItemCrossPinningController crossPinController;
    private CubismRenderController cubismModelRenderController;
    /// <summary>
    /// Barycentric data of the ArtMesh hit from the most recent pin. StopDrag resets it to null on
    /// each pin attempt that reaches the raycast stage, and GetPinHitFromLastPin exposes it.
    /// </summary>
    private CubismRaycaster.CubismRaycastBarycentricHitInfo lastPinRaycastHit;
    private bool itemPinOngoingFromAPI = false;
    /// <summary>
    /// Raycast hits prepared by TryPinTo. When non-null, StopDrag uses them in place of its own
    /// raycast result and then clears the field.
    /// </summary>
    private List<CubismRaycastHit> hitsFromAPIPin;
    private ItemPinSettings pinSettings;
    /// <summary>
    /// Records that setItemOrder wrote non-default LocalSortingOrder values onto the model's
    /// renderers. The within-model-pin-off branch uses it to reset them to 0 exactly once.
    /// </summary>
    private bool renderersHaveLocalOrderSet = false;
    private bool isWiggling = false;
    /// <summary>
    /// Item whose model a VNet item or borrowed item is pinned to. StopDrag, attachItemBasedOnHit
    /// and SetRotationAndScaleImmediately_VNet read it instead of the main model when
    /// ItemInfo.IsVNetItem or IsAnyVNet is set.
    /// </summary>
    private SceneItem vNetItemToPinTo = null;
    /// <summary>
    /// lastPinStatusVNet is the on-model state seen in the previous LateUpdate. pinHasChangedVNet
    /// latches a change until checkIfVNetPositionSyncIsRequiredAndResetSyncState reads it.
    /// </summary>
    private bool lastPinStatusVNet, pinHasChangedVNet = false;
    /// <summary>
    /// True only while PinThisVNetItemToAVNetModelOrMyOwnModel pins onto the main model. It makes
    /// StopDrag skip the raycast against other participants' models.
    /// </summary>
    private bool executingCrossPin = false;

    /// <summary>
    /// Initializes the scene item.
    /// </summary>
    /// <param name="detailedLog">Logs additional debug messages.</param>
    public void Initialize(bool detailedLog)
    {
        // The movable root sits two levels above this component; positioning, pinning and deletion
        // all act on that root.
        baseTransform = base.transform.parent.parent;
        autoStopFrames = new List<int>();
        itemAnimator = gameObject.GetComponent<Animator>();
        itemAnimatorLive2D = Live2DModelHolder.GetComponent<Animator>();
        tracker = baseTransform.GetComponent<CubismDrawableTracker>();
        lockParticles = gameObject.GetComponentInChildren<ParticleSystem>();
        itemSpriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
        itemCollider = gameObject.GetComponentInChildren<PolygonCollider2D>();
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        crossPinController = SingletonMonoBehaviour<VNetItemCrossPinningController>.Instance();
        pinSettings = SingletonMonoBehaviour<ItemPinSettings>.Instance();

        // Objects whose root name contains "prototype" skip loading, collider setup, ordering and
        // controller registration. They still get the gesture settings and initialized = true
        // below.
        if (!baseTransform.name.ToLowerInvariant().Contains("prototype"))
        {
            if (Application.isEditor)
            {
                // In the editor only, tags the root with instance UUID, file name and asset type
                // so instances can be told apart in the hierarchy.
                var simpleTag = gameObject.transform.parent.parent.gameObject.AddComponent<SimpleTag>();
                simpleTag.Tag1 = ItemInfo.ItemInstanceUUID;          // Instance UUID
                simpleTag.Tag2 = ItemInfo.ItemFileName;              // Short name
                simpleTag.Tag3 = ItemInfo.AssetType.ToString();      // Media type
            }

            try
            {
                var noThumbnailOnly = false;
                // FPS is inferred from the animation only when the item does not come from a saved
                // scene, meaning Scene is null, empty or whitespace.
                var setFPSFromAnimation = ItemInfo.Scene == null || StringHelper.IsNullOrEmptyOrWhitespace(ItemInfo.Scene);
                LoadSprite(noThumbnailOnly, detailedLog, setFPSFromAnimation);

                // Only allow "drag" spawned animations with mismatched frame sizes if the setting is on
                if (ItemInfo.AssetType == ItemAssetType.AnimationFolder && ItemInfo.WasJustDraggedIn && ItemInfo.FrameSizeMismatch && !ItemInfo.IsAnyVNet())
                {
                    if (GeneralItemSettings.AllowMismatchedSizeFrameAnimations_DragAndDrop()) { Debug.Log($"[General Item Settings] Loading drag & drop animation frame folder with mismatched frame sizes. This can be disabled in the general item settings."); }
                    else
                    {
                        // The size-mismatch flag was set by LoadSprite while reading frames from
                        // disk, which every dragged-in item does.
                        Debug.LogError($"[General Item Settings] Blocked loading drag & drop animation frame folder because it had mismatched frame sizes. If you want to load folders like this one, please enable it in the general item settings.");

                        // This type of block can be disabled via settings (and we only show in desktop - checks in the method):
                        if (PlatformHelper.IsDesktop && GeneralItemSettings.ShowDragBlockNotifications())
                            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(
                                InfoPushdownType.CatForbidden,
                                L.GetString("blocked_drag_and_drop_size_mismatch"),
                                830, -1, false, null, true);

                        // This throw lands in the catch below, which wraps it, so the caller sees
                        // the generic "file not found or damaged" message with these details
                        // appended.
                        throw new System.Exception($"Tried to drag in animation folder with mismatched frame sizes. This was blocked.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                var exceptionDetails = ex == null ? "NULL" : $"{ex.Message} - {ex.StackTrace}";
                // Every load failure, including the deliberate block above, leaves Initialize
                // here. The collider, ordering and controller steps then never run and initialized
                // stays false, so Update and LateUpdate do nothing for this object.
                throw new System.Exception("File not found or file damaged/broken. Details: " + exceptionDetails);
            }

            //Set to bounding box
            Destroy(itemCollider);
            // The polygon collider found earlier is replaced by a trigger BoxCollider2D. The
            // following steps read or override its size per asset type.
            itemCollider = gameObject.AddComponent<BoxCollider2D>();
            itemCollider.isTrigger = true;

            // For Live2D the boxcollider shall be invisible (0,0 size)
            if (ItemInfo.AssetType == ItemAssetType.Live2D)
                ((BoxCollider2D)itemCollider).size = new Vector2(0f, 0f);

            // For VNet items, the boxcollider shall be invisible (0,0 size) until resolved.
            if (ItemInfo.IsVNetItem)
            {
                // The real size is stored in InitialBoxColliderSize before being zeroed, so it can
                // be restored once the VNet item is resolved.
                var coll = ((BoxCollider2D)itemCollider);
                ItemInfo.InitialBoxColliderSize = coll.size;
                coll.size = new Vector2(0f, 0f);
            }

            // Only the first web-item size is kept, because the sentinel check fails once x is
            // positive.
            if (ItemInfo.IsWeb && initColliderSize_WebItem.x <= 0f)
                initColliderSize_WebItem = ((BoxCollider2D)itemCollider).size;

            // Ordering needs itemSpriteRenderer and any CubismRenderController created by
            // LoadSprite, so it runs after loading.
            setItemOrder(ItemInfo.Order);
            baseTransform.gameObject.SetActive(true);
            // Publishing this component on ItemInfo and registering with Controller happen only
            // after a successful load, so failed items are never registered.
            ItemInfo.SceneItemComponent = this;

            if (ItemInfo.AssetType == ItemAssetType.AnimationGIF || ItemInfo.AssetType == ItemAssetType.AnimationFolder)
                animated = true;

            Controller.AddItem(this);
        }

        // Smoothing is on for desktop only, and outside changes to position, rotation and scale
        // are blocked until setGestureTransformer changes this.
        GestureTransformer.EnableSmoothing = PlatformHelper.IsDesktop;
        GestureTransformer.AllowChangingFromOutside = false;   // Blocks changing item position, rotation and scale from the outside.

        // The first auto-removal check runs after DeactivateInSeconds and then repeats every 1/16
        // s until RemoveItem cancels it. For example, 5 seconds gives checks at 5.0, 5.0625, 5.125
        // s and so on; a value of 0.0001 s or less disables it.
        if (ItemInfo.AutoDeactivate && ItemInfo.DeactivateInSeconds > 0.0001f)
            InvokeRepeating("AutoDeactivateItem", ItemInfo.DeactivateInSeconds, 1f / 16f);

        // Set last, so per-frame code only runs once everything above has completed.
        initialized = true;
    }

    /// <summary>
    /// Changes the order (is automatically spaced out).
    /// </summary>
    /// <param name="newOrderForItem">New order.</param>
    private void setItemOrder(int newOrderForItem)
    {
        ItemInfo.Order = newOrderForItem;
        // Mathf.Sign returns 1 for zero, so order 0 maps to 10000 and order 1 to 10650. Every
        // negative order sorts below every non-negative one, with a 20000 gap around zero.
        var newSortingOrder = (int)(Mathf.Sign(ItemInfo.Order) * 10000 + ItemInfo.Order * SORT_OFFSET_PER_ITEM);
        var hasVNetOwner = ItemInfo.IsAnyVNet();
        var vNetOwner = hasVNetOwner ? ItemInfo.VNetOwner : 0ul;
        var itemIsForeignVNetModel = ItemInfo.IsVNetModel;

        // Foreign VNet models get order 0 and BackToFrontOrder sorting. Every other Live2D item
        // sorts by Z and inherits the sprite's order.
        if (itemIsForeignVNetModel)
            newSortingOrder = 0;
        itemSpriteRenderer.sortingOrder = newSortingOrder;

        // The controller is searched anywhere under the root, so for Live2D items it is the item's
        // own model renderer. Its reference is kept in cubismModelRenderController for later use.
        var cubisRenderController = baseTransform.GetComponentInChildren<CubismRenderController>();
        if (cubisRenderController != null)
        {
            cubismModelRenderController = cubisRenderController;
            cubismModelRenderController.SortingMode = itemIsForeignVNetModel ? CubismSortingMode.BackToFrontOrder : CubismSortingMode.BackToFrontZ;
            cubismModelRenderController.SortingOrder = itemSpriteRenderer.sortingOrder;
        }

        // Get model reference
        var vtsModel = VTubeStudioModelLoader.GetMainModel();
        // During an active collab, items owned by another participant resolve within-model pins
        // against that participant's loaded model instead of the main model. A missing loaded
        // model leaves vtsModel null and skips the layer lookup.
        if (hasVNetOwner && collabState != null && collabState.IsActive() && vNetOwner > 0)
        {
            var loadedModel = VNetModelLoader.GetLoadedModelFor(vNetOwner);
            vtsModel = loadedModel == null ? null : loadedModel.VTubeStudioModel;
        }

        // Cancel within-model pin if it is now on a foreign VNet model item
        if (itemIsForeignVNetModel)
            ItemInfo.WithinModelPin_On = false;

        // Case with special VNet handling fix
        if (!hasVNetOwner)
        {
            // Own items mark their order as changed so the next VNet movement check reports it.
            // Items with a VNet owner never set the flag here.
            if (!itemOrderChangedForVNet)
                itemOrderChangedForVNet = true;
        }

        var itemSpriteRendererPosChanged = itemSpriteRenderer.transform.localPosition;
        // Depth comes from Order through MapAndClamp, called with input range -30..30 and output
        // range -0.1..-30.1, so higher orders get a more negative local z.
        itemSpriteRendererPosChanged.z = MathExtensions.MapAndClamp(ItemInfo.Order, -30f, 30f, -0.1f, -30.1f);
        itemSpriteRenderer.transform.localPosition = itemSpriteRendererPosChanged;

        // Pin within model
        if (ItemInfo.WithinModelPin_On)
        {
            // -1 means no usable layer order has been found yet.
            var layerSortOrder = -1;
            var vts = vtsModel;
            var isSpecialPin = false;
            if (vts != null)
            {
                // Looks up the sort position of the ArtMesh named in WithinModelPin_ArtMeshID
                // within the resolved model.
                layerSortOrder = vts.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_ArtMeshID);

                // If no order for the pinned layer was found, we likely have a "Always fully in front" or "Always fully behind" type of pin. Assign order accordingly:
                if (layerSortOrder <= -1 && ItemInfo.WithinModelPin_On)
                {
                    var specialLayerType = ItemPinSettings.GetSelectedSpecialLayerIfAny(ItemInfo.WithinModelPin_ArtMeshID);
                    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyInFrontOfMainModel)
                        layerSortOrder = vts.ArtMeshOrders.GetMaxOrder();
                    else if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel)
                    {
                        // One below the lowest layer order, so the item draws behind every
                        // ArtMesh. isSpecialPin lets this value pass the check below even when it
                        // is -1 or lower, which happens when the lowest order is 0.
                        layerSortOrder = vts.ArtMeshOrders.GetMinOrder() - 1;
                        isSpecialPin = true;
                    }
                }
            }

            // Return if orders are missing or were not found with the special pin types:
            if (layerSortOrder <= -1 && !isSpecialPin)
                return;

            // The early return above leaves the sorting order computed from Order and keeps any
            // earlier LocalSortingOrder values. From here on, the sprite takes the pinned layer's
            // order so it sorts among the model's ArtMeshes.
            itemSpriteRenderer.sortingOrder = layerSortOrder + 1 - 1;
            if (ItemInfo.IsWeb)
                SetWebItemSortingOrderBasedOnMainItem();

            if (cubismModelRenderController != null)
            {
                // For Live2D items the whole model first moves to the front pin layer. The loop
                // below can then push the part below the split ArtMesh down to the back layer.
                cubismModelRenderController.SortingOrder = layerSortOrder;
                var loadedModel = GetVTubeStudioModel();
                // The back-layer order is taken from the pinned-to model, or -1 when no back pin
                // is set.
                var backPinOrder = ItemInfo.WithinModelPin_BackOn ? vts.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_ArtMeshIDBackLayers) : -1;
                var backpinIsSpecialType = false;

                // If no order for the pinned layer was found, we likely have a "Always fully in front" or "Always fully behind" type of pin. Assign order accordingly:
                if (backPinOrder <= -1 && ItemInfo.WithinModelPin_BackOn)
                {
                    var specialLayerType = ItemPinSettings.GetSelectedSpecialLayerIfAny(ItemInfo.WithinModelPin_ArtMeshIDBackLayers);
                    if (specialLayerType == SpecialWithinModelLayerType.AlwaysFullyBehindMainModel)
                    {
                        backPinOrder = vts.ArtMeshOrders.GetMinOrder() - 1;
                        backpinIsSpecialType = true;
                    }
                }

                // splitAt is looked up in this item's own model, while layerSortOrder and
                // backPinOrder come from the pinned-to model.
                var splitAt = loadedModel.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_SplitLive2DItemAt);
                // Worked example: front layer 40 and back layer 12 give a shift of -28. Item
                // drawables whose own order is below splitAt get LocalSortingOrder -28 and land at
                // layer 12, while the rest keep 0 and stay at 40. The shift is forced to 0 when
                // there is no back pin, when the split ArtMesh is missing, or when the back layer
                // is not behind the front.
                var orderShift = backPinOrder - layerSortOrder;
                var orderShiftLarge = false;

                if (backPinOrder <= -1 && !backpinIsSpecialType)
                    orderShift = 0;
                else if (splitAt <= -1)
                    orderShift = 0;
                else if (!orderShiftLarge && orderShift >= 0)
                    orderShift = 0;

                // Each drawable is visited, including those that get 0, so the whole model is
                // brought into a consistent state; the flag is set so a later unpin resets them.
                foreach (CubismDrawable drawable in loadedModel.Live2DModel.Drawables)
                {
                    var artmeshOrder = loadedModel.ArtMeshOrders.GetArtMeshOrder(drawable.Id);
                    var toAssign = splitAt > artmeshOrder ? orderShift : 0;
                    drawable.GetComponent<CubismRenderer>().LocalSortingOrder = toAssign;
                    renderersHaveLocalOrderSet = true;
                }
            }
        }
        else
        {
            if (ItemInfo.IsWeb)
                SetWebItemSortingOrderBasedOnMainItem();

            // Runs only once after a split pin ends, putting every renderer back to
            // LocalSortingOrder 0.
            if (renderersHaveLocalOrderSet)
            {
                foreach (CubismDrawable drawable in GetVTubeStudioModel().Live2DModel.Drawables)
                {
                    drawable.GetComponent<CubismRenderer>().LocalSortingOrder = 0;
                }
                renderersHaveLocalOrderSet = false;
            }
        }
    }

    /// <summary>
    /// Returns the order of the item as int, for the Z-sorting. Lowest numbers get rendered first and appear to be furthest away, while higher numbers
    /// appear closer to the user.
    /// </summary>
    /// <returns>The item's order as int.</returns>
    public int GetSpriteRendererOrder()
    {
        if (itemSpriteRenderer == null)
            return 0;
        return itemSpriteRenderer.sortingOrder;
    }

    /// <summary>
    /// Called when one or more of the VTS models have logged order changes.
    /// </summary>
    public void WithinModelPinStatusMayHaveChanged()
    {
        // Recomputes everything from the current Order, which applies new layer orders and clears
        // local renderer orders that are no longer in use.
        setItemOrder(ItemInfo.Order);
    }

    /// <summary>
    /// Changes the order (is automatically spaced out).
    /// </summary>
    /// <param name="newOrderForItem">New order.</param>
    public bool ChangeItemOrderIfPossible(int newOrderForItem)
    {
        // Validation is left to ItemController. When it rejects the order nothing changes and
        // false is returned.
        var validOrder = ItemController.IsValidAndAvailableOrder(newOrderForItem);
        if (validOrder)
        {
            var oldOrder = ItemInfo.Order;
            setItemOrder(newOrderForItem);
            // The config window hears about the old and new order only after the renderers have
            // been updated.
            ItemConfigWindow.OrderSwitched(oldOrder, newOrderForItem);
        }
        return validOrder;
    }

    /// <summary>
    /// Gets a list of textures to load for the item, be it GIF frames, a single image or image sequence items or the asset it is a reference of for VNet.
    /// </summary>
    /// <returns>File paths of the textures to load.</returns>
    private List<string> getTextureNames()
    {
        // VNet and borrowed items read file paths relative to their VNet asset. Models return an
        // empty list because they load elsewhere.
        if (ItemInfo.IsVNetItem || ItemInfo.IsVNetBorrowed)
        {
            return !ItemInfo.IsModel ? ItemInfo.VNetAsset.Files.Select(fileInVNetAsset => fileInVNetAsset.RelativeFilePath).ToList() : new List<string>();
        }
        return GetTextureNamesForItemWithProperties(ItemInfo.ItemFileNameWithFullPath, ItemInfo.AssetType, ItemInfo.IsAnimated, ItemInfo.IsModel);
    }

    /// <summary>
    /// Builds the paths LoadSprite reads for a disk-based item: one path for a GIF or any
    /// non-animated item, otherwise every .png or .jpg in the frame folder, matched by extension
    /// without regard to case.
    /// </summary>
    public static List<string> GetTextureNamesForItemWithProperties(string itemNameWithFullPath, ItemAssetType assetType, bool isAnimated, bool isModel)
    {
        if (assetType == ItemAssetType.AnimationGIF || !isAnimated)
        {
            // Returns name with full path if static image or is a GIF (GIF decoder handles it separately).
            return Enumerable.Repeat(itemNameWithFullPath, 1).ToList();
        }
        else if (isAnimated)
        {
            // Loads all files in frame folder - .orderBy() is needed as the files are not sorted. Okay because files are named: ..._####.ext
            return Directory.GetFileSystemEntries(itemNameWithFullPath, "*.*").Where(s => s.EndsWith(".png", System.StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".jpg", System.StringComparison.InvariantCultureIgnoreCase)).OrderBy(s => s).ToList();
        }
        else if (isModel)
        {
            return new List<string>(); // Model is loaded outside of this process.
        }
        return null;
    }

    /// <summary>
    /// Runs LoadSprite in thumbnail mode and returns the first texture. Any exception during
    /// loading is swallowed and null is returned.
    /// </summary>
    public Texture2D LoadSpriteManual()
    {
        try
        {
            var thumbnailOnly = true;
            var setFPSFromAnimation = true;
            return LoadSprite(thumbnailOnly, false, setFPSFromAnimation);
        }
        catch { }

        return null;
    }

    /// <summary>
    /// Loads the sprite from disk.
    /// </summary>
    /// <param name="onlyLoadThumbnail">Only loads the thumbnail instead.</param>
    /// <param name="detailedLog">Gives additional log messages.</param>
    private Texture2D LoadSprite(bool onlyLoadThumbnail, bool detailedLog, bool setFPSFromAnimation)
    {
        // Keeps a copy of the resolved paths, or an empty list when null came back.
        var textureFilesFound = getTextureNames();
        filePathsUsedWhenLoadingThisItem = textureFilesFound == null ? new List<string>() : textureFilesFound.ToList();

        // Freshly dragged-in items bypass the texture cache and read straight from disk;
        // DeleteDelayed later destroys those textures itself.
        var needsToReadFromDiskAndLog = ItemInfo.WasJustDraggedIn;
        var itemIsVNetItem = ItemInfo.IsAnyVNet() || ItemInfo.IsVNetBorrowed;

        var firstTextureLoadComplete = false;
        var widthCheck = 0;
        var heightCheck = 0;
        var mismatchedSizeWarningShown = false;
        Texture2D textureToReturn = null;
        Sprite spriteToPutOnItem = null;

        // Unload WebView if past web item and now changed to another type
        if (ItemInfo.AssetType != ItemAssetType.Web && webItem != null)
        {
            // Tears down a web view left over from an earlier web asset before this item loads as
            // another type.
            webItem.ThisIsNotAWebItemSoDestroyWebView();
            webItem = null;
        }

        if (ItemInfo.AssetType == ItemAssetType.Web)
        {
            if (onlyLoadThumbnail)
                return null;

            // Sets browser icon for web items
            itemSpriteRenderer.sprite = WebSprite;
            // The sprite shows the web placeholder icon while the web view loads the URL.
            // Thumbnail requests for web items return null because there is no image to read.
            webItem.InitWebViewAtURL(ItemInfo.WebItemURL);
            return null;
        }
        else if (ItemInfo.AssetType == ItemAssetType.Live2D)
        {
            if (onlyLoadThumbnail)
            {
                // The Live2D thumbnail is the first PNG or JPG found in the model folder, or null
                // when none exists.
                var thumbnailPngFile = IOHelper.FindFirstPNGOrJPGInFolder(ItemInfo.ItemFileNameWithFullPath);
                if (thumbnailPngFile != null && IOHelper.CheckIfFileExists(thumbnailPngFile))
                    textureToReturn = IOHelper.ReadTexture2D(thumbnailPngFile);
                return textureToReturn;
            }

            // The model is parented under Live2DModelHolder and zero-positioned. The item's own
            // sprite is made transparent so only the model is visible.
            var item = SingletonMonoBehaviour<Live2DItemManager>.Instance().TryLoadLive2DItem(ItemInfo);
            live2DItem = item;

            itemVTSModel = item.GetItemModel();
            itemVTSModel.ModelJSON.ItemSettings.ItemInfo = ItemInfo;

            item.gameObject.transform.SetParent(Live2DModelHolder.transform);
            Live2DModelHolder.transform.localPosition = Vector3.zero;
            item.transform.localScale = new Vector3(9.666667f, 9.666667f, 1f);
            item.transform.localPosition = Vector3.zero;

            // Set item-player sprite transparent to allow whole avatar item
            itemSpriteRenderer.sprite = SpriteTransparent;

            // Flipping is done with a negative x scale on the flip holder rather than sprite
            // flipX; FlipNow keeps both in step.
            Live2DModelFlipHolder.transform.localScale = new Vector3(ItemInfo.IsFlipped ? -1 : 1, 1, 1);
            return null;
        }
        else if (ItemInfo.AssetType == ItemAssetType.AnimationGIF)
        {
            // Items spawned through VNet never touch the texture cache, neither for reading nor
            // for reference counting.
            var itemIsForeignVNetItem = ItemInfo.IsVNetItem;
            var gifFrameTimesSeconds = new List<float>();
            var gifFrameCount = 0;
            var gifTokenCommentCount = 0;

            // Reads GIF and outputs Color32[] arrays and texture formats
            // GIF frames are put in itemSprites and itemTextures.
            var textureFilePath = textureFilesFound[0];

            // VNet GIFs are decoded from bytes read out of the VNet asset, all others from the
            // file path.
            byte[] VNetItemGifBytes = itemIsVNetItem && ItemInfo.VNetAsset != null ? VNetAssetLoader.ReadRawFileFromVNetAsset(ItemInfo.VNetAsset, textureFilePath) : null;

            using (var gifStream = itemIsVNetItem ? new GifStream(VNetItemGifBytes) : new GifStream(textureFilePath)) {
                // The cache is consulted only for a full load of an own item that was not just
                // dragged in. In every other case foundInCache stays null.
                var foundInCache = !(onlyLoadThumbnail || needsToReadFromDiskAndLog || itemIsForeignVNetItem) ? IOHelper.ReadFromTextureCache(textureFilePath, true) : null;

                var texturesFoundInCache =
                    foundInCache != null &&
                    foundInCache.CachedTexturesGif != null &&
                    !foundInCache.CachedTexturesGif.IsEmpty() ? foundInCache.CachedTexturesGif.Count() : 0;

                // A cache entry with at least one GIF frame means the file was decoded before and
                // its frames can be reused.
                var foundGif = texturesFoundInCache > 0;

                // Ref count increased only for loading of the complete set of textures from cache:
                if (!onlyLoadThumbnail && !needsToReadFromDiskAndLog && !itemIsForeignVNetItem && foundInCache != null)
                    textureCacheEntriesForThisItem.Add(foundInCache);

                if (foundGif)
                {
                    // Reuses textures, sprites and delays from the cache in order, and takes frame
                    // 0 as the item's sprite and return value.
                    for (int i = 0; i < texturesFoundInCache; i++)
                    {
                        var _tex = foundInCache.CachedTexturesGif[i];
                        var _spr = foundInCache.CachedSpritesGif[i];
                        var _dur = foundInCache.CachedGifFrameTimes[i];

                        gifFrameTimesSeconds.Add(_dur);
                        itemSprites.Add(_spr);
                        itemTextures.Add(_tex);

                        if (i == 0)
                        {
                            spriteToPutOnItem = _spr;
                            textureToReturn = _tex;
                        }
                    }
                }
                else while (gifStream.HasMoreData)
                    {
                        switch (gifStream.CurrentToken)
                        {
                            case GifStream.Token.Image:
                                Texture2D texture2D_frame = null;
                                Sprite sprite = null;
                                float thisGifFrameDuration = 0f;
                                var image = gifStream.ReadImage();
                                // Each Image token becomes one ARGB32 frame at the GIF header's
                                // size, filled with the decoder's colours, with a centred pivot on
                                // its sprite.
                                texture2D_frame = new Texture2D(gifStream.Header.width, gifStream.Header.height, TextureFormat.ARGB32, false);
                                texture2D_frame.SetPixels32(image.colors);
                                texture2D_frame.Apply();
                                thisGifFrameDuration = image.SafeDelaySeconds;
                                sprite = Sprite.Create(texture2D_frame, new Rect(0, 0, texture2D_frame.width, texture2D_frame.height), new Vector2(.5f, .5f));

                                // Only need to add new entry to cache while running on the very first item:
                                if (!onlyLoadThumbnail && !needsToReadFromDiskAndLog && !itemIsForeignVNetItem)
                                {
                                    // Decoded frames are appended to the cache entry so the next
                                    // load of the same file takes the cached branch above.
                                    foundInCache.CachedTexturesGif.Add(texture2D_frame);
                                    foundInCache.CachedSpritesGif.Add(sprite);
                                    foundInCache.CachedGifFrameTimes.Add(thisGifFrameDuration);
                                }

                                gifFrameTimesSeconds.Add(thisGifFrameDuration);
                                itemSprites.Add(sprite);
                                itemTextures.Add(texture2D_frame);

                                // Set first frame as the thumbnail and sprite to use for this item.
                                if (gifFrameCount == 0)
                                {
                                    spriteToPutOnItem = sprite;
                                    textureToReturn = texture2D_frame;
                                    // In thumbnail mode decoding stops after the first frame; the
                                    // using block still disposes the GIF stream on this early
                                    // return.
                                    if (onlyLoadThumbnail)
                                        return textureToReturn; // We're done loading the thumbnail.
                                }
                                gifFrameCount++;
                                break;
                            case GifStream.Token.Comment: // Handling comment tokens isn't used, but was a part of the libraries example.
                                // Comment tokens are only counted for the detailed log line.
                                gifTokenCommentCount++;
                                gifStream.SkipToken();
                                break;
                            default:
                                gifStream.SkipToken();
                                break;
                        }
                    }

                // Average of the frame delays. Delays of 0.1, 0.1 and 0.05 s average 0.0833 s,
                // which is 12 FPS, and an average of exactly 0 falls back to 15 FPS. With no
                // frames at all, Average throws and Initialize wraps that exception.
                var avgFt = gifFrameTimesSeconds.Average();
                var fps = avgFt == 0f ? (float)15 : 1f / avgFt;

                if (detailedLog)
                    Debug.Log(string.Format(LOG_TAG + $" Finished decoding GIF. Found {gifTokenCommentCount} comment tokens and {gifFrameCount} frames (GIF FPS={(int)fps}).", gifTokenCommentCount, gifFrameCount));

                // Only quick-added own items take the GIF's own timing; items from a saved scene
                // keep their stored FPS.
                if (ItemInfo.QuickAdded && setFPSFromAnimation && !itemIsForeignVNetItem) ItemInfo.FPS = fps;
            }
        }
        else if (ItemInfo.AssetType == ItemAssetType.AnimationMOV || ItemInfo.AssetType == ItemAssetType.AnimationMP4)
        {
            if (videoTexture == null)
            {
                // Video items render into a temporary 2x2 RenderTexture that is resized to the
                // clip's size once preparation completes. OnDestroy returns it to the pool, and
                // while videoTexture exists a second call does nothing.
                videoTexture = RenderTexture.GetTemporary(2, 2);
                video.source = VideoSource.Url;
                video.url = textureFilesFound[0];
                video.targetTexture = videoTexture;
                video.prepareCompleted += (source) =>
                {
                    // Once prepared, the clip plays muted and looping, and the sprite renderer's
                    // material shows the render texture instead of a sprite.
                    videoTexture.height = (int)video.height;
                    videoTexture.width = (int)video.width;
                    video.audioOutputMode = VideoAudioOutputMode.None;
                    video.isLooping = true;
                    video.Play();
                    itemSpriteRenderer.material.mainTexture = videoTexture;
                };
                video.Prepare();
            }
        }
        else for (var counter = 0; counter < textureFilesFound.Count; counter++) // Handles either single images or image sequence animations
            {
                // Despite the name, this holds a VNet-relative path for VNet items and a full disk
                // path for all others.
                var foundRelativePathInVNetAsset = textureFilesFound[counter];
                var vNetAsset = ItemInfo.VNetAsset;
                Texture2D vNetAssetTexture2D_ToAdd = null;
                var foundVNetAsset = false;

                if (itemIsVNetItem && vNetAsset != null)
                {
                    vNetAssetTexture2D_ToAdd = VNetAssetLoader.ReadTexture2DFromVNetAsset(vNetAsset, foundRelativePathInVNetAsset);
                    foundVNetAsset = vNetAssetTexture2D_ToAdd != null;
                }

                // The static cache is skipped for thumbnails, dragged-in items and textures that
                // came from a VNet asset.
                var foundInCacheStatic = !(onlyLoadThumbnail || needsToReadFromDiskAndLog || foundVNetAsset) ? IOHelper.ReadFromTextureCache(foundRelativePathInVNetAsset, false) : null;

                Texture2D tex = null;
                if (foundVNetAsset) tex = vNetAssetTexture2D_ToAdd;
                else
                {
                    // Thumbnail and drag-in loads read the file directly; other loads take the
                    // cached texture.
                    if (onlyLoadThumbnail || needsToReadFromDiskAndLog)
                        tex = IOHelper.ReadTexture2D(foundRelativePathInVNetAsset);
                    else
                        tex = foundInCacheStatic.CachedTexture;
                }

                // New sprites, with a centred pivot, are created only for textures that did not
                // come from the cache; cached loads reuse the cached sprite.
                Sprite spr = onlyLoadThumbnail || needsToReadFromDiskAndLog || foundVNetAsset ?
                    Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f)) :
                    foundInCacheStatic.CachedSprite;

                itemSprites.Add(spr);
                itemTextures.Add(tex);

                // Each frame taken from the cache adds its entry, so a sequence of N frames holds
                // N references that DeleteDelayed releases.
                if (!onlyLoadThumbnail && !needsToReadFromDiskAndLog && foundInCacheStatic != null)
                    textureCacheEntriesForThisItem.Add(foundInCacheStatic);

                if (!firstTextureLoadComplete)
                {
                    // The first frame sets the reference size and becomes the displayed sprite and
                    // return value.
                    textureToReturn = tex;
                    spriteToPutOnItem = spr;
                    widthCheck = tex.width;
                    heightCheck = tex.height;
                    firstTextureLoadComplete = true;

                    if (onlyLoadThumbnail)
                        return textureToReturn;
                }
                else if (widthCheck != tex.width || heightCheck != tex.height)
                {
                    // Any later frame that differs from the first in width or height flags the
                    // item. For example, 512x512 then 512x480 marks a mismatch, and the user sees
                    // the warning once per load.
                    ItemInfo.FrameSizeMismatch = true;
                    if (!mismatchedSizeWarningShown)
                    {
                        mismatchedSizeWarningShown = true;

                        Info.ShowInfo(
                            string.Format(L.GetString("frames_different_size_animated_item"), ItemInfo.ItemName),
                            null, true, false, -1, "m_inf_b_1", null, false, false, false,
                            null, null, null, null, false, "ok_b_1");
                    }
                }
            }


        // Thumbnail-only loads end here
        if (onlyLoadThumbnail)
            return textureToReturn;

        // Textures loaded:
        if (!ItemInfo.IsVideo)
        {
            // Video items skip this block; their texture arrives through the prepare callback
            // instead.
            itemSpriteRenderer.sprite = spriteToPutOnItem;


            // Sets censored material on sprite
            if (ItemInfo.IsCensored)
                itemSpriteRenderer.material = CensorMaterial;

            // Flips sprite horizontally
            if (ItemInfo.IsFlipped)
                itemSpriteRenderer.flipX = true;

            // Scales items up based on longest axis to generate behavior divider
            var longestAxis = itemSpriteRenderer.sprite.rect.width > itemSpriteRenderer.sprite.rect.height ? itemSpriteRenderer.sprite.rect.width : itemSpriteRenderer.sprite.rect.height;
            // A sprite whose longest side is 800 units gives a divisor of 2, halving
            // ScaleLimit.Min (1 becomes 0.5), and a 200-unit side doubles it. The division happens
            // on every full load of a non-video item.
            var longAxisDivScale = longestAxis / 400;
            ScaleLimit.Min /= longAxisDivScale;

            // Sets animation FPS
            if (ItemInfo.FPS <= 0d)
                frameTime = float.MaxValue;
            else
                frameTime = 1 / (float)ItemInfo.FPS;

            // Log
            if (detailedLog)
            {
                // Counts come from the resolved path list, so a GIF logs one file however many
                // frames it has.
                Debug.Log(LOG_TAG + " Loaded " + textureFilesFound.Count + " file" + StringHelper.Plural(textureFilesFound.Count) + ".");
                Debug.Log(LOG_TAG + " Biggest axis length is " + longestAxis + " units, resulting in a base size multiplier of " + longAxisDivScale + " (" + textureToReturn.mipmapCount + ").");
            }

            // Set frame time for animations
            if (ItemInfo.IsAnimated && ItemInfo.IsVNetItem)
            {
                // For animated VNet items the frame time always comes from FPS, replacing the
                // value chosen above.
                frameTime = 1f / (float)ItemInfo.FPS;
                Debug.Log($"{LOG_TAG} Setting FPS for VNet item to {ItemInfo.FPS}, resulting in a frame time of {frameTime} seconds per frame.");
            }
            else if (ItemInfo.IsAnimated && ItemInfo.QuickAdded)
            {
                if (detailedLog)
                    Debug.Log($"{LOG_TAG} Inferred FPS ({ItemInfo.FPS}) resulted in a frame time of {frameTime} seconds per frame.");
            }

            if (onlyLoadThumbnail)
                return textureToReturn;
        }
        return null;
    }

    /// <summary>
    /// Checks whether the item is at the given position.
    /// </summary>
    /// <param name="mousePosition">Position to check.</param>
    public bool IsAtPoint(Vector2 mousePosition)
    {
        // Live2D items are hit-tested by their model's own hover check; all others by their
        // collider, which reports false while disabled, such as when locked or not interactable.
        if (ItemInfo.IsModel)
        {
            var live2DItemInChildren = base.transform.parent.GetComponentInChildren<Live2DItem>();
            return live2DItemInChildren != null && live2DItemInChildren.IsMouseHovering();
        }
        return itemCollider != null && itemCollider.enabled && itemCollider.OverlapPoint(mousePosition);
    }

    /// <summary>
    /// Sets position, rotation and scale of the item immediately.
    /// </summary>
    public void ForceSetPositionRotationScaleImmediate(Vector3 position, float rotation, float scale)
    {
        // Stored values are updated together with the transform so the next DoRotationAndScale
        // call keeps this pose instead of reverting it.
        rotationStorage = rotation;
        scaleStorage = scale;
        baseTransform.localPosition = position;
        baseTransform.localEulerAngles = new Vector3(0f, 0f, rotation);
        baseTransform.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// Returns the current position, rotation and scale of the item.
    /// </summary>
    public SceneItemPosition GetPositionRotationScale()
    {
        // Only the z rotation and the x scale are reported, which matches the uniform scale and
        // z-only rotation the other setters use.
        var position = baseTransform.localPosition;
        var rotation = baseTransform.localEulerAngles;
        var scale = baseTransform.localScale;
        return new SceneItemPosition { ItemPosition = position, ItemRotation = rotation.z, ItemScale = scale.x };
    }

    /// <summary>
    /// Frame counter; tests if new frame is reached and then loads new frame.
    /// </summary>
    private void Update()
    {
        // Nothing runs until Initialize has completed, including for items whose load failed.
        if (!initialized) return;

        // VNet checks
        itemMovementCheckForVNet();
        // While dragging, the hover test against other participants' models runs only every 25th
        // frame.
        if (dragging && (Time.frameCount % 25 == 0))
            itemDragOnOtherPeopleCheckForVNet(ItemSortLayerSetType.OnlyOnTopWhenVNetGuestModelHovered);

        itemAgeSeconds += Time.deltaTime;

        if (animationPlayState && ItemInfo.IsAnimated)
        {
            frameTimeCounter += Time.deltaTime;
            // The while loop lets a long frame advance several animation frames. With frameTime
            // 0.1 and a 0.25 s hitch, two frames advance and 0.05 s carries over.
            while (frameTimeCounter >= frameTime)
            {
                // Wraps from the last frame to 0; with 10 frames the sequence runs ...8, 9, 0,
                // 1...
                currentFrame = currentFrame >= itemSprites.Count() - 1 ? 0 : currentFrame + 1;
                itemSpriteRenderer.sprite = itemSprites[currentFrame];
                frameTimeCounter -= frameTime;

                // An auto-stop frame pauses playback after showing that frame and clears the
                // accumulated time.
                if (autoStopFrames.Contains(currentFrame))
                {
                    animationPlayState = false;
                    frameTimeCounter = 0f; // Makes sure we can play from the start later
                }
            }
        }

        //Scales and rotates the item by changes in mouse scroll-wheel while item is frozen between spawn and first scroll movement.
        if (justDropped)
            DoRotationAndScale();
    }

    /// <summary>
    /// Applies color overlay, darkening and API-set brightness and opacity, then runs the VNet pin and within-model order checks.
    /// </summary>
    private void LateUpdate()
    {
        if (!initialized) return;

        if (ColorOverlay.IsOn())
        {
            // The overlay colour is scaled by the brightness value, but the sprite's existing
            // alpha is kept.
            var alphaOrigSave = itemSpriteRenderer.color.a;
            var newColorForItems = ColorOverlay.GetColorForItems() * currentSpriteBrightness;
            newColorForItems.a = alphaOrigSave;

            itemSpriteRenderer.color = newColorForItems;
        }

        // Darkening only applies when the colour overlay includes items; otherwise the factor is
        // multiplied by 0.
        var darkenEffectValue = Effect_Bloom.GetDarkenValue_Model() * (ColorOverlay.ItemsIncluded() ? 1 : 0);
        // Records the colour after the overlay step, which the darken step then lerps toward
        // black.
        colorBeforeDarken = itemSpriteRenderer.color;

        // Bloom effect: Darken model (for contrast to light items)
        if (darkenEffectValue > 0.0001f)
        {
            var alphaOrigSave = colorBeforeDarken.a;
            // A darken value of 0.25 turns white (1, 1, 1) into (0.75, 0.75, 0.75) with alpha
            // unchanged.
            var colorToApply = Color.Lerp(colorBeforeDarken, Color.black, darkenEffectValue);
            colorToApply.a = alphaOrigSave;

            itemSpriteRenderer.color = colorToApply;
        }

        // API set vlaues:
        if (itemBrightnessOrOpacityControlledByAPI)
        {
            // API brightness multiplies the colour reached so far, and the API opacity replaces
            // alpha outright.
            var brightnessToSet = itemSpriteRenderer.color * currentSpriteBrightness;
            brightnessToSet.a = currentOpacity;
            itemSpriteRenderer.color = brightnessToSet;
        }

        // Check for VNet sync
        if (PlatformHelper.SupportsSteam)
            checkIfVNetPinStateHasChangedAndRecordPinRotationScale();

        // Check within-model order changes:
        checkWithinModelOrderChanges();
    }

    /// <summary>
    /// Polls the layer orders behind the within-model pin every LateUpdate and re-runs setItemOrder
    /// when any value differs from the last one seen, so ordering follows model edits without a
    /// dedicated event. Lookups that do not apply give int.MinValue, and each later lookup is
    /// skipped once an earlier one has failed.
    /// </summary>
    private void checkWithinModelOrderChanges()
    {
        // Items spawned through VNet are left to the VNet ordering path.
        if (IsAnyVNet())
            return;

        // Get current order values
        var vts = VTubeStudioModelLoader.GetMainModel();
        var frontOrderVal = vts == null || !ItemInfo.WithinModelPin_On ? int.MinValue : vts.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_ArtMeshID);
        var backOrderVal = frontOrderVal == int.MinValue || itemVTSModel == null || vts == null || !ItemInfo.WithinModelPin_On || !ItemInfo.WithinModelPin_BackOn ? int.MinValue : vts.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_ArtMeshIDBackLayers);
        var splitOrderVal = itemVTSModel == null || frontOrderVal == int.MinValue || backOrderVal == int.MinValue || ItemInfo.WithinModelPin_SplitLive2DItemAt == null ? int.MinValue : itemVTSModel.ArtMeshOrders.GetArtMeshOrder(ItemInfo.WithinModelPin_SplitLive2DItemAt);

        // Check if changed
        if (frontOrderVal != lastWithinOrder_front || backOrderVal != lastWithinOrder_back || splitOrderVal != lastWithinOrder_split)
        {
            lastWithinOrder_front = frontOrderVal;
            lastWithinOrder_back = backOrderVal;
            lastWithinOrder_split = splitOrderVal;

            WithinModelPinStatusMayHaveChanged(); // <- reset renderers that is no longer in scope - if any
        }
    }

    /// <summary>
    /// Checks for auto-deactivation. Called by Unity invoke mechanism (CPU-efficient).
    /// </summary>
    private void AutoDeactivateItem()
    {
        // Removal waits while any window other than the sound config is open or the workshop is
        // active; the repeating invoke tries again 1/16 s later.
        var validWindowConfig = Lean.Gui.LeanWindow.NoWindowActive() || Lean.Gui.LeanWindow.ActiveWindowIsSoundConfig();
        if (!removalTriggered & validWindowConfig && !WorkshopHelper.WorkshopActive())
            RemoveItem(); // Remove item if auto unload is activated and no windows are open.
    }

    public bool RemovalTriggered()
    {
        return removalTriggered;
    }

    /// <summary>
    /// Removes the item from scene.
    /// </summary>
    /// <param name="deleteImmediate">Deletes immediately.</param>
    public void RemoveItem(bool deleteImmediate = false, bool detailedLog = true, bool deleteEvenIfVNet = false, bool deleteEvenIfWaitingForDeletionAfterCrossPin = false)
    {
        // Any pending cross-pin is cancelled first, even for calls that then return early below.
        if (PlatformHelper.SupportsSteam)
            crossPinController.CancelCrossPin(this);

        var vnetItem = ItemInfo.IsAnyVNet();
        // VNet items are removed only when the caller passes deleteEvenIfVNet.
        if (vnetItem && !deleteEvenIfVNet)
            return;

        // Items handed over by a cross-pin stay until the caller confirms with the matching flag.
        if (ItemInfo.WaitingForDeletionAfterCrossPin && !deleteEvenIfWaitingForDeletionAfterCrossPin)
            return;

        var itemIsWebItem = ItemInfo != null && ItemInfo.AssetType == ItemAssetType.Web && webItem != null;

        // Stops the auto-deactivation checks for every call that gets this far, even if removal
        // was already triggered.
        CancelInvoke("AutoDeactivateItem");

        // Stop physics for Live2D items.
        if (ItemInfo.AssetType == ItemAssetType.Live2D)
            itemVTSModel.GetComponent<CubismPhysicsController>()?.StopPhysicsForLive2DItem();

        // Guards against a second removal; repeated calls only repeat the invoke cancel and the
        // physics stop.
        if (!removalTriggered)
        {
            if (itemIsWebItem)
                webItem.RemovalTriggered();

            removalTriggered = true;
            // Locking the item and disabling its collider stop further interaction while the
            // removal animation plays.
            ItemInfo.IsLocked = true;
            itemCollider.enabled = false;
            itemAnimator.SetTrigger("itemDeleted");
            itemAnimatorLive2D.SetBool("loaded", false);
            // The item leaves the controller's list right away, before its objects are destroyed.
            Controller.RemoveItem(this);

            // deleteImmediate skips the delay; otherwise DeleteDelayed runs 2.07 s later, after
            // the "itemDeleted" trigger has had time to play.
            if (deleteImmediate)
                DeleteDelayed();
            else
                Invoke("DeleteDelayed", 2.07f);

            if (detailedLog)
            {
                if (vnetItem)
                    Debug.Log(LOG_TAG + " VNet model-item \"" + ItemInfo.ItemName + "\" deleted from scene as requested.");
                else
                    Debug.Log(LOG_TAG + $" Item \"" + ItemInfo.ItemName + "\" deleted from scene. Items in scene: " + Controller.ItemCountInScene());
            }
        }
    }

    /// <summary>
    /// Releases what LoadSprite acquired: textures read from disk are destroyed, cache references
    /// are released, the root object is destroyed, Live2D renderers and textures are torn down and
    /// web resources are freed.
    /// </summary>
    private void DeleteDelayed()
    {
        // Destroy textures created for static image and sprite sequence animations
        if (ItemInfo.WasJustDraggedIn && itemTextures != null && !itemTextures.IsEmpty())
            foreach (var tex in itemTextures)
                if (tex != null) Destroy(tex);

        // Mark as no longer in use and allow destruction
        if (textureCacheEntriesForThisItem != null)
        {
            // Cached textures are never destroyed here; dropping the reference lets the cache
            // decide when to free them.
            foreach (var cacheEntry in textureCacheEntriesForThisItem)
                cacheEntry.RemoveReference();
            textureCacheEntriesForThisItem.Clear();
        }

        // Destroy all references of item in scene
        Destroy(baseTransform.gameObject);

        // Unity's Destroy takes effect at the end of the frame, so the Live2D and web cleanup
        // below still runs on live objects.
        if (ItemInfo.AssetType == ItemAssetType.Live2D && live2DItem != null)
        {
            VTubeStudioModel itemModel = live2DItem.GetItemModel();

            if (itemModel != null && itemModel.Live2DModel != null)
            {
                Debug.Log(LOG_TAG + " Deleting textures for Live2D item \"" + ItemInfo.ItemName + "\".");
                // The renderer list is copied first because its components are destroyed while
                // iterating. Each renderer's main texture is captured before its renderer is
                // destroyed.
                foreach (CubismRenderer render in itemModel.Live2DModel.GetComponent<CubismRenderController>().Renderers.ToList())
                {
                    Texture2D t = render.MainTexture;
                    Destroy(render); // Destroy game-object-GUI component.
                    Destroy(t); // Destroy the texture loaded from disk.
                }
                // The model's moc is cleared after its textures are gone.
                itemModel.Live2DModel.SetMocNull();
                Debug.Log(LOG_TAG + " Done deleting textures for Live2D item \"" + ItemInfo.ItemName + "\".");
            }
        }

        if (ItemInfo.AssetType == ItemAssetType.Web && webItem != null)
        {
            // Frees the web view's resources as the final step of deletion.
            webItem.ReleaseResources();
        }
    }

    /// <summary>
    /// Rotates and scales item by changes to mouse scroll-wheel.
    /// </summary>
    /// <returns>The and scale sprite.</returns>
    public bool DoRotationAndScale()
    {
        // Locked items return false at once, except web items, which keep going but receive a
        // wheel delta of 0 below.
        if (ItemInfo.IsLocked && !ItemInfo.IsWeb)
            return false;

        // Checks item click while pressing ctrl - flips the item
        if (mouseOver)
            checkCtrlClickFlipItem();

        // Rotate while holding left control; holding left alt makes rotation and scaling slower.
        var mouseWheelDelta = !mouseOver || ItemInfo.IsLocked ? 0f : Input.mouseScrollDelta.y;
        var shouldRotate = Input.GetKey(KeyCode.LeftControl);
        var fastRotateOrScaleModifier = Input.GetKey(KeyCode.LeftAlt) ? 0.25f : 1f;

        // Scroll sensitivity grows with size: scaleStorage is mapped from Min..Max/2 onto
        // 0.6..2.8, so larger items scale in bigger steps.
        var scaleByMaxSize = MathExtensions.MapAndClamp(scaleStorage, ScaleLimit.Min, ScaleLimit.Max / 2, 0.6f, 2.8f);
        // Raw wheel input is smoothed over about 0.1 s, so one wheel notch keeps changing rotation
        // or scale for several frames.
        smoothedScrollDelta = Mathf.SmoothDamp(smoothedScrollDelta, mouseWheelDelta, ref scrollVelocity, 0.1f);
        mouseWheelDelta = smoothedScrollDelta;

        // Without this, the sudden rotation and scale pump still occurs (updated order and spawn again start).
        baseTransform.localEulerAngles = new Vector3(0f, 0f, rotationStorage);
        // The stored values are written back before the increment, so a pose changed by something
        // else is overwritten with the stored one.
        baseTransform.localScale = new Vector3(scaleStorage, scaleStorage, 1f);

        if (shouldRotate)
        {
            // A smoothed delta of 1 rotates by 3 degrees, or 0.75 degrees with left Alt held.
            mouseWheelDelta *= 3f * fastRotateOrScaleModifier;
            rotationStorage += mouseWheelDelta;
            baseTransform.localEulerAngles += new Vector3(0f, 0f, mouseWheelDelta);
        }
        else
        {
            // A smoothed delta of 1 at factor 1, without Alt, adds 0.395 to the scale; with Alt it
            // adds 0.09875.
            mouseWheelDelta *= 0.395f * fastRotateOrScaleModifier * scaleByMaxSize;
            scaleStorage += mouseWheelDelta;
            // Only scaleStorage is clamped. The transform gets the unclamped increment, and the
            // next call's write-back brings it inside the limits.
            scaleStorage = Mathf.Clamp(scaleStorage, ScaleLimit.Min, ScaleLimit.Max);
            baseTransform.localScale += new Vector3(mouseWheelDelta, mouseWheelDelta, 0f);
        }

        // Record that a pinned item was scrolled
        if (Mathf.Abs(mouseWheelDelta) > 0.00001f && ItemInfo.IsPinned)
        {
            // Scrolling a pinned item counts as a move so position sync picks it up. In a collab,
            // the cross-pin controller also gets the delta and delays its pin.
            MovementTracker.SetItemWasMovedWhilePinned();
            if (PlatformHelper.SupportsSteam)
            {
                if (collabState != null && collabState.IsActive())
                {
                    // We need to sched this as a pin so that it does not immediately unpin on scroll
                    crossPinController.ItemScrolledDelayCrossPin(this, mouseWheelDelta);
                }
            }
        }

        if (ItemInfo.IsWeb)
            SetWebItemSortingOrderBasedOnMainItem();

        // Returns whether the pointer is over the item, not whether anything changed.
        return mouseOver;
    }


    /// <summary>
    /// Passes the sprite's sorting order on to the web view so the page renders at the same depth
    /// as the item's sprite.
    /// </summary>
    public void SetWebItemSortingOrderBasedOnMainItem()
    {
        if (ItemInfo.IsWeb && webItem != null && itemSpriteRenderer != null)
            webItem.SetItemSpriteSortingOrder(itemSpriteRenderer.sortingOrder);
    }

    /// <summary>
    /// Sets the item's lock state to a new state.
    /// </summary>
    /// <param name="newLockState">Lock or unlock item.</param>
    public void SetLock(bool newLockState)
    {
        // Calls ToggleLock only on a real change, so asking for the current state plays no
        // animation or particles.
        if (newLockState != ItemInfo.IsLocked)
            ToggleLock();
    }

    /// <summary>
    /// Lock/unlocks item on double click, unless double click locking is disabled for web items.
    /// </summary>
    public void DoubleClick_ToggleLock()
    {
        // Toggles in every case except one: the platform supports web items, this item is a web
        // item, and double-click locking is turned off for web items.
        if (!(PlatformHelper.SupportsWebItems &&
            ItemInfo != null && ItemInfo.IsWeb &&
            !WebItemController.DoubleClickLockAllowed()))
        {
            ToggleLock();
            SingletonMonoBehaviour<WebItemController>.Instance().SyncToggles();
        }
    }

    /// <summary>
    /// Toggles the lock of the item.
    /// </summary>
    public void ToggleLock()
    {
        // VNet items and items waiting for deletion after a cross-pin never change their lock
        // state.
        if (IsAnyVNet())
            return;

        if (ItemInfo.WaitingForDeletionAfterCrossPin)
            return;

        ItemInfo.IsLocked = !ItemInfo.IsLocked;
        itemAnimator.SetTrigger("toggleLock");
        // Plays six lock particles and the lock animation, then updates the collider for the new
        // state.
        lockParticles.Emit(6);
        UpdateInteractableState();

        // The API gets the lock event only on desktop.
        if (PlatformHelper.IsDesktop)
            itemAPIEventHandler.ItemLockedUnlocked(this, ItemInfo.IsLocked);

        Debug.Log(LOG_TAG + " " + (ItemInfo.IsLocked ? "Locked" : "Unlocked") + " item \"" + ItemInfo.ItemName + "\"");
    }

    /// <summary>
    /// Called when the item is single-clicked.
    /// </summary>
    public void ItemClicked()
    {
        if (PlatformHelper.IsDesktop)
            itemAPIEventHandler.ItemClicked(this);
    }

    /// <summary>
    /// Called to allow/disallow interaction depending on scene mode.
    /// </summary>
    public void SetInteractable(bool isInteractable)
    {
        // The scene's permission is stored here and combined with the item's own state in
        // UpdateInteractableState.
        interactionAllowedByScene = isInteractable;
        UpdateInteractableState();
    }

    public void UpdateInteractableState()
    {
        if (ItemInfo == null)
        {
            Debug.Log(LOG_TAG + " Called UpdateInteractableState with NULL ItemInfo.");
            return;
        }

        // Interactable only if the scene allows it, the item is unlocked, no API pin is running
        // and the item is not waiting for deletion after a cross-pin.
        var shouldBeInteractable = interactionAllowedByScene && !ItemInfo.IsLocked && !itemPinOngoingFromAPI && !ItemInfo.WaitingForDeletionAfterCrossPin;

        if (itemCollider != null && itemCollider.enabled != shouldBeInteractable)
            itemCollider.enabled = shouldBeInteractable;

        // Live2D items forward the same state to their model so its own hit-testing follows along.
        if (ItemInfo.IsModel && live2DItem != null)
            live2DItem.UpdateInteractableState(shouldBeInteractable);
    }

    /// <summary>
    /// Triggered when mouse is clicked on item.
    /// </summary>
    public void StartDrag()
    {
        // Automatically unpin items while within a collab, as this allows users to pick up other's items. This may change in the future as more functionalities are added to the system.
        if (ItemInfo.IsPinned && !currentlyAutoUnpinning && PlatformHelper.SupportsSteam && SingletonMonoBehaviour<CollabState>.Instance().IsActive())
            UnpinIfPinned();

        // Reset rot
        if (PlatformHelper.IsSmartphone)
        {
            // On smartphones the child's z rotation is folded into the root. For example, child 30
            // degrees and root 10 degrees become root 40 degrees and child 0.
            var flip = baseTransform.GetChild(0).localEulerAngles;
            var rot = baseTransform.localEulerAngles;
            rot.z += flip.z;
            flip.z = 0;
            baseTransform.GetChild(0).localEulerAngles = flip;
            baseTransform.localEulerAngles = rot;
        }

        GestureTransformer.EnableSmoothing = PlatformHelper.IsDesktop;

        //Stop tracking
        if (tracker != null) tracker.StopTracking();
        // Pinned state is cleared for every grab, locked or not; StopDrag works it out again.
        ItemInfo.IsPinned = false;

        // Do not start dragging locked items:
        var movementRequestActiveAndBlocksItemMovement = ItemInfo != null && PlatformHelper.IsDesktop && Executor_ItemMoveRequest.HasOngoingBlockingMovement(ItemInfo.ItemInstanceUUID);
        // dragging stays false for locked items and for items held by a blocking move request, so
        // StopDrag and the Update drag checks treat them as not moved.
        if (!ItemInfo.IsLocked && !movementRequestActiveAndBlocksItemMovement)
            dragging = true;

        // When the recycle bin is active, it is re-armed for own items.
        if (RecycleBin.IsActive() && !IsAnyVNet())
            RecycleBin.Activate();

        // Grabbing another participant's model in item mode sends an order message and refreshes
        // the VNet ordering.
        var isVNetModelThatWasGrabbed = ItemInfo.IsVNetModel && ItemInfo.VNetOwner != 0 && !currentlyAutoUnpinning;

        if (isVNetModelThatWasGrabbed)
        {
            if (PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam)
            {
                MessageHandler_Order.VNetModelMovedInItemMode(ItemInfo.VNetOwner);
                SingletonMonoBehaviour<VNetModelLoader>.Instance().OrdersUpdated();
            }
        }

        // A new grab cancels any cross-pin scheduled for this item.
        if (PlatformHelper.SupportsSteam)
            crossPinController.CancelCrossPin(this);
    }

    public bool IsAnyVNet()
    {
        return ItemInfo.IsAnyVNet();
    }

    /// <summary>
    /// Schedules StopDrag with attemptingAutoPin set, so the pin uses the ArtMesh named in
    /// ItemInfo.PinnedTo instead of a raycast. A delay of 0.00001 s or less runs it right away, and
    /// HasPendingPin reports a scheduled call.
    /// </summary>
    public void PinInSeconds(float seconds, bool detailedLog)
    {
        if (detailedLog)
            Debug.Log("[ItemSystem] Attempting to re-attach pinned item: \"" + ItemInfo.ItemName + "\".");

        attemptingAutoPin = true;
        if (seconds <= 0.00001f)
        {
            StopDrag();
            return;
        }
        Invoke("StopDrag", seconds);
    }

    /// <summary>
    /// Triggered when mouse is released after clicking on item.
    /// </summary>
    public void StopDrag()
    {
        // Puts the item back on the default VNet sorting layer before deciding where it lands.
        itemDragOnOtherPeopleCheckForVNet(ItemSortLayerSetType.Default);
        itemWasMovedSinceLastVNetSync = true;
        SetDeleteHover(false);
        dragging = false;
        string pinnedTo = null;
        var onForeignVNetModel = false;
        VNetParticipantLoadedModel vNetModelPinnedTo = null;
        var revertStateHold = false;
        // An auto-pin of a locked item unlocks it briefly so the early return below does not stop
        // it; the lock is restored near the end.
        if (attemptingAutoPin && ItemInfo.IsLocked)
        {
            ItemInfo.IsLocked = false;
            revertStateHold = true;
        }

        if (!attemptingAutoPin)
        {
            // Only a manual drop can end in the lock return or in deletion over the recycle bin.
            if (ItemInfo.IsLocked)
                return;

            if (DeleteIfOverBin())
                return;
        }

        if (!ItemInfo.TrackingModel)
        {
            // Items that do not track a model never pin; IsPinned stays false as StartDrag left
            // it.
            attemptingAutoPin = false;
            return;
        }

        // VNet items pin against the model of vNetItemToPinTo, all others against the main model.
        var vtsModel = ItemInfo.IsVNetItem ? vNetItemToPinTo.itemVTSModel : VTubeStudioModelLoader.GetMainModel();
        lastPinRaycastHit = null;

        // Unpin requested
        if (currentlyAutoUnpinning)
        {
            // An unpin request detaches without raycasting.
            itemNotOnModel();
        }
        else
        if (vtsModel != null)
        {
            var hitInfo = raycastModel(vtsModel);
            // Cross-pins onto the main model skip the raycast against other participants' models.
            vNetModelPinnedTo = executingCrossPin ? null : raycastVNetModels(hitInfo: hitInfo, printLog: true, returnResultEvenIfMainModelIsInFrontOfVNetRaycastHit: false);
            var foreignModelPinnedToAtRaycast = vNetModelPinnedTo != null;
            // A hit on another participant's model replaces the hit list and the target model with
            // those found by raycastVNetModels.
            if (foreignModelPinnedToAtRaycast && ItemInfo.PinnedToForeignVNetModel)
            {
                hitInfo = ItemInfo.ForeignVNetModelRaycastHits;
                vtsModel = ItemInfo.ForeignVNetModelItem.GetVTubeStudioModel();
                onForeignVNetModel = true;
            }

            if (hitsFromAPIPin != null)
            {
                // An API pin from TryPinTo overrides the raycast with its prepared hits, and they
                // are used only once.
                hitInfo = hitsFromAPIPin;
                hitsFromAPIPin = null;
            }

            if (hitInfo.HasItems())
            {
                CubismDrawable drawableToAttach = null;

                // Record position and rotation relative to the foreign VNet model
                if (foreignModelPinnedToAtRaycast)
                {
                    var ownItemTransform = ItemInfo.ItemObjectInScene.transform;
                    var ownItemModel = vtsModel;
                    var ownItemModelTransform = ownItemModel.transform;
                    ItemInfo.Position = ownItemTransform.localPosition;
                    // The item's angle relative to the foreign model is stored as its rotation, so
                    // the pin keeps the on-screen angle. For example, item 50 degrees and model 20
                    // degrees store 30 degrees.
                    var insertedItemAngle = ownItemTransform.localEulerAngles.z - ownItemModelTransform.eulerAngles.z;
                    ItemInfo.Rotation = insertedItemAngle;
                    rotationStorage = insertedItemAngle; // Hold and forcibly assign during DoRotationAndScale()
                    baseTransform.localEulerAngles = new Vector3(0f, 0f, insertedItemAngle);
                }

                // Attach to the last hit
                drawableToAttach = hitInfo.Last().Drawable;

                pinnedTo = drawableToAttach.name;

                // Do the bulk of the attachment work
                attachItemBasedOnHit(vtsModel, hitInfo.Last());

                // Check if art mesh is set to delete item on drop - executes if item is NOT a VNet item.
                deleteItemIfArtMeshOnDeleteList(vtsModel, hitInfo.Last());

                // Smoothing is switched off for a pinned item so the transformer does not smooth
                // against the tracked movement.
                GestureTransformer.EnableSmoothing = false;

                if (hitInfo.Last().BarycentricHit != null)
                    lastPinRaycastHit = hitInfo.Last().BarycentricHit;

                VNetItemCrossPinningController.ShowCrossPinInfo();
            }
            else
            {
                itemNotOnModel();
            }
        }

        // Set Item Variables based on Pin Status
        var newItemPinState = pinnedTo != null && itemIsCurrentlyOnModel && vtsModel != null && tracker != null;
        ItemInfo.IsPinned = newItemPinState;
        ItemInfo.PinnedTo = newItemPinState ? pinnedTo : string.Empty;
        ItemInfo.PinnedModel_Live2D = newItemPinState ? vtsModel.name : string.Empty;
        ItemInfo.PinnedModel_VTS = newItemPinState && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.Name : string.Empty;
        ItemInfo.PinnedModel_InternalID = newItemPinState && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.ModelID : string.Empty;
        // Vertex IDs are stored space-separated, together with the tracker's centre offset.
        ItemInfo.PinnedVertexIDs = newItemPinState ? string.Join(" ", tracker.GetAttachedVertexIDs()) : string.Empty;
        ItemInfo.PinnedVertexCenterOffset = newItemPinState ? tracker.GetAttachmentCenterOffset() : Vector3.zero;

        if (PlatformHelper.IsDesktop)
            itemAPIEventHandler.ItemPinnedUnpinned(this, itemIsCurrentlyOnModel);

        // A drop that did not pin is checked for being off screen, and off-screen items are
        // deleted right away without the delay.
        if (!newItemPinState)
            DeleteIfOffScreen(true);

        // Restores the lock that the auto-pin suspended above.
        if (revertStateHold)
            ItemInfo.IsLocked = true;
        attemptingAutoPin = false;

        // VNet Cross-pin
        if (onForeignVNetModel)
        {
            // Pins onto another participant's model are sent as cross-pin data built from the pin
            // fields just stored, then the item moves to the top drag layer.
            var pinInfo = new VNetItemPinData();
            pinInfo.IsPinned = ItemInfo.IsPinned;
            pinInfo.PinnedToSteamID = ItemInfo.GetPinnedSteamID();
            pinInfo.PinnedTo = ItemInfo.PinnedTo;
            pinInfo.PinnedModel_InternalID = ItemInfo.PinnedModel_InternalID;
            pinInfo.PinnedVertexIDs = ItemInfo.PinnedVertexIDs;
            pinInfo.PinnedVertexPositions = new List<Vector3>(ItemInfo.PinnedVertexPositions);
            pinInfo.PinnedVertexCenterOffset = ItemInfo.PinnedVertexCenterOffset;
            pinInfo.Rotation = ItemInfo.Rotation;
            pinInfo.Size = ItemInfo.Size;

            var crossPinData = new MessageHandler_CrossPin.VNetCrossPinData();
            crossPinData.Sender = SingletonMonoBehaviour<CollabState>.Instance().GetOwnSteamID();
            crossPinData.Receiver = vNetModelPinnedTo.SteamID;
            crossPinData.VNetItemID = ItemInfo.VNetItemID;
            crossPinData.ReceiverModelID = vNetModelPinnedTo.ModelID;
            crossPinData.PinData = pinInfo;

            if (PlatformHelper.SupportsSteam)
                crossPinController.ScheduleCrossPin(this, crossPinData);
            itemDragOnOtherPeopleCheckForVNet(ItemSortLayerSetType.OnTop);
        }
    }

    /// <summary>
    /// Removes the item when it lands on an ArtMesh marked as deleting items. The list is taken
    /// from the open ArtMesh-data window if it gives one, otherwise from the model's config.
    /// </summary>
    private void deleteItemIfArtMeshOnDeleteList(VTubeStudioModel vtsModelToCheck, CubismRaycastHit artMeshHit)
    {
        if (vtsModelToCheck == null || artMeshHit.Drawable == null || artMeshHit.Drawable.name == null)
            return;

        var artMeshName = artMeshHit.Drawable.Id;
        // The window result, when non-null, completely replaces the model's own delete list.
        var checkArtMeshDeleteDrag = PinExclusionWindow.GetActiveArtMeshesIfWindowActive(ArtMeshDataAddType.ItemPinCausesDelete, true);
        var deleteArtMeshesToCheck = checkArtMeshDeleteDrag ?? vtsModelToCheck.ModelJSON.ArtMeshDetails.ArtMeshesThatDeleteItemsOnDrop;

        if (deleteArtMeshesToCheck != null && deleteArtMeshesToCheck.HasItems() && deleteArtMeshesToCheck.Contains(artMeshName))
        {
            Debug.Log(LOG_TAG + " ArtMesh \"" + artMeshName + "\" was marked to delete items. Will remove item \"" + ItemInfo.ItemName + "\" from scene.");
            // Removal is delayed by 0.132 s, and VNet items are only logged.
            if (!IsAnyVNet())
                Invoke("RemoveDelayed", 0.132f); // <- Removing before item is set up can cause bugs and errors, therefore slight delay
            else
                Debug.Log(LOG_TAG + " Skipping delete because was spawned by VNet.");
        }
    }

    private void RemoveDelayed()
    {
        RemoveItem();
    }

    /// <summary>
    /// Reparents the root onto the hit ArtMesh and adds a CubismDrawableTracker. On the first
    /// attach it works out the model scale multiplier, so the item keeps its on-screen size under
    /// the scaled parent.
    /// </summary>
    private void attachItemBasedOnHit(VTubeStudioModel vtsModel, CubismRaycastHit hit)
    {
        if (logWhilePinning_SetByAPIPin)
            Debug.Log(LOG_TAG + $" Attached item \"{ItemInfo.ItemName}\" to ArtMesh \"{hit.Drawable.name}\". Vertex-tracking active.");

        // True only when moving from off-model to on-model; re-pins while already attached skip
        // the scale setup.
        var firstTimeSceneItemIsAttachedToAModel = !itemIsCurrentlyOnModel;
        itemIsCurrentlyOnModel = true;
        if (PlatformHelper.IsDesktop)
        {
            var itemAngle = base.transform.eulerAngles.z;
            baseTransform.SetParent(hit.Drawable.transform);
            // The world angle is captured before reparenting and stored as rotationStorage, so the
            // next DoRotationAndScale keeps the on-screen angle.
            rotationStorage = itemAngle;

            // Instances a new Game Object to hold the tracker script
            tracker = base.transform.parent.parent.gameObject.AddComponent<CubismDrawableTracker>();

            // Default tracker transformation using the master model:
            var trackerTransform = GameObject.Find("ModelScaleTranslateRotate").transform;

            // Set different tracker transformation when tracking foreign VNet item pin:
            if (ItemInfo.IsVNetItem)
                trackerTransform = vNetItemToPinTo.transform;
            else if (ItemInfo.PinnedToForeignVNetModel)
                trackerTransform = ItemInfo.ForeignVNetModelItem.transform;

            // The tracker receives attemptingAutoPin so it can restore the stored vertex
            // attachment instead of attaching afresh.
            tracker.InitializeTrackig(hit.Drawable, ItemInfo, attemptingAutoPin, trackerTransform);

            // Modifies item scale by game scale.
            if (firstTimeSceneItemIsAttachedToAModel)
            {
                // This gets the calculated model scale multiplier to apply to the item.
                var scaleMult = getModelScaleMultiplier(vtsModel);
                ItemInfo.ModelScaleMultiplier = scaleMult;

                // Default pin used scaleStorage, however unpin changes it so we need Size to carry the value for later.
                if (attemptingAutoPin)
                {
                    // Size holds the unpinned size, so dividing by the multiplier gives the local
                    // scale under the pinned parent. For example, Size 1 with multiplier 1/87
                    // gives 87.
                    var newItemScaleValue = ItemInfo.Size / scaleMult;
                    scaleStorage = newItemScaleValue;

                    // Keep the scale within the limits by adjusting the model scale multiplier.
                    if (scaleStorage <= ScaleLimit.Min || scaleStorage >= ScaleLimit.Max)
                    {
                        // Out-of-range scales move their excess into the multiplier. With Min 1
                        // and a scale of 87, the modifier is 1/87 and the multiplier grows
                        // 87-fold, then scaleStorage is clamped into the limits.
                        var largestScaleModifier = ScaleLimit.Min / scaleStorage;
                        if (largestScaleModifier != 0f)
                        {
                            scaleMult /= largestScaleModifier;  // Cannot be 0 - otherwise division fails and returns Infinity
                            ItemInfo.ModelScaleMultiplier /= largestScaleModifier;
                        }
                        scaleStorage = scaleStorage.ClampBetween(ScaleLimit.Min, ScaleLimit.Max);
                    }

                    // Manual correction as we override an existing automatic rotation!
                    var targetTrackerTransform = trackerTransform;
                    // Adds the tracked transform's z rotation so an auto-pin lands at the same
                    // angle as the original pin.
                    rotationStorage += targetTrackerTransform.localEulerAngles.z;   // Needed to making landing rotation identical to original pin

                    // Called once at once to write the adjusted rotation and scale onto the
                    // transform.
                    DoRotationAndScale();
                }
                else
                {
                    // A manual pin records the size the item would have unpinned. For example, a
                    // local scale of 87 under multiplier 1/87 gives Size 1.
                    ItemInfo.Size = scaleStorage * scaleMult;
                }

                // The scale is applied to this component's parent, so the root's local scale and
                // the parent's scale together give the final size.
                base.transform.parent.localScale = new Vector3(scaleMult, scaleMult, 1f);
            }
        }
        else
        {
            //Smartphone pin settings.
            var itemZRot = baseTransform.localEulerAngles;

            // On smartphones only the first attach reparents, keeping world position.
            if (firstTimeSceneItemIsAttachedToAModel)
                baseTransform.SetParent(hit.Drawable.transform, true);

            // Modifies item scale by game scale.
            if (attemptingAutoPin)
            {
                // This gets the calculated model scale multiplier to apply to the item.
                var scaleMult = getModelScaleMultiplier(vtsModel);

                // Auto-pins divide the root scale by the multiplier. For example, a local scale of
                // 1 with multiplier 1/87 becomes 87, with z fixed at 1.
                var newSetScale = baseTransform.localScale;
                newSetScale *= 1f / scaleMult;
                newSetScale.z = 1f;
                baseTransform.localScale = newSetScale;
            }

            tracker = baseTransform.gameObject.AddComponent<CubismDrawableTracker>();
            // The smartphone tracker sits on the root and follows vNetItemToPinTo for VNet items,
            // otherwise the "ModelScaleTranslateRotate" object.
            tracker.InitializeTrackig(hit.Drawable, ItemInfo, attemptingAutoPin, ItemInfo.IsVNetItem ? vNetItemToPinTo.transform : GameObject.Find("ModelScaleTranslateRotate").transform);

            if (attemptingAutoPin)
                baseTransform.localEulerAngles = itemZRot;
        }

        // Show pin notification
        if (SingletonMonoBehaviour<ItemPinSettings>.Instance().ShouldShowPinNotifications() && !attemptingAutoPin)
            showPinNotification(vtsModel, ItemInfo.ItemName, hit.Drawable.name);
    }

    /// <summary>
    /// Parents the root back to ItemContainer. On desktop the parent scale and rotation are reset
    /// and the world size and angle go into the stored values, so the item looks the same after
    /// detaching.
    /// </summary>
    private void itemNotOnModel()
    {
        if (logWhilePinning_SetByAPIPin)
            Debug.Log(LOG_TAG + $" Item \"{ItemInfo.ItemName}\" not dropped on model. Vertex-tracking inactive.");

        if (PlatformHelper.IsDesktop)
        {
            // lossyScale and the world angle are read before reparenting. For example, a root at
            // 87 under a 1/87 parent gives a size of 1.
            var itemSize = base.transform.lossyScale.x;
            var itemAngle = base.transform.eulerAngles.z;
            baseTransform.SetParent(ItemContainer);
            base.transform.parent.localScale = new Vector3(1f, 1f, 1f);
            base.transform.parent.localEulerAngles = new Vector3(0f, 0f, 0f);
            scaleStorage = itemSize;
            rotationStorage = itemAngle;
            // justDropped lets Update apply scroll rotation and scale for one second after the
            // drop.
            justDropped = true;
            Invoke("resetJustDropped", 1f);

            var showPinNotificationIfPreviouslyPinned = SingletonMonoBehaviour<ItemPinSettings>.Instance().ShouldShowPinNotifications();
            // The unpin notification appears only when the item was on the model before this call,
            // and not during auto-pins.
            if (itemIsCurrentlyOnModel)
            {
                if (showPinNotificationIfPreviouslyPinned && !attemptingAutoPin)
                    showPinNotification(null, ItemInfo.ItemName, null);
            }
        }
        else
        {
            baseTransform.SetParent(ItemContainer, true);
        }
        itemIsCurrentlyOnModel = false;
    }

    private void resetJustDropped()
    {
        justDropped = false;
    }

    /// <summary>
    /// Returns the ArtMeshes under the item. A manual drop uses a full raycast minus excluded
    /// meshes; an auto-pin uses the single drawable named in PinnedTo. An auto-pin whose name is
    /// not found returns an empty list, which StopDrag treats as not on the model.
    /// </summary>
    private List<CubismRaycastHit> raycastModel(VTubeStudioModel vtsModel)
    {
        var hit = new List<CubismRaycastHit>();

        if (!attemptingAutoPin)
        {
            // Gets a list of all ArtMeshes that the item was dropped on and reads hit data.
            hit = vtsModel.Raycast(Live2DRaycastType.AllArtMeshes);

            // Some art meshes have been set to be ignored by the user. Since we need the data in the raycast for mesh tracking,
            // we cannot remove them when raycasting. Instead we
            // 1. Raycast the model as usual
            // 2. Find any art meshes marked as ignore (substring vts_ignore_raycast in ArtMesh ID or in User Data in Cubism Editor)
            // 3. If result count from #2 is non-zero - exclude them from the remaining raycast hits.
            var hitsToRemove = new List<CubismRaycastHit>();
            foreach (var h in hit)
            {
                if (h.Drawable != null)
                {
                    // First we get Active ArtMeshes from the artmesh data config if the window is open.
                    // If not, we check from the currently loaded model's config.
                    var artMeshesSpecified = PinExclusionWindow.GetActiveArtMeshesIfWindowActive(ArtMeshDataAddType.ItemPinExclcusion, false);

                    // Falls back to the model's saved exclusion list when it is non-empty,
                    // otherwise to an empty list, so the Contains check below never sees null.
                    var exculudedFromPinningArtMeshes = artMeshesSpecified != null
                                                    ? artMeshesSpecified
                                                    : vtsModel.ModelJSON.ArtMeshDetails != null && vtsModel.ModelJSON.ArtMeshDetails.ArtMeshesExcludedFromPinning != null && vtsModel.ModelJSON.ArtMeshDetails.ArtMeshesExcludedFromPinning.Count > 0 ? vtsModel.ModelJSON.ArtMeshDetails.ArtMeshesExcludedFromPinning :
                                                    new List<string>(); // Empty list to avoid null at the next else-if check if empty.

                    // Hits are excluded by the ignore marker in their ID or by being on the
                    // exclusion list.
                    if (h.Drawable.Id != null && (h.Drawable.Id.ToLowerInvariant().Contains(VTS_IGNORE_RAYCAST) || exculudedFromPinningArtMeshes.Contains(h.Drawable.Id)))
                    {
                        hitsToRemove.Add(h);
                        continue;
                    }

                    // ArtMesh not allowed by the specific pin layer setting
                    if (ItemInfo.WithinModelPin_SpecificPinLayer_On && !pinSettings.ItemCanPinToDrawableWithinModel(h.Drawable, vtsModel, ItemInfo))
                    {
                        // With a specific pin layer turned on, meshes that the pin settings reject
                        // are removed.
                        hitsToRemove.Add(h);
                    }
                    // ArtMesh above the item within the model
                    else if (h.Drawable.Id != null && ItemInfo.WithinModelPin_On && ItemInfo.WithinModelPin_DoNotPinToLayersAboveItem && !pinSettings.ItemCanPinToDrawableWithinModel(h.Drawable, vtsModel, ItemInfo))
                    {
                        // The same pin-settings check removes meshes above the item's within-model
                        // layer when that option is on.
                        hitsToRemove.Add(h);
                    }
                    else
                    {
                        // Fetch from Cubism Live2D User Data
                        var optionalUserData = h.Drawable.GetComponent<CubismUserDataTag>();
                        // The ignore marker can also come from Cubism user data on the drawable,
                        // compared in lowercase.
                        if (optionalUserData != null && optionalUserData.Value != null && optionalUserData.Value.ToLowerInvariant().Contains(VTS_IGNORE_RAYCAST))
                            hitsToRemove.Add(h);
                    }
                }
            }

            if (logWhilePinning_SetByAPIPin)
                Debug.Log($"{LOG_TAG} Tracked item was dropped. Live2DRaycaster returned {hit.Count} hit{StringHelper.Plural(hit.Count)}.");

            // Remove ignored ArtMeshes from the hits:
            if (hitsToRemove.HasItems())
            {
                if (logWhilePinning_SetByAPIPin)
                    Debug.Log($"{LOG_TAG} Ignoring marked ArtMeshes: {hitsToRemove.Count}. Remaining number of ArtMeshes: {hit.Count - hitsToRemove.Count}");

                // Except removes the marked hits and keeps the remaining ones in raycast order, so
                // the last hit is still the one StopDrag attaches to.
                hit = hit.Except(hitsToRemove).ToList();
            }
        }
        else
        {
            // Matches on the drawable's GameObject name and stops at the first match.
            foreach (CubismDrawable drawable in vtsModel.Live2DModel.Drawables)
                if (drawable.name.Equals(ItemInfo.PinnedTo))
                {
                    Debug.Log(LOG_TAG + " Found ArtMesh \"" + ItemInfo.PinnedTo + "\" in model \"" + vtsModel.ModelJSON.Name + "\". Attaching...");
                    hit.Add(new CubismRaycastHit { Drawable = drawable });
                    break;
                }
        }
        return hit;
    }

    /// <summary>
    /// Returns the factor the pinned parent is scaled by, so the item keeps its on-screen size once
    /// it is under the ArtMesh.
    /// </summary>
    private float getModelScaleMultiplier(VTubeStudioModel vtsModel)
    {
        // On another participant's model the factor cancels that model's world scale. For example,
        // a lossy scale of 2 gives 0.5.
        if (ItemInfo.PinnedToForeignVNetModel)
            return 1f / vtsModel.transform.lossyScale.x;

        var itemIsAnyVNetItem = ItemInfo.IsVNetItem;

        var vtsCurrentDistanceScale = itemIsAnyVNetItem ? 1f : vtsModel.GetCurrentDistanceScale();
        var itemToModelMargin = 87; // Margin of scene item to main model. 87 is the natural margin to a 100% size item.
        var controllerScaleModifier = itemIsAnyVNetItem ? 1f : 1f / ModelTransformController.GetCurrentScale(); // Modifies scale in accordance to scaling of ModelScaleTranslateRotate.
        // For the main model with distance scale 1 and controller scale 1 the result is 1/87,
        // about 0.0115. A controller scale of 2 halves it to 1/174. VNet items use 1 for both
        // terms.
        var modelScaleMultiplier = 1f / itemToModelMargin / vtsCurrentDistanceScale;

        return controllerScaleModifier * modelScaleMultiplier;
    }

    /// <summary>
    /// Deletes item when moved off screen.
    /// </summary>
    public bool DeleteIfOffScreen(bool deleteImmediate = false)
    {
        // Pinned, dragged and API-pinned items are never treated as off screen.
        if (!ItemInfo.IsPinned && !dragging && !itemPinOngoingFromAPI)
        {
            bool isOffScreen;
            // Each asset type uses its own visibility test: the model's screen check, the web
            // view's check, or the sprite renderer's visibility.
            if (ItemInfo.AssetType == ItemAssetType.Live2D && itemVTSModel != null)
                isOffScreen = itemVTSModel.EntirelyOffScreen();
            else if (ItemInfo.AssetType == ItemAssetType.Web && webItem != null)
                isOffScreen = !webItem.IsOnScreen();
            else
                isOffScreen = !GetComponent<SpriteRenderer>().isVisible;

            if (isOffScreen)
            {
                Debug.Log(LOG_TAG + " Item \"" + ItemInfo.ItemName + "\" was moved off screen and was removed from scene.");
                RecycleBin.Deactivate();
                if (!ItemInfo.IsAnyVNet())
                {
                    RemoveItem(deleteImmediate);
                }
                else
                {
                    Debug.Log(LOG_TAG + " Skipping delete because was spawned by VNet.");
                }
                // Returns true for any off-screen item, including VNet items that were only logged
                // and not removed.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Deletes item when dropped on recycle bin.
    /// </summary>
    private bool DeleteIfOverBin()
    {
        // Dropping over an active bin disables the gesture transformer before removal, so the
        // transformer does not act on the item during its removal animation.
        if (RecycleBin.IsActive() && !IsAnyVNet() && !itemPinOngoingFromAPI)
        {
            RecycleBin.Deactivate();
            setGestureTransformer(false);
            RemoveItem();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds and pushes the pin or unpin toast. Unpinned is chosen when either the model or the
    /// ArtMesh is null.
    /// </summary>
    private void showPinNotification(VTubeStudioModel pinnedToVTSModel, string itemName, string pinnedToArtMesh)
    {
        if (ItemInfo.IsVNetItem)
            return; // Do not show notifications for VNet spawned items

        var unpinned = pinnedToVTSModel == null || pinnedToArtMesh == null;
        // When the random draw between 0 and 817 comes out as 5, the rare pin toast type is used
        // instead of the normal one.
        var tst = RandomHelper.RandomIntInclusive(0, 817) == 5;
        var pinHelpType = tst ? InfoPushdownType.PinnedRare : unpinned ? InfoPushdownType.Unpinned : InfoPushdownType.Pinned;
        // When pinned onto another participant's model, that participant's nickname is added after
        // the ArtMesh name.
        var isVNetArtMeshOwnedOwner = (!unpinned && pinnedToVTSModel != null && pinnedToVTSModel.ModelJSON != null && pinnedToVTSModel.ModelJSON.ItemSettings != null && pinnedToVTSModel.ModelJSON.ItemSettings.ItemInfo != null && pinnedToVTSModel.ModelJSON.ItemSettings.ItemInfo.IsVNetModel && pinnedToVTSModel.ModelJSON.ItemSettings.ItemInfo.VNetOwner != 0);
        var ownerStr = isVNetArtMeshOwnedOwner ? $" ({SteamNameDatabase.GetNicknameForSteamID(pinnedToVTSModel.ModelJSON.ItemSettings.ItemInfo.VNetOwner)})": string.Empty;

        // Show format when dragging VNet item - should be used for cross-pin too
        if (ItemInfo.IsVNetModel && ItemInfo.VNetOwner != 0)
            itemName = SteamNameDatabase.GetNicknameForSteamID(ItemInfo.VNetOwner);

        // Sets text to use in info pushdown
        var pinInfoText = StringHelper.SizePercent(
             unpinned ? string.Format(L.GetString("pinning_m_unpin_notification"), StringHelper.EmphasisNonBold(itemName)) :
                        string.Format(L.GetString("pinning_m_notification"), StringHelper.EmphasisNonBold(itemName), StringHelper.EmphasisNonBold(pinnedToArtMesh) + ownerStr)
            , 94);

        // A UUID that is missing or shorter than four characters is replaced by a random
        // ten-character ID for the toast.
        var infoUUID = ItemInfo.ItemInstanceUUID == null || ItemInfo.ItemInstanceUUID.Length < 4 ? StringHelper.GetRandomString(10) : ItemInfo.ItemInstanceUUID;
        SingletonMonoBehaviour<InfoPushdown>.Instance().Push(pinHelpType, pinInfoText,
                                       130, -1, false, infoUUID, true);
    }

    public bool IsDragging()
    {
        return dragging;
    }

    public bool IsLocked()
    {
        return ItemInfo.IsLocked;
    }

    /// <summary>
    /// Sets mouse-over to allow rotate and scale.
    /// </summary>
    public void OnMouseEnter_A()
    {
        mouseOver = true;
    }

    /// <summary>
    /// Disables mouse-over to disable rotate and scale.
    /// </summary>
    public void OnMouseExit_A()
    {
        mouseOver = false;
    }

    private void OnDisable()
    {
        // Clears hover when the object is disabled, so scroll and ctrl-click do not act on
        // re-enable until the pointer enters again.
        mouseOver = false;
    }

    /// <summary>
    /// Animates item when mouse hovers over item and recycle bin is active.
    /// </summary>
    public void SetDeleteHover(bool on)
    {
        // Both the sprite animator and the Live2D holder animator get the same flag.
        itemAnimator.SetBool("deleteHover", on);
        itemAnimatorLive2D.SetBool("deleteHover", on);
    }

    public bool ItemAttachedToModel()
    {
        return itemIsCurrentlyOnModel;
    }

    public bool HasPendingPin()
    {
        // True while a StopDrag from PinInSeconds is still scheduled.
        return IsInvoking("StopDrag");
    }

    /// <summary>
    /// Called when this script is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // A scheduled auto-pin must not run on a destroyed object.
        CancelInvoke("StopDrag");

        // Returns the temporary video render texture.
        if (videoTexture != null)
        {
            // The player is detached from the render texture before it goes back to the temporary
            // pool.
            if (video != null)
                video.targetTexture = null;
            RenderTexture.ReleaseTemporary(videoTexture);
            videoTexture = null;
        }

        // Make sure the rest of position data is stored in transform if item is destroyed - this makes the state available in frontend and API.
        if (ItemInfo.ItemObjectInScene != null && ItemInfo.ItemObjectInScene.transform != null)
        {
            // The final root transform goes back into ItemInfo. Pinned items on desktop are
            // converted to standalone values. For example, a local scale of 87 times a multiplier
            // of 1/87 is stored as Size 1, and the model's rotation at pin time is subtracted.
            var scn = ItemInfo.ItemObjectInScene.transform;
            ItemInfo.Rotation = scn.localEulerAngles.z;
            ItemInfo.Position = scn.localPosition;
            ItemInfo.Size = scn.localScale.x;

            if (PlatformHelper.IsDesktop && ItemInfo.IsPinned && ItemInfo.TrackingModel)
            {
                ItemInfo.Rotation -= ItemInfo.ModelRotationWhenPinned;
                ItemInfo.Size *= ItemInfo.ModelScaleMultiplier;
            }
        }
        // Cleared last, so later code sees that the item no longer has a scene object.
        ItemInfo.ItemObjectInScene = null;
    }

    /// <summary>
    /// Flips the item on ctrl-click on desktop.
    /// </summary>
    private void checkCtrlClickFlipItem()
    {
        // A flip needs Ctrl held on both mouse down and up, with the up coming within 0.2 s;
        // otherwise ctrlClickTimerOver clears the flag.
        if (PlatformHelper.IsDesktop && !MovementTracker.IsMoving())
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    CancelInvoke("ctrlClickTimerOver");
                    flipClickStarted = true;
                    Invoke("ctrlClickTimerOver", 0.2f);
                }
                else if (Input.GetMouseButtonUp(0) && flipClickStarted)
                {
                    CancelInvoke("ctrlClickTimerOver");
                    flipClickStarted = false;

                    // Web items are never flipped by ctrl-click.
                    if (ItemInfo.AssetType == ItemAssetType.Web)
                    {
                        Debug.Log($"{LOG_TAG} Ctrl-clicked Web Item. This usually flips items, but is not supported for Web Items. Please flip Web Items using the normal Web Item config menu.");
                        return;
                    }

                    FlipNow();
                    Debug.Log($"{LOG_TAG} Ctrl-clicked item. Flipping item. Flipped state: {ItemInfo.IsFlipped}");
                }
            }
        }
    }

    /// <summary>
    /// Toggles the flip and applies it to the sprite, to the Live2D flip holder and to the web
    /// view, then returns the new state.
    /// </summary>
    public bool FlipNow()
    {
        ItemInfo.IsFlipped = !ItemInfo.IsFlipped;
        itemSpriteRenderer.flipX = ItemInfo.IsFlipped;
        Live2DModelFlipHolder.transform.localScale = new Vector3(ItemInfo.IsFlipped ? -1 : 1, 1, 1);

        if (ItemInfo.IsWeb)
            webItem?.SetFlipped(ItemInfo.IsFlipped);

        return ItemInfo.IsFlipped;
    }

    /// <summary>
    /// Sets click hold of mouse to false to interrupt click flip if time expired.
    /// </summary>
    private void ctrlClickTimerOver()
    {
        flipClickStarted = false;
    }

    public VTubeStudioModel GetVTubeStudioModel()
    {
        // Returns null for every non-Live2D item, even if a model reference exists.
        if (ItemInfo.AssetType != ItemAssetType.Live2D || itemVTSModel == null)
            return null;

        return itemVTSModel;
    }

    public bool WasLive2DModelClicked()
    {
        // Reads the model's clicked state, which also resets it, so each click is reported once.
        return live2DItem != null && live2DItem.GetAndResetClickedState();
    }

    public float GetItemAgeSeconds()
    {
        return itemAgeSeconds;
    }

    public int GetNumberOfFramesForAnimatedItems()
    {
        // -1 means not animated.
        return ItemInfo == null || !ItemInfo.IsAnimated || itemSprites == null ? -1 : itemSprites.Count;
    }

    public int GetCurrentFrameForAnimatedItems()
    {
        return ItemInfo == null || !ItemInfo.IsAnimated ? -1 : currentFrame;
    }

    public void SetAutoStopFrames(List<int> newAutoStopFrames)
    {
        if (newAutoStopFrames == null)
            newAutoStopFrames = new List<int>();

        // Duplicates are removed, and null becomes an empty list, which turns auto-stop off.
        autoStopFrames = newAutoStopFrames.Distinct().ToList();
    }

    public void SetFPS(float newFPS)
    {
        // Keeps progress toward the next frame as a fraction. With 0.05 s gathered at frameTime
        // 0.1, the fraction is 0.5; at 20 FPS the counter becomes 0.025 s.
        var framesAlreadyComplete = 0f;
        if (frameTimeCounter > 0f)
        {
            if (frameTimeCounter >= frameTime)
                framesAlreadyComplete = 1f;
            else
                framesAlreadyComplete = frameTimeCounter / frameTime;
        }
        // Non-animated items get frameTime 0.
        frameTime = animated ? 1f / newFPS : 0f;
        frameTimeCounter = frameTime * framesAlreadyComplete;
    }

    public void SetAnimationPlayState(bool newAnimationPlayState)
    {
        // Non-animated items can never be set to playing.
        animationPlayState = animated ? newAnimationPlayState : false;
    }

    public void SetFrame(int newCurrentFrame)
    {
        if (animated)
        {
            var previousFrame = currentFrame;
            // The request is clamped to the frame range. With 10 frames, 15 becomes 9 and -3
            // becomes 0.
            currentFrame = (animated ? newCurrentFrame.ClampBetween(0, itemSprites.Count - 1) : 0);

            // Reset
            frameTimeCounter = 0f;

            // The sprite is only swapped when the frame actually changes, but the timer restarts
            // in either case.
            if (previousFrame != currentFrame)
                itemSpriteRenderer.sprite = itemSprites[currentFrame];
        }
    }

    public void SetBrightness(float newBrightness)
    {
        // Brightness is clamped to 0..1 and LateUpdate applies it from then on.
        currentSpriteBrightness = MathExtensions.Clamp01(newBrightness);
        itemBrightnessOrOpacityControlledByAPI = true;
    }

    public void SetOpacity(float newOpacity)
    {
        currentOpacity = MathExtensions.Clamp01(newOpacity);
        itemBrightnessOrOpacityControlledByAPI = true;
    }

    public bool IsAnimationPlaying()
    {
        return animated ? animationPlayState : false;
    }

    [EditorCools.Button]
    public bool UnpinIfPinned()
    {
        // Returns false without doing anything when the item is not on a model.
        if (!itemIsCurrentlyOnModel)
            return false;

        // Unpinning reuses the drag path: StartDrag clears the pin, and StopDrag with
        // currentlyAutoUnpinning detaches the item without raycasting.
        setGestureTransformer(false); // Pre-set it here such that the transformer doesn't mess with pins while movement is done, unset again in method below.
        currentlyAutoUnpinning = true;
        StartDrag();
        StopDrag();
        currentlyAutoUnpinning = false;
        setGestureTransformer(true);
        return true;
    }

    private void setGestureTransformer(bool enableTransformer)
    {
        if (GestureTransformer != null)
        {
            // Enabled means the transformer drives the item, smoothed on desktop. Disabled means
            // outside changes are allowed on desktop while the transformer is off.
            GestureTransformer.AllowChangingFromOutside = !enableTransformer && PlatformHelper.IsDesktop;
            GestureTransformer.EnableSmoothing = enableTransformer && PlatformHelper.IsDesktop;
            GestureTransformer.enabled = enableTransformer;
        }
    }

    public CubismRaycaster.CubismRaycastBarycentricHitInfo GetPinHitFromLastPin()
    {
        return lastPinRaycastHit;
    }

    /// <summary>
    /// Raises itemWasMovedSinceLastVNetSync when order, flip or position changed since the last
    /// sync. Once raised it stays set, with no further checks, until the sync consumer clears it.
    /// </summary>
    private void itemMovementCheckForVNet()
    {
        if (itemWasMovedSinceLastVNetSync)
            return; // Already Needs sync -> No need to re-check anything

        if (!PlatformHelper.SupportsSteam)
            return;


        // The order flag is consumed even when nothing else changed.
        var lastOrderChange = itemOrderChangedForVNet;
        itemOrderChangedForVNet = false;    // Reset Order changed 'bool'

        // Compares the flip state with the value from the last check, then stores the current one.
        var lastVNetFlip = lastVNetFlipState != ItemInfo.IsFlipped;
        lastVNetFlipState = ItemInfo.IsFlipped;

        // A pending cross-pin onto another user makes the item count as unpinned, so the
        // free-movement test is used.
        var shouldBeTreatedAsPinned = ItemInfo.IsPinned;
        // Treat as unpinned while a cross-pin onto another user is pending
        if (PlatformHelper.SupportsSteam && crossPinController.HasPendingCrossPinOntoOtherUser(this))
            shouldBeTreatedAsPinned = false;

        // Checks if item has been moved or similar and needs to sync:
        itemWasMovedSinceLastVNetSync = shouldBeTreatedAsPinned ?
                lastOrderChange || lastVNetFlip || MovementTracker.VNetPositionUpdateRequired_Pinned() :
                lastOrderChange || lastVNetFlip || MovementTracker.VNetPositionUpdateRequired();
    }

    /// <summary>
    /// Returns and clears both the movement and pin-change flags at once. Items spawned through
    /// VNet always return false and keep their flags.
    /// </summary>
    public bool checkIfVNetPositionSyncIsRequiredAndResetSyncState()
    {
        var ownItem = !ItemInfo.IsAnyVNet();

        // We ignore VNet items:
        if (!ownItem)
            return false;

        var vnetSyncRequired = itemWasMovedSinceLastVNetSync || pinHasChangedVNet;

        itemWasMovedSinceLastVNetSync = false;
        pinHasChangedVNet = false;

        return vnetSyncRequired;
    }

    /// <summary>
    /// Moves an own item to the VNet drag layer or back to the layer for order 0. It does nothing
    /// for VNet items or when no one else has joined.
    /// </summary>
    private void itemDragOnOtherPeopleCheckForVNet(ItemSortLayerSetType setType)
    {
        if (ItemInfo.IsAnyVNet() || !collabState.IsActive() || collabState.GetJoinedUserCount() == 0)
            return;

        if (setType == ItemSortLayerSetType.Default)
        {
            SetSortingLayer_VNet(VNetHelper.GetSortingLayerNameForOrder(0));
        }
        else if (setType == ItemSortLayerSetType.OnTop)
        {
            SetSortingLayer_VNet(VNetHelper.GetItemDragSortingLayer());
        }
        else
        {
            // The hover case uses the drag layer whenever any participant's model is under the
            // item, ignoring whether the main model is in front.
            var dragLayer = raycastVNetModels(hitInfo: null, printLog: false, returnResultEvenIfMainModelIsInFrontOfVNetRaycastHit: true) != null ?
                VNetHelper.GetItemDragSortingLayer() :
                VNetHelper.GetSortingLayerNameForOrder(0);

            SetSortingLayer_VNet(dragLayer);
        }
    }

    /// <summary>
    /// Option 1 pins a VNet item onto another participant's model item; option 2 pins a borrowed
    /// item onto the main model. In both cases the pin data is copied into ItemInfo, the rotation
    /// and size are applied, and StopDrag runs at once through PinInSeconds(0) as an auto-pin.
    /// </summary>
    public void PinThisVNetItemToAVNetModelOrMyOwnModel(bool pinToMainModel, SceneItem vNetModelItemToPinTheItemTo_Option1, VNetItemPinData vNetModelItemPinInfo_Option1, VNetItemPinData ownModelToPinTo_Option2)
    {
        VNetItemPinData pinInfo = null;

        if (pinToMainModel)
        {
            if (ownModelToPinTo_Option2 == null)
                return;

            if (!ItemInfo.IsVNetBorrowed)
                return;

            // The transformer is off while the pin is applied and is turned back on at the end.
            setGestureTransformer(false);

            vNetItemToPinTo = null;
            pinInfo = ownModelToPinTo_Option2;
        }
        else
        {
            if (ItemInfo == null || vNetModelItemToPinTheItemTo_Option1 == null || vNetModelItemToPinTheItemTo_Option1.itemVTSModel == null || vNetModelItemPinInfo_Option1 == null)
                return;

            if (!ItemInfo.IsVNetItem)
                return;

            setGestureTransformer(false);

            vNetItemToPinTo = vNetModelItemToPinTheItemTo_Option1;
            pinInfo = vNetModelItemPinInfo_Option1;
        }

        ItemInfo.PinnedTo = pinInfo.PinnedTo;
        ItemInfo.PinnedModel_InternalID = pinInfo.PinnedModel_InternalID;
        ItemInfo.PinnedVertexIDs = pinInfo.PinnedVertexIDs;
        ItemInfo.PinnedVertexPositions = pinInfo.PinnedVertexPositions;
        ItemInfo.PinnedVertexCenterOffset = pinInfo.PinnedVertexCenterOffset;
        ItemInfo.Size = pinInfo.Size;
        ItemInfo.Rotation = pinInfo.Rotation;

        // Tracking has to be on, or StopDrag returns before attaching.
        ItemInfo.TrackingModel = true;

        var r = ItemInfo.Rotation;
        var s = ItemInfo.Size;
        rotationStorage = r;
        scaleStorage = s;

        baseTransform.localEulerAngles = new Vector3(0f, 0f, r);
        baseTransform.localScale = new Vector3(s, s, 1f);

        // The flag lives only for the synchronous StopDrag call and is cleared right after it.
        executingCrossPin = pinToMainModel;
        PinInSeconds(0f, true);
        executingCrossPin = false;

        setGestureTransformer(true);
    }

    /// <summary>
    /// Called from LateUpdate on Steam platforms. When the on-model state flips, it records the
    /// transform into ItemInfo, converting pinned values like OnDestroy does, and raises both sync
    /// flags.
    /// </summary>
    public void checkIfVNetPinStateHasChangedAndRecordPinRotationScale()
    {
        if (lastPinStatusVNet != itemIsCurrentlyOnModel)
        {
            pinHasChangedVNet = true;
            lastPinStatusVNet = itemIsCurrentlyOnModel;

            // Record rotation, position and scale of the item:
            var scn = ItemInfo.ItemObjectInScene.transform;
            ItemInfo.Rotation = scn.localEulerAngles.z;
            ItemInfo.Position = scn.localPosition;
            ItemInfo.Size = scn.localScale.x;

            if (PlatformHelper.IsDesktop && ItemInfo.IsPinned && ItemInfo.TrackingModel)
            {
                // For example, a local scale of 87 with multiplier 1/87 gives Size 1, and the
                // model's rotation at pin time is subtracted.
                ItemInfo.Rotation -= ItemInfo.ModelRotationWhenPinned;
                ItemInfo.Size *= ItemInfo.ModelScaleMultiplier;
            }
            itemWasMovedSinceLastVNetSync = true;
        }
    }

    /// <summary>
    /// Gets a position update for VNet, storing the information in a struct. Use checkIfVNetPositionSyncIsRequiredAndResetSyncState() to check if there are any changes compared to last position update.
    /// </summary>
    public VNetItemPositionState GetVNetPositionUpdate()
    {
        var pinned = ItemInfo.IsPinned;
        // Treat as unpinned while a cross-pin onto another user is pending
        if (PlatformHelper.SupportsSteam && crossPinController.HasPendingCrossPinOntoOtherUser(this))
            pinned = false;

        var t = base.transform;
        var p = t.position;
        var e = t.eulerAngles;
        var s = t.lossyScale;
        // Pinned items send standalone values: local scale times the multiplier, and local
        // rotation minus the model's rotation at pin time. Unpinned items send world scale and
        // rotation.
        var scale = pinned ? baseTransform.localScale.x * ItemInfo.ModelScaleMultiplier : s.x;
        var rot = pinned ? baseTransform.localEulerAngles.z - ItemInfo.ModelRotationWhenPinned : e.z;
        // The z-coordinate carries the scale.
        p.z = scale;

        var vNetPositionUpdate = new VNetItemPositionState
        {
            Flipped = ItemInfo.IsFlipped,
            ItemID = ItemInfo.VNetItemID,
            Timestamp = Time.time,
            Owner = 0,
            Dragging = dragging,
            Position = p,
            Rotation = rot,
            Pinned = pinned,
            PinData = pinned ? new VNetItemPinData() : null,
            Order = ItemInfo.Order,
            ItemSplitID = ItemInfo.WithinModelPin_SplitLive2DItemAt,
            WithinModelIDFront = ItemInfo.WithinModelPin_On ? ItemInfo.WithinModelPin_ArtMeshID : null,
            WithinModelIDBack = ItemInfo.WithinModelPin_On && ItemInfo.WithinModelPin_BackOn ? ItemInfo.WithinModelPin_ArtMeshIDBackLayers : null
        };

        if (pinned)
        {
            vNetPositionUpdate.PinData.IsPinned = pinned;
            vNetPositionUpdate.PinData.PinnedToSteamID = ItemInfo.GetPinnedSteamID();
            vNetPositionUpdate.PinData.PinnedTo = ItemInfo.PinnedTo;
            vNetPositionUpdate.PinData.PinnedModel_InternalID = ItemInfo.PinnedModel_InternalID;
            vNetPositionUpdate.PinData.PinnedVertexIDs = ItemInfo.PinnedVertexIDs;
            // The vertex positions are copied into a new list, so the message does not hold
            // ItemInfo's list.
            vNetPositionUpdate.PinData.PinnedVertexPositions = new List<Vector3>(ItemInfo.PinnedVertexPositions);
            vNetPositionUpdate.PinData.PinnedVertexCenterOffset = ItemInfo.PinnedVertexCenterOffset;
            vNetPositionUpdate.PinData.Rotation = rot;
            vNetPositionUpdate.PinData.Size = scale;
        }

        return vNetPositionUpdate;
    }

    public void SetRotationAndScaleImmediately_VNet(float rotation, float scale)
    {
        if (ItemInfo.IsAnyVNet())
        {
            // Incoming sizes are standalone values. With multiplier 1/87, a scale of 1 becomes a
            // local scale of 87.
            var scaleMult = getModelScaleMultiplier(vNetItemToPinTo.itemVTSModel);
            scale *= 1f / scaleMult;

            rotationStorage = rotation;
            scaleStorage = scale;

            //Without this, the sudden rotation and scale pump still occurs (updated order and spawn again start).
            baseTransform.localEulerAngles = new Vector3(0f, 0f, rotation);
            baseTransform.localScale = new Vector3(scale, scale, 1f);
        }
    }

    /// <summary>
    /// Sets the sorting layer of the item - used for foreign VNet items.
    /// </summary>
    /// <param name="newSortingLayerName">The new name of the sorting layer to assign the item to.</param>
    public void SetSortingLayer_VNet(string newSortingLayerName)
    {
        // Live2D items set the layer on their model's render controller, fetching it from this
        // object once when it is not yet known. Other items set it on the sprite.
        if (ItemInfo.AssetType == ItemAssetType.Live2D && live2DItem != null)
        {
            if (cubismModelRenderController == null && live2DItem.GetItemModel() != null)
            {
                var baseContr = base.GetComponent<CubismRenderController>();
                if (baseContr != null)
                    cubismModelRenderController = baseContr;
            }

            if (cubismModelRenderController != null)
                cubismModelRenderController.SortingLayer = newSortingLayerName;
        }
        else
        {
            itemSpriteRenderer.sortingLayerName = newSortingLayerName;
        }
    }

    /// <summary>
    /// Finds the participant model under the item with the highest sort layer that still passes the
    /// current threshold. It records that model on ItemInfo or clears those fields.
    /// </summary>
    VNetParticipantLoadedModel raycastVNetModels(List<CubismRaycastHit> hitInfo, bool printLog, bool returnResultEvenIfMainModelIsInFrontOfVNetRaycastHit)
    {
        // The foreign-pin fields are reset on every call, even when the call returns null right
        // after.
        ItemInfo.PinnedToForeignVNetModel = false;
        ItemInfo.ForeignVNetModelItem = null;
        ItemInfo.ForeignVNetModelRaycastHits = null;
        ItemInfo.ForeignVNetModelItemSteamID = collabState.GetOwnSteamID();

        if (!PlatformHelper.SupportsSteam || !collabState.IsActive())
            return null;

        // Do not allow raycast to model during auto-pin
        if (attemptingAutoPin)
            return null;

        var mainAreaRaycastHitTrue = hitInfo != null && hitInfo.HasItems();

        // Forcibly disallow pinning to VNet model if this item is a VNet item
        if (ItemInfo.IsAnyVNet())
            return null;

        var vNetModels = VNetModelLoader.GetLoadedModelsForAllParticipants(false);
        VNetParticipantLoadedModel foundVNetModel = null;
        // With a main-model hit only models at sort layer 0 or above are tried; without one every
        // model is.
        var maxSortLayerIDForHits = mainAreaRaycastHitTrue ? 0 : int.MinValue;

        // If always in front of foreign model is true, we ignore sorting order
        if (returnResultEvenIfMainModelIsInFrontOfVNetRaycastHit)
            maxSortLayerIDForHits = int.MinValue;

        foreach (var vNetParticipantModel in vNetModels)
            if (vNetParticipantModel.SortLayerID >= maxSortLayerIDForHits)
            {
                var sceneItem = vNetParticipantModel.Live2DItem;
                var model = sceneItem != null ? sceneItem.itemVTSModel : null;
                // Models loaded for less than the minimum time are not raycast.
                if (model != null && vNetParticipantModel.SecondsLoaded >= VNet.MIN_FOREIGN_MODEL_LOAD_TIME_UNTIL_VNET_RAYCAST_ALLOWED_SECONDS)
                {
                    var foreignModelHitsAtRaycast = raycastModel(model);
                    if (foreignModelHitsAtRaycast != null && foreignModelHitsAtRaycast.HasItems())
                    {
                        if (printLog)
                            Debug.Log($"{LOG_TAG} VNet model pin raycast hit on model: \"{model.ModelJSON.Name}\" owned by {vNetParticipantModel.SteamID}.");

                        ItemInfo.PinnedToForeignVNetModel = true;
                        ItemInfo.ForeignVNetModelItem = sceneItem;
                        ItemInfo.ForeignVNetModelRaycastHits = foreignModelHitsAtRaycast;
                        ItemInfo.ForeignVNetModelItemSteamID = vNetParticipantModel.SteamID;
                        // Each hit raises the threshold, so later models must be on an equal or
                        // higher layer to replace the result.
                        maxSortLayerIDForHits = vNetParticipantModel.SortLayerID;
                        foundVNetModel = vNetParticipantModel;
                    }
                }
            }

        // A threshold of exactly 0 means the best hit did not rise above the main model's layer,
        // and null is returned.
        return maxSortLayerIDForHits != 0 ? foundVNetModel : null;
    }


    /// <summary>
    /// Pins the item to one named ArtMesh through the drag path. Returns whether the item is on the
    /// model afterwards.
    /// </summary>
    public bool TryPinTo(string artMeshToPinTo)
    {
        // Cancel on going movement request WITH this UUID - it will free up the item for pin - this has no effect if no movement was requested for the item
        Executor_ItemMoveRequest.CancelOngoingMovementRequests(ItemInfo.ItemInstanceUUID);

        // Only desktop, tracking, unlocked and not-dragged items with a name can be pinned this
        // way.
        if (artMeshToPinTo == null || !PlatformHelper.IsDesktop || !ItemInfo.TrackingModel || ItemInfo.IsLocked || dragging)
            return false;

        var vts = VTubeStudioModelLoader.GetMainModel();

        if (vts == null)
            return false;

        //Get current item positions
        var itemPosition = transform.position;

        // Do a raycast to get all drawables
        hitsFromAPIPin = new List<CubismRaycastHit>();
        // Raycasts the main model at the item's world position rather than at the pointer.
        hitsFromAPIPin = vts.Raycast(Live2DRaycastType.AllArtMeshes, itemPosition);

        //select with that drawableID
        hitsFromAPIPin = hitsFromAPIPin.Where(dID => dID.Drawable.Id.Equals(artMeshToPinTo, System.StringComparison.CurrentCulture)).ToList();

        // Exactly one hit with that ID is needed. Any other count leaves the pin state unchanged,
        // and the on-model state is returned.
        if (hitsFromAPIPin.Count == 1)
        {
            UnpinIfPinned();
            setGestureTransformer(false);
            StopDrag();
            setGestureTransformer(true);
        }

        // Clear overloading raycasts
        this.hitsFromAPIPin = null;

        // Writes the stored rotation and scale back onto the transform after the pin.
        DoRotationAndScale();

        return itemIsCurrentlyOnModel;
    }

    public void SetItemPinOngoingFromAPI(bool apiPinOngoing, bool doLog)
    {
        // Starting an API pin cancels any drag in progress and blocks interaction immediately.
        if (apiPinOngoing)
        {
            logWhilePinning_SetByAPIPin = doLog;

            if (dragging)
            {
                GestureTransformer.gameObject.GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>().Cancel();
                StopDrag();
            }

            CancelInvoke("pinFromAPIOverDelayed");
            itemPinOngoingFromAPI = true;
        }
        else
        {
            logWhilePinning_SetByAPIPin = true;
            // Ending an API pin re-enables interaction after 0.13 s rather than right away.
            Invoke("pinFromAPIOverDelayed", 0.13f);
        }

        UpdateInteractableState();
    }

    private void pinFromAPIOverDelayed()
    {
        itemPinOngoingFromAPI = false;
        UpdateInteractableState();
    }

    /// <summary>
    /// The collider box is ten times the multipliers: (1, 0.5) gives 10 x 5.
    /// </summary>
    public void SetColliderScaleMultiplier(float xMultiplier, float yMultiplier)
    {
        ((BoxCollider2D)itemCollider).size = new Vector2(xMultiplier, yMultiplier) * 10f;
    }

    public Color GetSpriteRendererColor()
    {
        return itemSpriteRenderer.color;
    }

    public void OpenSettingsForThisItem()
    {
        pinSettings.ItemLongClicked(this);
    }

    /// <summary>
    /// The item is cut from its scene and group and locked. WaitingForDeletionAfterCrossPin then
    /// blocks lock toggles, interaction and plain RemoveItem calls.
    /// </summary>
    public void WaitingToBeDeletedAfterCrossPin(ulong receiverSteamID)
    {
        ItemInfo.Scene = string.Empty;
        ItemInfo.Group = string.Empty;
        ItemInfo.IsLocked = true;
        UpdateInteractableState();

        ItemInfo.WaitingForDeletionAfterCrossPin = true;
        ItemInfo.WaitingForDeletionAfterCrossPin_Recipient = receiverSteamID;
    }

    /// <summary>
    /// Only one wiggle runs at a time, and dragged or removed items do not start one.
    /// </summary>
    public void WiggleLeftRightNow(float amplitudeMultiplier)
    {
        if (!isWiggling && !dragging && !removalTriggered)
        {
            isWiggling = true;
            StartCoroutine(wiggleCoroutine(amplitudeMultiplier));
        }
    }

    private IEnumerator wiggleCoroutine(float amplitudeMultiplier)
    {
        // The amplitude multiplier is clamped to 0.01..10.
        amplitudeMultiplier = MathExtensions.ClampBetween(amplitudeMultiplier, 0.01f, 10f);
        var wiggleTransform = transform.parent;
        var initPos = wiggleTransform.localPosition;
        float progress = 0f;
        var dirSeed = RandomHelper.RandomFloatInclusive(0f, 360f);
        var cancelCounter = 0;

        // The loop ends when progress reaches 1 or after 600 passes.
        while (progress < 1f && cancelCounter < 600)
        {
            cancelCounter++;
            if (!dragging && !removalTriggered)
            {
                // Progress rises at three times real time, so a wiggle lasts about a third of a
                // second.
                progress += Time.deltaTime * 3f;
                // The envelope rises from 0 to 1 over the first half and falls back to 0 over the
                // second half.
                var amplitude = progress < 0.5f ? MathExtensions.MapAndClamp(progress, 0f, 0.5f, 0f, 1f) : MathExtensions.MapAndClamp(progress, 0.5f, 1f, 1f, 0f);
                // Small items wiggle more: scale 1 gives 2.5 and scale 10 gives 0.9.
                var small = MathExtensions.MapAndClamp(scaleStorage, 1f, 10f, 2.5f, 0.9f);
                var parentDist = transform.parent.localScale.x;
                var pullToZero = 0.28f;
                // The offset oscillates with sin(progress * 18) and is scaled by parent scale,
                // envelope and multiplier.
                var modifiedAmplitude = small * parentDist * amplitude * amplitudeMultiplier * pullToZero * Mathf.Sin(progress * 18f);
                // The direction turns five full circles from a random start and is expressed in
                // the parent's space.
                var finalOffset = Quaternion.Inverse(transform.rotation) * Quaternion.Euler(0f, 0f, dirSeed + progress * 360f * 5f) * (Vector3.right * modifiedAmplitude);
                Vector2 deltaPos = new Vector3(finalOffset.x, finalOffset.y, initPos.z);
                wiggleTransform.localPosition = deltaPos;

                yield return new WaitForEndOfFrame();
            }
            else
            {
                // A drag or removal during the wiggle ends it on the next pass.
                progress = 1f;
            }
        }

        // The starting local position is restored, and isWiggling is cleared one frame later.
        wiggleTransform.localPosition = initPos;
        yield return new WaitForEndOfFrame();
        isWiggling = false;
    }
}
