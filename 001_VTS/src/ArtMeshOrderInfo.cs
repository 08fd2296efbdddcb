/*
 * Ranks a Live2D model's ArtMeshes by draw order and answers order queries, both from a cache and
 * from the meshes' current state. Initialize indexes each drawable's components by ID and records
 * the render controller. UpdateCachedOrders runs from Update once the model is active, and later
 * on demand. It sorts the drawables by their raw order (Z steps in Z sorting modes, otherwise the
 * renderer's sortingOrder) and stores each mesh's rank. Cached queries read those ranks, while
 * uncached queries read raw values or a one-frame list re-sorted from the cache, which Update
 * empties at the start of each frame.
 */
using System.Collections.Generic;
using System.Linq;
using EditorCools;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;



public class ArtMeshOrderInfo : MonoBehaviour
{
    private const string LOG_TAG = "[ArtMeshOrderInfo]";

    /// <summary>
    /// Substring searched for in trimmed ArtMesh IDs by GetFirstArtMeshWithSplitInName.
    /// </summary>
    private const string SPLIT_SPECIAL_LAYER_NAME_CONTAINS = "SPLIT";

    private VTubeStudioModel vtsModel;
    /// <summary>
    /// Re-read from renderController on each cache rebuild; it chooses between Z-based and
    /// sortingOrder-based raw orders.
    /// </summary>
    private CubismSortingMode sortMode;
    /// <summary>
    /// Set only by Initialize and read by both rebuild methods, so Initialize must run with a valid
    /// model before any rebuild.
    /// </summary>
    private CubismRenderController renderController;
    /// <summary>
    /// Static, so all ArtMeshOrderInfo components share it; whichever of Start or Initialize runs
    /// first fetches it.
    /// </summary>
    private static ItemDefaultsController itemDefaultsController;
    private bool isItem = false; // Otherwise Model

    #region Debugging
    
    /// <summary>
    /// Inspector button that rebuilds the cache, and only in play mode.
    /// </summary>
    [Button]
    private void updateOrdersNowForTesting()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        
        UpdateCachedOrders();
    }
    
    /// <summary>
    /// Inspector check that logs, per ArtMesh, whether its current raw order equals its cached
    /// order; indexing the cache throws KeyNotFoundException for any ID not cached by a rebuild.
    /// </summary>
    [Button]
    private void orderTest()
    {
        if (!Application.isPlaying || vtsModel == null || vtsModel.Live2DModel == null || vtsModel.Live2DModel.Drawables == null)
        {
            return;
        }
        
        // Reads the sorting mode fresh from the controller rather than from the sortMode field.
        CubismSortingMode sortingModeForModel = vtsModel.Live2DModel.GetComponent<CubismRenderController>().SortingMode;

        foreach (CubismDrawable drawable in vtsModel.Live2DModel.Drawables)
        {
            int newRenderOrder = (sortingModeForModel == CubismSortingMode.BackToFrontZ || sortingModeForModel == CubismSortingMode.FrontToBackZ) ?
                                Mathf.Abs(Mathf.RoundToInt(drawable.transform.localPosition.z / 0.00001f)) : // Z change increment of 0.00001
                                artMeshDataForIDs[drawable.Id].MeshRenderer.sortingOrder; // whole numbers (newer models)

            int cachedRenderOrder = ordersForDrawableIDs_CACHED[drawable.Id];

            // Compare
            if (newRenderOrder == cachedRenderOrder)
            {
                Debug.Log(string.Format("{0} [\"{1}\"] => Match! ({2} = {3})", LOG_TAG, drawable.Id, newRenderOrder, cachedRenderOrder));
            }
            else
            {
                Debug.LogError(string.Format("{0} [\"{1}\"] => Mismatch! ({2} != {3})", LOG_TAG, drawable.Id, newRenderOrder, cachedRenderOrder));
            }
        }
    }
    #endregion
    
    // Cached, sorted list of ArtMeshes whose Z or sortZ position = order
    private List<CubismDrawable> drawablesSortedByOrder_CACHED = new List<CubismDrawable>();
    /// <summary>
    /// Filled lazily by uncached GetArtMeshAtOrder and emptied at the start of each Update, so it
    /// lives at most one frame.
    /// </summary>
    private List<CubismDrawable> drawablesSortedByOrder_TempOneFrameCache = new List<CubismDrawable>();

    // Cached order for each ArtMesh ID of that model
    [SerializeField]
    private SerializableDictionary<string, int> ordersForDrawableIDs_CACHED = new SerializableDictionary<string, int>();

    // Dict with ArtMesh ID key to quickly get main info
    private Dictionary<string, ArtMeshAndRenderer> artMeshDataForIDs = new Dictionary<string, ArtMeshAndRenderer>();
    /// <summary>
    /// Components fetched once per mesh in Initialize, so order lookups avoid repeated GetComponent
    /// calls.
    /// </summary>
    private struct ArtMeshAndRenderer
    {
        public string ArtMeshID;
        public CubismDrawable ArtMesh;
        public MeshRenderer MeshRenderer;
        public CubismRenderer ArtMeshRenderer;
        public Transform ArtMeshTransform;
    }

    /// <summary>
    /// Becomes true on the first cache rebuild; until then Update retries every frame.
    /// </summary>
    private bool initialized = false;
    private void Start()
    {
        if (itemDefaultsController == null)
        {
            itemDefaultsController = SingletonMonoBehaviour<ItemDefaultsController>.Instance();
        }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if two drawables share an ID. With a null model or
    /// drawable array, the previous index is kept and renderController stays unset.
    /// </summary>
    public void Initialize(VTubeStudioModel vtsModel, bool isItem)
    {
        if (itemDefaultsController == null)
        {
            itemDefaultsController = SingletonMonoBehaviour<ItemDefaultsController>.Instance();
        }
        
        this.isItem = isItem;
        this.vtsModel = vtsModel;

        if (vtsModel != null && vtsModel.Live2DModel != null && vtsModel.Live2DModel.Drawables != null)
        {
            // Cache data for all ArtMeshes
            artMeshDataForIDs.Clear();
            foreach (CubismDrawable artMesh in vtsModel.Live2DModel.Drawables)
            {
                ArtMeshAndRenderer data = new ArtMeshAndRenderer
                {
                    ArtMesh = artMesh,
                    ArtMeshID = artMesh.Id,
                    MeshRenderer = artMesh.GetComponent<MeshRenderer>(),
                    ArtMeshRenderer = artMesh.GetComponent<CubismRenderer>(),
                    ArtMeshTransform = artMesh.transform
                };

                artMeshDataForIDs.Add(artMesh.Id, data);
            }

            renderController = vtsModel.Live2DModel.GetComponent<CubismRenderController>();
            sortMode = renderController.SortingMode;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Drops last frame's temp list so that uncached GetArtMeshAtOrder re-sorts against current
        // positions.
        if (drawablesSortedByOrder_TempOneFrameCache.Count > 0)
        {
            drawablesSortedByOrder_TempOneFrameCache.Clear();
        }

        // The first build is deferred until the model is enabled and active in the hierarchy.
        if (!initialized && vtsModel != null && vtsModel.enabled && vtsModel.Live2DModel != null && vtsModel.Live2DModel.gameObject.activeInHierarchy)
        {
            UpdateCachedOrders();
        }
    }

    /// <summary>
    /// Same rebuild as UpdateCachedOrders, but it sorts on signed Z (negated for BackToFrontZ)
    /// instead of the absolute Z step count.
    /// </summary>
    public void UpdateCachedOrders_LEGACY() // FYI: Only use when updating/refreshing artmeshes lists (EX. switching 3D model or software)
    {
        if (vtsModel == null || vtsModel.Live2DModel == null || vtsModel.Live2DModel.Drawables == null)
        {
            Debug.LogError("[ArtMeshOrderInfo] Called UpdateCachedOrders_LEGACY before initialization.");
            return;
        }
        
        sortMode = renderController.SortingMode;

        CubismDrawable[] drawables = vtsModel.Live2DModel.Drawables;

        ordersForDrawableIDs_CACHED.Clear();

        drawablesSortedByOrder_CACHED.Clear();

        bool frontBackZ = sortMode == CubismSortingMode.FrontToBackZ;
        bool backFrontZ = sortMode == CubismSortingMode.BackToFrontZ;
        bool useZOrdering = frontBackZ || backFrontZ;

        // Initial debugging
        if (!initialized)
        {
            initialized = true;
            string modelName = vtsModel.ModelJSON.Name;
            int artMeshCount = drawables.Length;
            string artMeshLabel = (artMeshCount == 1) ? "ArtMesh" : "ArtMeshes";
            
            Debug.Log(string.Format("{0} Initializing ArtMesh order info controller for model \"{1}\" with {2} {3}. Sort mode is \"{4}\".", LOG_TAG, modelName, artMeshCount, artMeshLabel, sortMode));
        }

        // Sort for CACHED and TempOneFrame
        drawablesSortedByOrder_CACHED = drawables
                                        .OrderBy(drawable => useZOrdering ?
                                                ((backFrontZ) ? -drawable.transform.localPosition.z : // Z needs to be NEGATIVE to sort correct for "BackToFrontZ"
                                                drawable.transform.localPosition.z) : // "FrontToBackZ"
                                                artMeshDataForIDs[drawable.Id].MeshRenderer.sortingOrder) // Sorting Order
                                            .ToList();

        // Each mesh's index in the sorted list becomes its order, so orders run from 0 to Count-1;
        // for a duplicated ID the lower index wins, since it is written last.
        for (int orderGoingUp = drawablesSortedByOrder_CACHED.Count - 1; orderGoingUp >= 0; orderGoingUp--)
        {
            CubismDrawable artMeshSortedByOrder = drawablesSortedByOrder_CACHED[orderGoingUp];

            ordersForDrawableIDs_CACHED[artMeshSortedByOrder.Id] = orderGoingUp;
        }
    }

    /// <summary>
    /// Example in a Z mode: meshes at z -0.00003, -0.00001 and -0.00002 have raw orders 3, 1 and 2,
    /// so the sorted list is second, third, first, with cached orders 0, 1, 2. OrderBy is stable,
    /// so ties keep the Drawables array order.
    /// </summary>
    public void UpdateCachedOrders() // FYI: Only use when updating/refreshing artmeshes lists (EX. switching 3D model or software)
    {
        if (vtsModel == null || vtsModel.Live2DModel == null || vtsModel.Live2DModel.Drawables == null)
        {
            Debug.LogError("[ArtMeshOrderInfo] Called UpdateCachedOrders before initialization.");
            return;
        }

        // Re-read so that a sorting mode change on the controller is picked up.
        sortMode = renderController.SortingMode;

        CubismDrawable[] drawables = vtsModel.Live2DModel.Drawables;

        ordersForDrawableIDs_CACHED.Clear();

        drawablesSortedByOrder_CACHED.Clear();

        // Initial debugging
        if (!initialized)
        {
            initialized = true;
            string modelName = vtsModel.ModelJSON.Name;
            int artMeshCount = drawables.Length;
            string artMeshLabel = (artMeshCount == 1) ? "ArtMesh" : "ArtMeshes";

            Debug.Log(string.Format("{0} Initializing ArtMesh order info controller for model \"{1}\" with {2} {3}. Sort mode is \"{4}\".", LOG_TAG, modelName, artMeshCount, artMeshLabel, sortMode));
        }

        // Sort for CACHED and TempOneFrame
        // The inconsistent use of GetArtMeshOrder here and in buildTempCache() is intentional.
        // The drawables here are guaranteed to be current, but the ones in buildTempCache aren't.
        drawablesSortedByOrder_CACHED = drawables
                                        .OrderBy(drawable => GetArtMeshOrder(drawable, false))
                                        .ToList();

        for (int orderGoingUp = drawablesSortedByOrder_CACHED.Count - 1; orderGoingUp >= 0; orderGoingUp--)
        {
            CubismDrawable artMeshSortedByOrder = drawablesSortedByOrder_CACHED[orderGoingUp];

            ordersForDrawableIDs_CACHED[artMeshSortedByOrder.Id] = orderGoingUp;
        }
    }

    /// <summary>
    /// The cached path returns a rank from 0 to Count-1. The direct path returns a raw value on
    /// another scale: z = -0.00042 gives 42, and non-Z modes give the MeshRenderer sortingOrder.
    /// Both return -1 for a null or unknown ID.
    /// </summary>
    public int GetArtMeshOrder(string artMeshID, bool fromCache = true)
    {
        if (artMeshID == null)
        {
            return -1;
        }

        if (fromCache)
        {
            int cachedOrder;
            if (ordersForDrawableIDs_CACHED.TryGetValue(artMeshID, out cachedOrder))
            {
                return cachedOrder;
            }
            else
            {
                return -1;
            }
        }
        else
        {
            int orderFound = -1;

            if (artMeshDataForIDs.TryGetValue(artMeshID, out ArtMeshAndRenderer value))
            {
                orderFound = (sortMode == CubismSortingMode.BackToFrontZ || sortMode == CubismSortingMode.FrontToBackZ) ?
                                Mathf.Abs(Mathf.RoundToInt(value.ArtMeshTransform.localPosition.z / 0.00001f)) : // Z change increment of 0.00001
                                value.MeshRenderer.sortingOrder; // whole numbers (newer models)
            }

            return orderFound;
        }
    }

    /// <summary>
    /// In Z modes the direct path reads the drawable's own transform, so it works even for a
    /// drawable missing from the ID index; every other case goes through the ID overload.
    /// </summary>
    public int GetArtMeshOrder(CubismDrawable artMesh, bool fromCache)
    {
        if (artMesh == null)
        {
            return -1;
        }

        if (!fromCache) // directly
        {
            if (sortMode == CubismSortingMode.BackToFrontZ || sortMode == CubismSortingMode.FrontToBackZ)
            {
                return Mathf.Abs(Mathf.RoundToInt(artMesh.transform.localPosition.z / 0.00001f)); // Z change increment of 0.00001
            }
        }

        return GetArtMeshOrder(artMesh.Id, fromCache);
    }

    /// <summary>
    /// Returns the cache list itself, not a copy; a rebuild assigns a new list, so a reference held
    /// from before keeps the old order.
    /// </summary>
    public List<CubismDrawable> GetOrderedArtMeshList_CACHED()
    {
        return drawablesSortedByOrder_CACHED;
    }

    public CubismDrawable GetCenterOrderArtMesh_CACHED()
    {
        int numArtMeshes = drawablesSortedByOrder_CACHED?.Count > 0 ? drawablesSortedByOrder_CACHED.Count : 0;

        // No ArtMeshes
        if (numArtMeshes == 0)
        {
            return null;
        }

        // For an even count this picks the upper of the two middle entries: 4 meshes give index 2,
        // and 5 meshes also give index 2.
        int indexOfMiddleArtMesh = (numArtMeshes == 1) ? 0 : numArtMeshes / 2;

        return drawablesSortedByOrder_CACHED[indexOfMiddleArtMesh];
    }

    /// <summary>
    /// Scans from the lowest order upward and returns the first mesh whose trimmed ID matches SPLIT
    /// via ContainsCaseInsensitive, or null.
    /// </summary>
    public CubismDrawable GetFirstArtMeshWithSplitInName()
    {
        if (drawablesSortedByOrder_CACHED == null || drawablesSortedByOrder_CACHED.Count <= 0)
        {
            return null;
        }

        foreach (var drawable in drawablesSortedByOrder_CACHED)
        {
            if (drawable != null && drawable.Id != null && drawable.Id.Trim().ContainsCaseInsensitive(SPLIT_SPECIAL_LAYER_NAME_CONTAINS))
            {
                return drawable;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when the cache is empty.
    /// </summary>
    public int GetMaxOrder()
    {
        return drawablesSortedByOrder_CACHED.Count - 1;
    }

    public int GetMinOrder()
    {
        return 0;
    }

    /// <summary>
    /// The cached path indexes the rank list directly. The uncached path indexes a list re-sorted
    /// by current raw orders and built at most once per frame, so an index there is a current rank,
    /// not a raw Z or sortingOrder value. Out-of-range indexes return null.
    /// </summary>
    public string GetArtMeshAtOrder(int artMeshOrder, bool fromCache)
    {
        if (fromCache)
        {
            if (drawablesSortedByOrder_CACHED != null && artMeshOrder >= 0 && artMeshOrder <= drawablesSortedByOrder_CACHED.Count - 1)
            {
                return drawablesSortedByOrder_CACHED[artMeshOrder].Id;
            }
            else // cache is empty or number not valid
            {
                return null;
            }
        }
        else
        {
            // Note: the cache may be empty
            if (drawablesSortedByOrder_TempOneFrameCache == null || drawablesSortedByOrder_TempOneFrameCache.Count == 0)
            {
                buildTempCache();
            }

            if (drawablesSortedByOrder_TempOneFrameCache != null && artMeshOrder >= 0 && artMeshOrder <= drawablesSortedByOrder_TempOneFrameCache.Count - 1)
            {
                return drawablesSortedByOrder_TempOneFrameCache[artMeshOrder].Id;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Re-sorts the cached drawables, not Drawables, by current raw order, so meshes added since
    /// the last rebuild are absent.
    /// </summary>
    private void buildTempCache()
    {
        drawablesSortedByOrder_TempOneFrameCache = drawablesSortedByOrder_CACHED
                                                    .OrderBy(drawable => GetArtMeshOrder(drawable, false))
                                                    .ToList();
    }

    /// <summary>
    /// Returns true only when the ID is non-null, present in the index and its stored drawable is
    /// non-null; in every other case artMesh is set to null.
    /// </summary>
    public bool TryGetArtMeshWithID(string artMeshID, out CubismDrawable artMesh)
    {
        return (artMesh = artMeshID != null && artMeshDataForIDs != null && artMeshDataForIDs.TryGetValue(artMeshID, out ArtMeshAndRenderer data) && data.ArtMesh != null ? data.ArtMesh : null) != null;
    }

    /// <summary>
    /// Counts the ID index built by Initialize, which can differ from the cached order list's
    /// length until the next rebuild.
    /// </summary>
    public int GetArtMeshCount()
    {
        return artMeshDataForIDs != null ? artMeshDataForIDs.Count : 0;
    }

    public bool HasArtMeshes()
    {
        return GetArtMeshCount() > 0;
    }
}
