using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;

/// <summary>
/// Singleton that collects the centers of every enabled raycastable art mesh of the loaded model
/// and turns them into an ordered outline via the hull helper. Only active on desktop.
/// </summary>
public class ModelMeshHullChecker : SingletonMonoBehaviour<ModelMeshHullChecker>
{
    public const string LOG_TAG = "[ModelMeshHullChecker]";
    /// <summary>
    /// Sampling rate the outline is expected to be refreshed at; debug lines stay visible for one
    /// interval (1/15 s) so they do not pile up.
    /// </summary>
    public const int CHECK_FPS = 15;

    public bool debugShowHull;
    public Camera modelRenderCamera;
    private VTubeStudioModel vtsModel;
    [Range(0f, 3000f)] public int scaleFactor = 0;
    [Range(-1f, 1f)] public double concavity;

    public CubismRenderer[] Raycastables { get; private set; }
    private Transform modelRaycastablesTransform;

    private bool hasModel;

    private ModelOutlinePainter outlinePainter;

    // Pooling fields for Zero GC operations
    private int dotCount = 0;
    private ConcaveHullZeroGC.Node[] dotListPool;
    private int outlineDotCount = 0;
    private Vector2[] outlineDotsPool;
    
    // Wrapper list for API compatibility - allocated once and reused for capacity retention
    private List<ConcaveHullZeroGC.Node> hullNodesWrapper = new List<ConcaveHullZeroGC.Node>(512);

    private void Awake()
    {
        // Inspector values are overwritten here, so whatever is set in the scene has no effect at
        // runtime.
        concavity = -1.0d;
        scaleFactor = 0;

        InitializeSingleton(this);
    }

    public void ModelUnloaded()
    {
        hasModel = false;
        vtsModel = null;
    }

    /// <summary>
    /// Caches the renderers of drawables that carry a raycastable component. On non-desktop
    /// platforms, or with no model, hull queries return null.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (!PlatformHelper.IsDesktop)
        {
            hasModel = false;
            vtsModel = null;
            return;
        }

        vtsModel = loadedModel;

        if (vtsModel == null)
        {
            hasModel = false;
            return;
        }

        var drawables = vtsModel.Live2DModel.Drawables;
        var idx = 0;

        // Ensure we have capacity in our array
        if (Raycastables == null || Raycastables.Length < drawables.Length)
        {
            Raycastables = new CubismRenderer[drawables.Length];
        }

        for (var i = 0; i < drawables.Length; i++)
        {
            if (drawables[i].GetComponent<Live2D.Cubism.Framework.Raycasting.CubismRaycastable>() != null)
            {
                Raycastables[idx++] = drawables[i].GetComponent<CubismRenderer>();
            }
        }

        // With no raycastable drawable, hull queries return null and the transform below stays
        // untouched.
        hasModel = idx > 0;

        if (hasModel)
        {
            // All drawables of a model share one parent, so the first renderer's transform is used
            // to move every mesh-local point into world space.
            modelRaycastablesTransform = Raycastables[0].transform;
        }

        // If we have fewer raycastables than expected, create a smaller array
        if (idx != Raycastables.Length)
        {
            var tempArray = new CubismRenderer[idx];
            System.Array.Copy(Raycastables, 0, tempArray, 0, idx);
            Raycastables = tempArray;
        }
    }

    /// <summary>
    /// Zero GC version of GetCurrentModelHull that uses dotListPool and returns a pooled Vector2 array
    /// </summary>
    /// <param name="modelHullPointCount">Output: The actual count of points in the returned array</param>
    /// <param name="paintOutline">Whether to paint the outline</param>
    /// <param name="worldSpace">Whether the returned positions are in world space</param>
    /// <returns>A Vector2 array from the pool. Only the first modelHullPointCount elements are valid.</returns>
    public Vector2[] GetCurrentModelHull_ZeroGC(out int modelHullPointCount, bool paintOutline = false, bool worldSpace = false)
    {
        // The out value is zero on every null return, so callers can rely on the count alone.
        modelHullPointCount = 0;

        if (!hasModel || Raycastables == null || Raycastables.Length == 0)
        {
            return null;
        }

        // Reset pooling counters
        dotCount = 0;
        outlineDotCount = 0;

        // Build dot list from raycastables
        for (var i = 0; i < Raycastables.Length; i++)
        {
            var raycastable = Raycastables[i];
            // Hidden parts are left out so the outline follows only what is currently drawn.
            if (!raycastable.MeshRenderer.enabled) continue;

            var worldPosOfCenter = modelRaycastablesTransform.TransformPoint(raycastable.Mesh.bounds.center);

            // Ensure pool has capacity
            if (dotListPool == null || dotCount >= dotListPool.Length)
            {
                var newCapacity = Mathf.Max(dotCount + 1, 64);
                var newArray = new ConcaveHullZeroGC.Node[newCapacity];
                if (dotListPool != null)
                {
                    System.Array.Copy(dotListPool, newArray, dotListPool.Length);
                }
                // Initialize new nodes
                for (var k = (dotListPool != null ? dotListPool.Length : 0); k < newCapacity; k++)
                {
                    newArray[k] = new ConcaveHullZeroGC.Node(0.0d, 0.0d, 0);
                }
                dotListPool = newArray;
            }

            // Reuse pooled node - update its properties
            var pooledNode = dotListPool[dotCount];
            pooledNode.x = worldPosOfCenter.x;
            pooledNode.y = worldPosOfCenter.y;
            pooledNode.id = dotCount;
            dotCount++;
        }

        // Special on fewer nodes: Get corners of the meshes for more accuracy on almost empty models
        if (dotCount <= 2)
        {
            // Overwrites the center nodes already written; the pool keeps its size.
            dotCount = 0; // Reset to rebuild with corner points

            for (var i = 0; i < Raycastables.Length; i++)
            {
                var raycastable = Raycastables[i];
                if (!raycastable.MeshRenderer.enabled) continue;

                var mesh = raycastable.Mesh;
                var meshBoundsInWorldSpace = mesh.bounds;
                var worldPosCornerBL = meshBoundsInWorldSpace.center + new Vector3(0.0f, -meshBoundsInWorldSpace.extents.y * 0.8f, 0f);
                var worldPosCornerTL = meshBoundsInWorldSpace.center + new Vector3(0.0f, meshBoundsInWorldSpace.extents.y * 0.8f, 0f);
                var worldPosCornerL = meshBoundsInWorldSpace.center + new Vector3(-meshBoundsInWorldSpace.extents.x * 0.8f, 0f, 0f);
                var worldPosCornerR = meshBoundsInWorldSpace.center + new Vector3(meshBoundsInWorldSpace.extents.x * 0.8f, 0f, 0f);

                var cornerPoints = new[] { worldPosCornerBL, worldPosCornerTL, worldPosCornerL, worldPosCornerR };

                for (var j = 0; j < 4; j++)
                {
                    var cornerPoint = modelRaycastablesTransform.TransformPoint(cornerPoints[j]);

                    // Ensure pool has capacity
                    if (dotCount >= dotListPool.Length)
                    {
                        var newCapacity = dotListPool.Length * 2;
                        var newArray = new ConcaveHullZeroGC.Node[newCapacity];
                        System.Array.Copy(dotListPool, newArray, dotListPool.Length);
                        // Initialize new nodes
                        for (var k = dotListPool.Length; k < newCapacity; k++)
                        {
                            newArray[k] = new ConcaveHullZeroGC.Node(0.0d, 0.0d, 0);
                        }
                        dotListPool = newArray;
                    }

                    // Reuse pooled node
                    var pooledNode = dotListPool[dotCount];
                    pooledNode.x = cornerPoint.x;
                    pooledNode.y = cornerPoint.y;
                    pooledNode.id = dotCount;
                    dotCount++;
                }
            }
        }

        // Reached when every raycastable is hidden.
        if (dotCount == 0)
        {
            return null;
        }

        // Clear old hull data (lists retain their capacity)
        ConcaveHullZeroGC.Hull.unused_nodes.Clear();
        ConcaveHullZeroGC.Hull.hull_edges.Clear();
        ConcaveHullZeroGC.Hull.hull_concave_edges.Clear();

        // Sync wrapper list with pool - ensure capacity and update contents
        if (hullNodesWrapper.Capacity < dotCount)
        {
            hullNodesWrapper.Capacity = dotCount;
        }
        hullNodesWrapper.Clear();
        for (var i = 0; i < dotCount; i++)
        {
            hullNodesWrapper.Add(dotListPool[i]);
        }

        // Set concave hull
        ConcaveHullZeroGC.Hull.setConvexHull(hullNodesWrapper);

        // Get hull edges
        var hullEdges = ConcaveHullZeroGC.Hull.hull_edges;

        // Ensure pool has capacity for hull edges
        if (outlineDotsPool == null || outlineDotsPool.Length < hullEdges.Count)
        {
            // The array only grows, so it may be longer than the result; only the first
            // modelHullPointCount entries belong to this call.
            outlineDotsPool = new Vector2[hullEdges.Count];
        }

        outlineDotCount = 0;
        for (var i = 0; i < hullEdges.Count; i++)
        {
            if (debugShowHull && Application.isEditor)
            {
                var lineStart = new Vector3((float)hullEdges[i].nodes[0].x, (float)hullEdges[i].nodes[0].y, 101);
                var lineEnd = new Vector3((float)hullEdges[i].nodes[1].x, (float)hullEdges[i].nodes[1].y, 101);
                Debug.DrawLine(lineStart, lineEnd, Color.red, 1.0f / ModelMeshHullChecker.CHECK_FPS, false);
            }

            // Fetch second point of any edge since that is our endpoint (and start for the next edge)
            int secondPointIndex = (i == hullEdges.Count - 1) ? 1 : 0;

            var pointInOrthoSize = new Vector3((float)hullEdges[i].nodes[secondPointIndex].x, (float)hullEdges[i].nodes[secondPointIndex].y, 0.0f);
            Vector2 outlinePoint;

            if (!worldSpace)
            {
                var anchorPosInScreenSpace = (Vector2)modelRenderCamera.WorldToScreenPoint(pointInOrthoSize);

                // Convert from 0,0 = top-left to 0,0 = center and from pixels to relative to use with line canvas of dims 1,1
                anchorPosInScreenSpace.x = (anchorPosInScreenSpace.x / Screen.width - 0.5f) * 2.0f;
                anchorPosInScreenSpace.y = (anchorPosInScreenSpace.y / Screen.height - 0.5f) * 2.0f;
                outlinePoint = anchorPosInScreenSpace;
            }
            else
            {
                outlinePoint = new Vector2(pointInOrthoSize.x, pointInOrthoSize.y);
            }

            outlineDotsPool[outlineDotCount++] = outlinePoint;
        }

        if (paintOutline)
        {
            if (outlinePainter == null) outlinePainter = ModelOutlinePainter.Instance();
            // Passes the pooled array together with its count, because the painter must ignore
            // stale entries past the count.
            outlinePainter?.Paint(outlineDotsPool, outlineDotCount);
        }

        modelHullPointCount = outlineDotCount;
        // The same array is returned on every call and is overwritten by the next one; callers
        // must copy it if they keep it.
        return outlineDotsPool;
    }

    // Backward-compatible version that returns a list (for API compatibility)
    private List<Vector2> modelOutlineDots = new List<Vector2>();
    // Backward-compatible list-based version (delegates to Zero GC version)
    private List<ConcaveHull.Node> dotList = new List<ConcaveHull.Node>();
    
    /// <summary>
    /// List-based variant that uses the ConcaveHull helper instead of the pooled one. The returned
    /// list is reused and cleared on the next call.
    /// </summary>
    public List<Vector2> GetCurrentModelHull(bool paintOutline = false, bool worldSpace = false)
    {
        if (!hasModel || Raycastables == null || Raycastables.Length == 0)
        {
            return null;
        }

        modelOutlineDots.Clear();
        dotList.Clear();

        // For lack of better logic just check one corner/node per raycastable, should be optimal
        var nodeIdCounter = 0;
        for (var i = 0; i < Raycastables.Length; i++)
        {
            var raycastable = Raycastables[i];
            var mesh = raycastable.Mesh;
            var meshBoundsInWorldSpace = mesh.bounds;

            if (!raycastable.MeshRenderer.enabled)
            {
                continue;
            }

            // Center position of drawable relative to the container object
            var worldPosOfCenter = modelRaycastablesTransform.TransformPoint(meshBoundsInWorldSpace.center);

            // Don't save all 4 corners since that is redundant info and just wastes computational resources down the road
            dotList.Add(new ConcaveHull.Node(worldPosOfCenter.x, worldPosOfCenter.y, nodeIdCounter));
            nodeIdCounter++;
        }


        // Reset, since we recalculate everything new
        ConcaveHull.Hull.unused_nodes.Clear();
        ConcaveHull.Hull.hull_edges.Clear();
        ConcaveHull.Hull.hull_concave_edges.Clear();


        if (dotList.Count == 0)
        {
            return null;
        }


        // Special on fewer nodes: Get corners of the meshes for more accuracy on almost empty models
        if (dotList.Count == 1 || dotList.Count == 2)
        {
            modelOutlineDots.Clear();
            dotList.Clear();
            nodeIdCounter = 0;

            for (var i = 0; i < Raycastables.Length; i++)
            {
                var raycastable = Raycastables[i];
                var mesh = raycastable.Mesh;
                var meshBoundsInWorldSpace = mesh.bounds;

                if (!raycastable.MeshRenderer.enabled)
                {
                    continue;
                }

                var worldPosCornerOffsetBL = meshBoundsInWorldSpace.center;
                var worldPosCornerOffsetTL = meshBoundsInWorldSpace.center;
                var worldPosCornerOffsetL  = meshBoundsInWorldSpace.center;
                var worldPosCornerOffsetR  = meshBoundsInWorldSpace.center;

                worldPosCornerOffsetBL.y -= meshBoundsInWorldSpace.extents.y * 0.8f;
                worldPosCornerOffsetTL.y += meshBoundsInWorldSpace.extents.y * 0.8f;
                worldPosCornerOffsetL.x -= meshBoundsInWorldSpace.extents.x * 0.8f;
                worldPosCornerOffsetR.x += meshBoundsInWorldSpace.extents.x * 0.8f;

                var worldPosCornerBL = modelRaycastablesTransform.TransformPoint(worldPosCornerOffsetBL);
                var worldPosCornerTL = modelRaycastablesTransform.TransformPoint(worldPosCornerOffsetTL);
                var worldPosCornerL  = modelRaycastablesTransform.TransformPoint(worldPosCornerOffsetL);
                var worldPosCornerR  = modelRaycastablesTransform.TransformPoint(worldPosCornerOffsetR);

                dotList.Add(new ConcaveHull.Node(worldPosCornerBL.x, worldPosCornerBL.y, nodeIdCounter));
                nodeIdCounter++;

                dotList.Add(new ConcaveHull.Node(worldPosCornerTL.x, worldPosCornerTL.y, nodeIdCounter));
                nodeIdCounter++;

                dotList.Add(new ConcaveHull.Node(worldPosCornerL.x, worldPosCornerL.y, nodeIdCounter));
                nodeIdCounter++;

                dotList.Add(new ConcaveHull.Node(worldPosCornerR.x, worldPosCornerR.y, nodeIdCounter));
                nodeIdCounter++;
            }
        }

        if (dotList.Count == 0)
        {
            return null;
        }


        // Set concave hull
        ConcaveHull.Hull.setConvexHull(dotList);


        // Get Lines that make up the convex hull (somewhat convex, limited by grid size)
        var hullEdges = ConcaveHull.Hull.hull_edges;

        // Fetch each point
        for (var i = 0; i < hullEdges.Count; i++)
        {
            // For debugging
            if (debugShowHull && Application.isEditor)
            {
                var lineStart = new Vector3(
                    (float)hullEdges[i].nodes[0].x,
                    (float)hullEdges[i].nodes[0].y,
                    101
                    );
                var lineEnd = new Vector3(
                    (float)hullEdges[i].nodes[1].x,
                    (float)hullEdges[i].nodes[1].y,
                    101
                    );
                Debug.DrawLine(lineStart, lineEnd, Color.red, 1.0f / ModelMeshHullChecker.CHECK_FPS, false);
            }

            // Fetch second point of any edge since that is our endpoint (and start for the next edge)
            var secondPointIndex = (i == hullEdges.Count - 1) ? 1 : 0;

            var pointInOrthoSize = new Vector3((float)hullEdges[i].nodes[secondPointIndex].x, (float)hullEdges[i].nodes[secondPointIndex].y, 0.0f);
            Vector2 outlinePoint;

            if (!worldSpace)
            {
                var anchorPosInScreenSpace = (Vector2)modelRenderCamera.WorldToScreenPoint(pointInOrthoSize);

                // Convert from 0,0 = top-left to 0,0 = center and from pixels to relative to use with line canvas of dims 1,1
                anchorPosInScreenSpace.x = (anchorPosInScreenSpace.x / Screen.width - 0.5f) * 2.0f;
                anchorPosInScreenSpace.y = (anchorPosInScreenSpace.y / Screen.height - 0.5f) * 2.0f;
                outlinePoint = anchorPosInScreenSpace;
            }
            else
            {
                outlinePoint = new Vector2(pointInOrthoSize.x, pointInOrthoSize.y);
            }

            modelOutlineDots.Add(outlinePoint);
        }



        if (paintOutline)
        {
            if (outlinePainter == null) outlinePainter = ModelOutlinePainter.Instance();
            if (outlinePainter != null) ModelOutlinePainter.Instance().Paint(modelOutlineDots);
        }



        return modelOutlineDots;
    }

}
