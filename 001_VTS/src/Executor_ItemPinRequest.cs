/*
 * Pins scene items to a point on the main model's ArtMesh, or unpins them, on request.
 * ExecuteInternal only checks the item ID and the angle, size and vertex pin types, then queues
 * the request in a static dictionary keyed by the trimmed, lowercased ID. The next Update runs
 * every queued request through executePinRequest and clears the queue, so only the last request
 * queued per item before that frame is executed. executePinRequest picks an ArtMesh and a
 * triangle, turns barycentric weights into a world position, derives rotation and scale from the
 * chosen angle and size types, and moves the item there before pinning. Static vertex and triangle
 * buffers are reused between calls.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.Raycasting;
using System.Collections.Generic;
using UnityEngine;

public class Executor_ItemPinRequest : IAPIRequestExecutor<ItemPinRequest>
{
	/// <summary>
	/// Queue of pending requests; a second request for the same item before Update overwrites the
	/// first.
	/// </summary>
	private static Dictionary<string, APIBaseMessage<ItemPinRequest>> requests = new Dictionary<string, APIBaseMessage<ItemPinRequest>>();

	private const float ONE_THIRD = 0.33333334f;

	public Camera Live2DModelCamera;

	public SceneItem ItemTemplate;

	public ItemController itemManager;

	public ItemConfigWindow ItemConfigWindow;

	/// <summary>
	/// Shared buffer filled from the chosen mesh; it is cleared before each use.
	/// </summary>
	private static List<Vector3> vertices = new List<Vector3>();

	/// <summary>
	/// Holds the triangle indices of the last mesh examined; the random ArtMesh search leaves its
	/// result here for later reuse.
	/// </summary>
	private static int[] triangles = new int[0];

	protected override void ExecuteInternal(APIBaseMessage<ItemPinRequest> payload)
	{
		string itemInstanceID = ((payload == null || payload.data == null || payload.data.itemInstanceID == null) ? null : StringHelper.TrimAndLower(payload.data.itemInstanceID));
		// Errors are sent immediately here, while the result of a valid request is sent later from
		// Update.
		if (itemInstanceID == null || itemInstanceID.Length < 6 || itemManager.GetItemWithInstanceIDInCurrentScene(itemInstanceID) == null)
		{
			VTubeStudioAPI.SendError(payload, ErrorID.ItemPinRequestGivenItemNotLoaded, "Item instance ID invalid or not loaded.");
			return;
		}
		// The type checks only apply to pin requests; unpin requests skip them.
		if (payload.data.pin && (!payload.data.CheckPinAngleType() || !payload.data.CheckPinSizeType() || !payload.data.CheckVertexPinType()))
		{
			VTubeStudioAPI.SendError(payload, ErrorID.ItemPinRequestInvalidAngleOrSizeType, "The angle type, size type or vertex pin type you provided is invalid. Check the documentation.");
			return;
		}
		// The normalized ID is stored back into the request, so executePinRequest works with the
		// same form as the queue key.
		payload.data.itemInstanceID = itemInstanceID;
		if (requests.ContainsKey(itemInstanceID))
		{
			requests[itemInstanceID] = payload;
		}
		else
		{
			requests.Add(itemInstanceID, payload);
		}
	}

	private void Update()
	{
		if (PlatformHelper.IsDesktop && requests.Count > 0)
		{
			foreach (KeyValuePair<string, APIBaseMessage<ItemPinRequest>> request in requests)
			{
				executePinRequest(request);
			}
			requests.Clear();
		}
	}

	/// <summary>
	/// The item is looked up again because it may have been removed between queueing and this
	/// frame. Returns true once a response has been sent and false after an error.
	/// </summary>
	private bool executePinRequest(KeyValuePair<string, APIBaseMessage<ItemPinRequest>> payload)
	{
		string itemInstanceID = payload.Key;
		APIBaseMessage<ItemPinRequest> request = payload.Value;
		APIBaseMessage<ItemPinResponse> basicResponse = VTubeStudioAPI.GetBasicResponse<ItemPinResponse>(request.websocketSessionID, request.requestID, "ItemPinResponse");
		basicResponse.data = new ItemPinResponse();
		VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
		SceneItem itemWithInstanceIDInCurrentScene = itemManager.GetItemWithInstanceIDInCurrentScene(itemInstanceID);
		if (itemWithInstanceIDInCurrentScene == null || itemWithInstanceIDInCurrentScene.ItemInfo == null || request.data == null || !itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID.Equals(itemInstanceID, System.StringComparison.OrdinalIgnoreCase))
		{
			VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestGivenItemNotLoaded, "Item instance ID invalid or not loaded.");
			return false;
		}
		bool logRequest = request.data.log;
		if (!request.data.pin)
		{
			if (logRequest)
			{
				VTubeStudioAPI.APIDebug("Got valid API request to unpin item with ID \"" + itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID + "\". Executing now.");
			}
			// Unpinning is bracketed by the API pin flag, the same as pinning; an item not
			// attached to the model is reported as unpinned without any change.
			if (itemWithInstanceIDInCurrentScene.ItemAttachedToModel())
			{
				itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(true, logRequest);
				itemWithInstanceIDInCurrentScene.UnpinIfPinned();
				itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(false, logRequest);
			}
			basicResponse.data.isPinned = false;
			basicResponse.data.itemInstanceID = itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID;
			basicResponse.data.itemFileName = itemWithInstanceIDInCurrentScene.ItemInfo.ItemFileName;
			VTubeStudioAPI.sendToSession(basicResponse);
			return true;
		}
		// With no model ID given, the currently loaded model is used and its ID is written into
		// the request; a different model ID fails.
		bool noModelLoaded = mainModel == null || mainModel.Live2DModel == null || mainModel.ModelJSON.ModelID == null;
		bool noModelIDGiven = request.data.pinInfo == null || request.data.pinInfo.modelID == null || StringHelper.IsNullOrEmptyOrWhitespace(request.data.pinInfo.modelID);
		if (noModelLoaded || noModelIDGiven || !mainModel.ModelJSON.ModelID.Equals(request.data.pinInfo.modelID, System.StringComparison.OrdinalIgnoreCase))
		{
			if (noModelIDGiven)
			{
				if (noModelLoaded)
				{
					VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestModelNotFound, "You requested to pin to the currently loaded model but none is currently loaded.");
					return false;
				}
				request.data.pinInfo.modelID = mainModel.ModelJSON.ModelID;
			}
			else
			{
				VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestModelNotFound, "The model you requested isn't currently loaded.");
				return false;
			}
		}
		CubismRaycaster.CubismRaycastBarycentricHitInfo pinInfo = request.data.pinInfo;
		CubismDrawable[] drawables = mainModel.Live2DModel.Drawables;
		int artMeshIndex = 0;
		bool artMeshIDGiven = request.data.pinInfo.artMeshID != null && !StringHelper.IsNullOrEmptyOrWhitespace(request.data.pinInfo.artMeshID);
		bool foundRandomArtMesh = false;
		if (artMeshIDGiven)
		{
			if (!mainModel.IndexedArtMeshes.TryGetValue(request.data.pinInfo.artMeshID, out artMeshIndex) || artMeshIndex >= drawables.Length || mainModel.Live2DModel.Drawables == null || mainModel.Live2DModel.Drawables[artMeshIndex] == null)
			{
				VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestArtMeshNotFound, "The ArtMesh you requested couldn't be found.");
				return false;
			}
		}
		else
		{
			// Without an ArtMesh ID, up to 15 random drawables are tried, and the first whose
			// submesh 0 has triangles is taken.
			for (int i = 0; i < 15; i++)
			{
				int randomArtMeshIndex = RandomHelper.RandomIntInclusive(0, drawables.Length - 1);
				triangles = drawables[randomArtMeshIndex].GetComponent<MeshFilter>().sharedMesh.GetTriangles(0);
				if (triangles != null && triangles.Length != 0)
				{
					artMeshIndex = randomArtMeshIndex;
					foundRandomArtMesh = true;
					break;
				}
			}
			if (!foundRandomArtMesh)
			{
				VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestArtMeshNotFound, "Failed to find valid random ArtMesh to pin to.");
				return false;
			}
		}
		CubismDrawable cubismDrawable = mainModel.Live2DModel.Drawables[artMeshIndex];
		Mesh sharedMesh = cubismDrawable.GetComponent<MeshFilter>().sharedMesh;
		vertices.Clear();
		sharedMesh.GetVertices(vertices);
		// A randomly found mesh reuses the triangles already read during the search, and an
		// explicitly named mesh reads them now.
		triangles = ((!foundRandomArtMesh) ? sharedMesh.GetTriangles(0) : triangles);
		int triangleCount = ((triangles != null) ? (triangles.Length / 3) : 0);
		int count = vertices.Count;
		ItemPinRequest_VertexPinType vertexPinType = request.data.GetVertexPinType();
		// Random picks a random triangle with random weights that sum to one; Center takes the
		// middle triangle with equal thirds, e.g. 7 triangles → triangle 3 → indices 9, 10, 11.
		// Any other type keeps the vertex IDs and weights sent by the client.
		if (triangleCount > 0 && vertexPinType == ItemPinRequest_VertexPinType.Random)
		{
			System.Tuple<float, float, float> randomTuple = RandomHelper.ThreeFloatsThatAddUpToOne();
			pinInfo.vertexWeight1 = randomTuple.Item1;
			pinInfo.vertexWeight2 = randomTuple.Item2;
			pinInfo.vertexWeight3 = randomTuple.Item3;
			int randomTriangleStart = RandomHelper.RandomIntInclusive(0, triangleCount - 1) * 3;
			pinInfo.vertexID1 = triangles[randomTriangleStart];
			pinInfo.vertexID2 = triangles[randomTriangleStart + 1];
			pinInfo.vertexID3 = triangles[randomTriangleStart + 2];
		}
		else if (triangleCount > 0 && vertexPinType == ItemPinRequest_VertexPinType.Center)
		{
			pinInfo.vertexWeight1 = ONE_THIRD;
			pinInfo.vertexWeight2 = ONE_THIRD;
			pinInfo.vertexWeight3 = ONE_THIRD;
			int middleTriangleStart = triangleCount / 2 * 3;
			pinInfo.vertexID1 = triangles[middleTriangleStart];
			pinInfo.vertexID2 = triangles[middleTriangleStart + 1];
			pinInfo.vertexID3 = triangles[middleTriangleStart + 2];
		}
		// Whatever their source, the three vertex IDs must be distinct, non-negative and below the
		// vertex count, and the weights must be valid and sum to 1.
		if (triangleCount <= 0 || pinInfo.vertexID1 < 0 || pinInfo.vertexID2 < 0 || pinInfo.vertexID3 < 0 || pinInfo.vertexID1 == pinInfo.vertexID2 || pinInfo.vertexID1 == pinInfo.vertexID3 || pinInfo.vertexID2 == pinInfo.vertexID3 || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight1) || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight2) || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight3) || !MathExtensions.FloatEquals(pinInfo.vertexWeight1 + pinInfo.vertexWeight2 + pinInfo.vertexWeight3, 1f) || pinInfo.vertexID1 >= count || pinInfo.vertexID2 >= count || pinInfo.vertexID3 >= count)
		{
			VTubeStudioAPI.SendError(request, ErrorID.ItemPinRequestPinPositionInvalid, "Provided ArtMesh pin position is invalid.");
			return false;
		}
		ItemPinRequest_AngleType pinAngleType = request.data.GetPinAngleType();
		ItemPinRequest_SizeType pinSizeType = request.data.GetPinSizeType();
		float vertexWeight1 = pinInfo.vertexWeight1;
		float vertexWeight2 = pinInfo.vertexWeight2;
		float vertexWeight3 = pinInfo.vertexWeight3;
		Vector3 corner1World = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID1]);
		Vector3 corner2World = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID2]);
		Vector3 corner3World = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID3]);
		// Barycentric combination of the triangle's world-space corners gives the pin point on the
		// mesh surface.
		Vector3 pinPointWorld = corner1World * vertexWeight1 + corner2World * vertexWeight2 + corner3World * vertexWeight3;
		Vector3 pinPointViewport = Live2DModelCamera.WorldToViewportPoint(pinPointWorld);
		// The point is projected through the camera to get screen-aligned x and y, and the item
		// then keeps its own depth.
		Vector3 itemPosition = Live2DModelCamera.ViewportToWorldPoint(new Vector3(pinPointViewport.x, pinPointViewport.y, 0f));
		SceneItemPosition positionRotationScale = itemWithInstanceIDInCurrentScene.GetPositionRotationScale();
		itemPosition.z = positionRotationScale.ItemPosition.z;
		Vector2 worldRight = Vector3.right;
		// The edge from corner 2 to corner 1 serves as the mesh's local direction; its signed
		// angle to world right gives meshAngle in degrees.
		Vector2 firstEdge = corner1World - corner2World;
		float meshAngle = 0f;
		meshAngle += Vector2.SignedAngle(firstEdge, worldRight);
		meshAngle %= 360f;
		float newRotation = 0f;
		// E.g. angle 10 with meshAngle 30 gives -20 for RelativeToPinPosition. The other types add
		// the item's rotation, the model's z rotation or nothing, and an unmatched type leaves 0.
		if (pinAngleType == ItemPinRequest_AngleType.RelativeToPinPosition)
		{
			newRotation = pinInfo.angle - meshAngle;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToCurrentItemRotation)
		{
			newRotation = pinInfo.angle + positionRotationScale.ItemRotation;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToModel)
		{
			newRotation = pinInfo.angle + mainModel.transform.rotation.eulerAngles.z;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToWorld)
		{
			newRotation = pinInfo.angle + 0f;
		}
		// Applies when neither size type matches.
		float newScale = 0.25f;
		if (pinSizeType == ItemPinRequest_SizeType.RelativeToWorld)
		{
			newScale = MathExtensions.ClampBetween(pinInfo.size, 0f, 1f);
			newScale = MathExtensions.MapAndClamp(Mathf.Pow(newScale, 2f), 0f, 1f, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
		}
		else if (pinSizeType == ItemPinRequest_SizeType.RelativeToCurrentItemSize)
		{
			// The current scale is mapped back to 0..1 and square-rooted to undo the squaring,
			// then the offset is added. E.g. 25% of the range gives 0.5, plus 0.2 gives 0.7, then
			// 0.49 after squaring, so 49% of the range.
			newScale = Mathf.Sqrt(MathExtensions.MapAndClamp(positionRotationScale.ItemScale, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max, 0f, 1f)) + MathExtensions.ClampBetween(pinInfo.size, -1f, 1f);
			newScale = Mathf.Max(newScale, 0f);
			newScale = MathExtensions.MapAndClamp(Mathf.Pow(newScale, 2f), 0f, 1f, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
			newScale = MathExtensions.ClampBetween(newScale, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
		}
		// A locked item is unlocked before being moved and pinned, and it is not locked again
		// afterwards.
		if (itemWithInstanceIDInCurrentScene.IsLocked())
		{
			itemWithInstanceIDInCurrentScene.ToggleLock();
		}
		MeshRenderer drawableRenderer = cubismDrawable.GetComponent<MeshRenderer>();
		bool rendererWasEnabled = drawableRenderer.enabled;
		// A hidden drawable is enabled only for the pin and then disabled again, so the request
		// leaves its visibility unchanged.
		if (!rendererWasEnabled)
		{
			drawableRenderer.enabled = true;
		}
		if (logRequest)
		{
			VTubeStudioAPI.APIDebug("Got valid API request to pin item with ID \"" + itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID + "\" to ArtMesh with ID \"" + cubismDrawable.Id + "\". Executing now.");
		}
		itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(true, logRequest);
		// The item is unpinned and placed at the computed point before TryPinTo, so the new pin is
		// made from that position.
		itemWithInstanceIDInCurrentScene.UnpinIfPinned();
		itemWithInstanceIDInCurrentScene.ForceSetPositionRotationScaleImmediate(itemPosition, newRotation, newScale);
		bool pinned = itemWithInstanceIDInCurrentScene.TryPinTo(cubismDrawable.Id);
		itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(false, logRequest);
		if (!rendererWasEnabled)
		{
			drawableRenderer.enabled = false;
		}
		// isPinned reports the TryPinTo result, so a failed pin is still sent as a normal
		// response.
		basicResponse.data.isPinned = pinned;
		basicResponse.data.itemInstanceID = itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID;
		basicResponse.data.itemFileName = itemWithInstanceIDInCurrentScene.ItemInfo.ItemFileName;
		VTubeStudioAPI.sendToSession(basicResponse);
		return true;
	}

	/// <summary>
	/// Both references are assigned in the scene, not looked up; initialization fails if either is
	/// missing.
	/// </summary>
	protected override bool InitializeInternal()
	{
		if (itemManager != null)
		{
			return ItemConfigWindow != null;
		}
		return false;
	}

	protected override string GetExecutorRequestName()
	{
		return "ItemPinRequest";
	}
}
