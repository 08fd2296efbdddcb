using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.Raycasting;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues pin and unpin requests and runs them on the next Update, so mesh and transform access
/// happens on the main thread.
/// </summary>
public class Executor_ItemPinRequest : IAPIRequestExecutor<ItemPinRequest>
{
	/// <summary>
	/// Keyed by the lower-cased instance ID. A later request for the same item in the same frame
	/// replaces the earlier one, and only the last one gets a response.
	/// </summary>
	private static Dictionary<string, APIBaseMessage<ItemPinRequest>> requests = new Dictionary<string, APIBaseMessage<ItemPinRequest>>();

	private const float ONE_THIRD = 0.33333334f;

	public Camera Live2DModelCamera;

	public SceneItem ItemTemplate;

	public ItemController itemManager;

	public ItemConfigWindow ItemConfigWindow;

	private static List<Vector3> vertices = new List<Vector3>();

	private static int[] triangles = new int[0];

	protected override void ExecuteInternal(APIBaseMessage<ItemPinRequest> payload)
	{
		string text = ((payload == null || payload.data == null || payload.data.itemInstanceID == null) ? null : StringHelper.TrimAndLower(payload.data.itemInstanceID));
		// IDs shorter than 6 characters are rejected before any lookup.
		if (text == null || text.Length < 6 || itemManager.GetItemWithInstanceIDInCurrentScene(text) == null)
		{
			VTubeStudioAPI.SendError(payload, ErrorID.ItemPinRequestGivenItemNotLoaded, "Item instance ID invalid or not loaded.");
			return;
		}
		if (payload.data.pin && (!payload.data.CheckPinAngleType() || !payload.data.CheckPinSizeType() || !payload.data.CheckVertexPinType()))
		{
			VTubeStudioAPI.SendError(payload, ErrorID.ItemPinRequestInvalidAngleOrSizeType, "The angle type, size type or vertex pin type you provided is invalid. Check the documentation.");
			return;
		}
		// The normalized ID is written back, so the key and the payload agree.
		payload.data.itemInstanceID = text;
		if (requests.ContainsKey(text))
		{
			requests[text] = payload;
		}
		else
		{
			requests.Add(text, payload);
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

	private bool executePinRequest(KeyValuePair<string, APIBaseMessage<ItemPinRequest>> payload)
	{
		string key = payload.Key;
		APIBaseMessage<ItemPinRequest> value = payload.Value;
		APIBaseMessage<ItemPinResponse> basicResponse = VTubeStudioAPI.GetBasicResponse<ItemPinResponse>(value.websocketSessionID, value.requestID, "ItemPinResponse");
		basicResponse.data = new ItemPinResponse();
		VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
		SceneItem itemWithInstanceIDInCurrentScene = itemManager.GetItemWithInstanceIDInCurrentScene(key);
		// The item is looked up again because it may have been removed between queueing and
		// execution.
		if (itemWithInstanceIDInCurrentScene == null || itemWithInstanceIDInCurrentScene.ItemInfo == null || value.data == null || !itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID.Equals(key, System.StringComparison.OrdinalIgnoreCase))
		{
			VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestGivenItemNotLoaded, "Item instance ID invalid or not loaded.");
			return false;
		}
		bool flag = value.data.log;
		if (!value.data.pin)
		{
			if (flag)
			{
				VTubeStudioAPI.APIDebug("Got valid API request to unpin item with ID \"" + itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID + "\". Executing now.");
			}
			// Unpinning an item that is not attached still succeeds and reports isPinned false.
			if (itemWithInstanceIDInCurrentScene.ItemAttachedToModel())
			{
				itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(true, flag);
				itemWithInstanceIDInCurrentScene.UnpinIfPinned();
				itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(false, flag);
			}
			basicResponse.data.isPinned = false;
			basicResponse.data.itemInstanceID = itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID;
			basicResponse.data.itemFileName = itemWithInstanceIDInCurrentScene.ItemInfo.ItemFileName;
			VTubeStudioAPI.sendToSession(basicResponse);
			return true;
		}
		bool flag2 = mainModel == null || mainModel.Live2DModel == null || mainModel.ModelJSON.ModelID == null;
		bool flag3 = value.data.pinInfo == null || value.data.pinInfo.modelID == null || StringHelper.IsNullOrEmptyOrWhitespace(value.data.pinInfo.modelID);
		// A missing model ID means "the current model" and is filled in here. A given ID must
		// match the loaded model, ignoring case.
		if (flag2 || flag3 || !mainModel.ModelJSON.ModelID.Equals(value.data.pinInfo.modelID, System.StringComparison.OrdinalIgnoreCase))
		{
			if (flag3)
			{
				if (flag2)
				{
					VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestModelNotFound, "You requested to pin to the currently loaded model but none is currently loaded.");
					return false;
				}
				value.data.pinInfo.modelID = mainModel.ModelJSON.ModelID;
			}
			else
			{
				VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestModelNotFound, "The model you requested isn't currently loaded.");
				return false;
			}
		}
		CubismRaycaster.CubismRaycastBarycentricHitInfo pinInfo = value.data.pinInfo;
		CubismDrawable[] drawables = mainModel.Live2DModel.Drawables;
		int num = 0;
		bool num2 = value.data.pinInfo.artMeshID != null && !StringHelper.IsNullOrEmptyOrWhitespace(value.data.pinInfo.artMeshID);
		bool flag4 = false;
		if (num2)
		{
			if (!mainModel.IndexedArtMeshes.TryGetValue(value.data.pinInfo.artMeshID, out num) || num >= drawables.Length || mainModel.Live2DModel.Drawables == null || mainModel.Live2DModel.Drawables[num] == null)
			{
				VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestArtMeshNotFound, "The ArtMesh you requested couldn't be found.");
				return false;
			}
		}
		else
		{
			// Makes up to 15 random tries for a drawable whose mesh has triangles. Its triangles
			// are kept for reuse below.
			for (int i = 0; i < 15; i++)
			{
				int num3 = RandomHelper.RandomIntInclusive(0, drawables.Length - 1);
				triangles = drawables[num3].GetComponent<MeshFilter>().sharedMesh.GetTriangles(0);
				if (triangles != null && triangles.Length != 0)
				{
					num = num3;
					flag4 = true;
					break;
				}
			}
			if (!flag4)
			{
				VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestArtMeshNotFound, "Failed to find valid random ArtMesh to pin to.");
				return false;
			}
		}
		CubismDrawable cubismDrawable = mainModel.Live2DModel.Drawables[num];
		Mesh sharedMesh = cubismDrawable.GetComponent<MeshFilter>().sharedMesh;
		vertices.Clear();
		sharedMesh.GetVertices(vertices);
		triangles = ((!flag4) ? sharedMesh.GetTriangles(0) : triangles);
		int num4 = ((triangles != null) ? (triangles.Length / 3) : 0);
		int count = vertices.Count;
		ItemPinRequest_VertexPinType vertexPinType = value.data.GetVertexPinType();
		if (num4 > 0 && vertexPinType == ItemPinRequest_VertexPinType.Random)
		{
			System.Tuple<float, float, float> randomTuple = RandomHelper.ThreeFloatsThatAddUpToOne();
			pinInfo.vertexWeight1 = randomTuple.Item1;
			pinInfo.vertexWeight2 = randomTuple.Item2;
			pinInfo.vertexWeight3 = randomTuple.Item3;
			// Picks a random triangle. The index is multiplied by 3 because each triangle takes
			// three entries in the index array.
			int num5 = RandomHelper.RandomIntInclusive(0, num4 - 1) * 3;
			pinInfo.vertexID1 = triangles[num5];
			pinInfo.vertexID2 = triangles[num5 + 1];
			pinInfo.vertexID3 = triangles[num5 + 2];
		}
		else if (num4 > 0 && vertexPinType == ItemPinRequest_VertexPinType.Center)
		{
			pinInfo.vertexWeight1 = 0.33333334f;
			pinInfo.vertexWeight2 = 0.33333334f;
			pinInfo.vertexWeight3 = 0.33333334f;
			// Uses the middle triangle: with 7 triangles, 7/2 = 3, so the start index is 9. Equal
			// thirds of about 0.3333 put the pin at the centroid.
			int num6 = num4 / 2 * 3;
			pinInfo.vertexID1 = triangles[num6];
			pinInfo.vertexID2 = triangles[num6 + 1];
			pinInfo.vertexID3 = triangles[num6 + 2];
		}
		// With the Provided type, the caller's vertex IDs and weights are checked here. The three
		// IDs must be distinct and in range, each weight must lie between 0 and 1, and the weights
		// must sum to 1.
		if (num4 <= 0 || pinInfo.vertexID1 < 0 || pinInfo.vertexID2 < 0 || pinInfo.vertexID3 < 0 || pinInfo.vertexID1 == pinInfo.vertexID2 || pinInfo.vertexID1 == pinInfo.vertexID3 || pinInfo.vertexID2 == pinInfo.vertexID3 || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight1) || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight2) || !MathExtensions.IsValidNumberBetween(pinInfo.vertexWeight3) || !MathExtensions.FloatEquals(pinInfo.vertexWeight1 + pinInfo.vertexWeight2 + pinInfo.vertexWeight3, 1f) || pinInfo.vertexID1 >= count || pinInfo.vertexID2 >= count || pinInfo.vertexID3 >= count)
		{
			VTubeStudioAPI.SendError(value, ErrorID.ItemPinRequestPinPositionInvalid, "Provided ArtMesh pin position is invalid.");
			return false;
		}
		ItemPinRequest_AngleType pinAngleType = value.data.GetPinAngleType();
		ItemPinRequest_SizeType pinSizeType = value.data.GetPinSizeType();
		float vertexWeight = pinInfo.vertexWeight1;
		float vertexWeight2 = pinInfo.vertexWeight2;
		float vertexWeight3 = pinInfo.vertexWeight3;
		Vector3 vector = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID1]);
		Vector3 vector2 = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID2]);
		Vector3 vector3 = cubismDrawable.transform.TransformPoint(vertices[pinInfo.vertexID3]);
		// The barycentric mix of the triangle's world-space corners gives the pin point.
		Vector3 vector4 = vector * vertexWeight + vector2 * vertexWeight2 + vector3 * vertexWeight3;
		Vector3 from = Live2DModelCamera.WorldToViewportPoint(vector4);
		// The point is re-projected at viewport depth 0 and given the item's own z, so the item
		// keeps its layer.
		Vector3 vector5 = Live2DModelCamera.ViewportToWorldPoint(new Vector3(from.x, from.y, 0f));
		SceneItemPosition positionRotationScale = itemWithInstanceIDInCurrentScene.GetPositionRotationScale();
		vector5.z = positionRotationScale.ItemPosition.z;
		Vector2 from2 = Vector3.right;
		// The direction of the triangle's first edge sets the mesh angle that
		// RelativeToPinPosition measures from.
		Vector2 vector6 = vector - vector2;
		float num7 = 0f;
		num7 += Vector2.SignedAngle(vector6, from2);
		num7 %= 360f;
		float num8 = 0f;
		if (pinAngleType == ItemPinRequest_AngleType.RelativeToPinPosition)
		{
			num8 = pinInfo.angle - num7;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToCurrentItemRotation)
		{
			num8 = pinInfo.angle + positionRotationScale.ItemRotation;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToModel)
		{
			num8 = pinInfo.angle + mainModel.transform.rotation.eulerAngles.z;
		}
		else if (pinAngleType == ItemPinRequest_AngleType.RelativeToWorld)
		{
			num8 = pinInfo.angle + 0f;
		}
		// Default scale of 0.25, used when no size type branch applies.
		float num9 = 0.25f;
		if (pinSizeType == ItemPinRequest_SizeType.RelativeToWorld)
		{
			num9 = MathExtensions.ClampBetween(pinInfo.size, 0f, 1f);
			num9 = MathExtensions.MapAndClamp(Mathf.Pow(num9, 2f), 0f, 1f, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
		}
		else if (pinSizeType == ItemPinRequest_SizeType.RelativeToCurrentItemSize)
		{
			// Inverts the size mapping: the current scale goes back to 0..1 and is square-rooted,
			// the delta is added, and the result is squared and mapped again. For example, a
			// current size of 0.5 plus 0.2 gives 0.7, and 0.49 of the range.
			num9 = Mathf.Sqrt(MathExtensions.MapAndClamp(positionRotationScale.ItemScale, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max, 0f, 1f)) + MathExtensions.ClampBetween(pinInfo.size, -1f, 1f);
			num9 = Mathf.Max(num9, 0f);
			num9 = MathExtensions.MapAndClamp(Mathf.Pow(num9, 2f), 0f, 1f, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
			num9 = MathExtensions.ClampBetween(num9, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
		}
		float newScale = num9;
		// Locked items get unlocked so that they can be repositioned and pinned.
		if (itemWithInstanceIDInCurrentScene.IsLocked())
		{
			itemWithInstanceIDInCurrentScene.ToggleLock();
		}
		MeshRenderer component = cubismDrawable.GetComponent<MeshRenderer>();
		bool enabled = component.enabled;
		// A hidden drawable is enabled only for the pin attempt and then restored, presumably
		// because pinning needs it rendered.
		if (!enabled)
		{
			component.enabled = true;
		}
		if (flag)
		{
			VTubeStudioAPI.APIDebug("Got valid API request to pin item with ID \"" + itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID + "\" to ArtMesh with ID \"" + cubismDrawable.Id + "\". Executing now.");
		}
		// Marks the pin as API-driven while the item is unpinned, moved and pinned, then clears
		// the mark.
		itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(true, flag);
		itemWithInstanceIDInCurrentScene.UnpinIfPinned();
		itemWithInstanceIDInCurrentScene.ForceSetPositionRotationScaleImmediate(vector5, num8, newScale);
		bool flag5 = itemWithInstanceIDInCurrentScene.TryPinTo(cubismDrawable.Id);
		itemWithInstanceIDInCurrentScene.SetItemPinOngoingFromAPI(false, flag);
		if (!enabled)
		{
			component.enabled = false;
		}
		basicResponse.data.isPinned = flag5;
		basicResponse.data.itemInstanceID = itemWithInstanceIDInCurrentScene.ItemInfo.ItemInstanceUUID;
		basicResponse.data.itemFileName = itemWithInstanceIDInCurrentScene.ItemInfo.ItemFileName;
		VTubeStudioAPI.sendToSession(basicResponse);
		return true;
	}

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
