/*
 * Applies API move requests to scene items, either instantly or as timed fades that are advanced
 * once per frame. ExecuteInternal validates each entry through tryToStartMoveRequest, which
 * converts API units (viewport-style position, 0..1 size, fade mode) and hands them to startFade.
 * startFade writes into two static dictionaries keyed by item instance UUID: itemMovements,
 * holding running fades that LateUpdate progresses and applies, and offScreenProtectionList,
 * holding a timer that lasts the fade plus ten seconds. Other code queries or clears both
 * dictionaries through the static helpers, which only act on desktop platforms.
 */
using Live2D.Cubism.Framework.Json;
using Lean.Gui;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class Executor_ItemMoveRequest : IAPIRequestExecutor<ItemMoveRequest>
{
	private const float MAX_FADE_TIME_SECS = 5f;
	private const float OFF_SCREEN_DELETION_PROTECTION_SECS = 10f;
	private const int DEFAULT_NON_PINNED_Z = 100;
	private const float DO_NOT_FADE_VAL = -999.9f;
	private const int DO_NOT_SET_ORDER_VAL = -1000;
	/// <summary>
	/// Shared by every instance of the executor; a newer request for the same item replaces its
	/// running fade.
	/// </summary>
	private static Dictionary<string, OngoingItemMovementFade> itemMovements = new Dictionary<string, OngoingItemMovementFade>();
	/// <summary>
	/// Holds one timer per recently moved item, including instant moves; while an entry exists,
	/// CanBeDeletedIfOffScreen returns false.
	/// </summary>
	private static Dictionary<string, OngoingItemMovementFade> offScreenProtectionList = new Dictionary<string, OngoingItemMovementFade>();
	private const int MAX_ITEM_MOVEMENTS_PER_REQUEST = 64;
	/// <summary>
	/// Reused each frame to collect expired protection keys, since a dictionary cannot be changed
	/// while it is being enumerated.
	/// </summary>
	private List<string> protectionOverList = new List<string>();
	private ItemController itemManager;
	private ItemConfigWindow itemConfigWindow;
	private CurveHelper curveHelper;
	public int ActiveItemCount;
	public Camera Live2DModelCamera;
	public SceneItem ItemTemplate;

	/// <summary>
	/// Entries past the 64th are neither executed nor answered; with no entries, movedItems is an
	/// empty array rather than null.
	/// </summary>
	protected override void ExecuteInternal(APIBaseMessage<ItemMoveRequest> payload)
	{
		APIBaseMessage<ItemMoveResponse> basicResponse = VTubeStudioAPI.GetBasicResponse<ItemMoveResponse>(payload.websocketSessionID, payload.requestID, "ItemMoveResponse");
		basicResponse.data = new ItemMoveResponse();
		basicResponse.data.movedItems = null;
		int processedCount = 0;
		List<ItemMoveResponse.ItemMoveResponseEntry> responseEntries = new List<ItemMoveResponse.ItemMoveResponseEntry>();
		if (payload.data != null && payload.data.itemsToMove != null && payload.data.itemsToMove.Length != 0)
		{
			ItemMoveRequest.ItemMoveRequestEntry[] itemsToMove = payload.data.itemsToMove;
			foreach (ItemMoveRequest.ItemMoveRequestEntry moveRequestEntry in itemsToMove)
			{
				ItemMoveResponse.ItemMoveResponseEntry itemMoveResponseEntry = tryToStartMoveRequest(moveRequestEntry);
				if (moveRequestEntry != null)
				{
					responseEntries.Add(itemMoveResponseEntry);
				}
				processedCount++;
				if (processedCount >= MAX_ITEM_MOVEMENTS_PER_REQUEST)
				{
					break;
				}
			}
		}
		basicResponse.data.movedItems = responseEntries.ToArray();
		VTubeStudioAPI.sendToSession(basicResponse);
	}

	public ItemMoveResponse.ItemMoveResponseEntry tryToStartMoveRequest(ItemMoveRequest.ItemMoveRequestEntry moveRequestEntry)
	{
		ItemMoveResponse.ItemMoveResponseEntry itemMoveResponseEntry = new ItemMoveResponse.ItemMoveResponseEntry();
		if (moveRequestEntry == null || moveRequestEntry.itemInstanceID == null)
		{
			itemMoveResponseEntry.itemInstanceID = string.Empty;
		}
		else
		{
			itemMoveResponseEntry.itemInstanceID = moveRequestEntry.itemInstanceID;
		}
		// Error codes follow the first failing check: 900 for an unknown item, 903 for an order
		// change while a window is open, 902 for an unavailable order, 901 for an unparseable fade
		// mode.
		SceneItem sceneItem = ((moveRequestEntry == null) ? null : itemManager.GetItemWithInstanceIDInCurrentScene(moveRequestEntry.itemInstanceID));
		if (sceneItem == null || sceneItem.ItemInfo == null || sceneItem.ItemInfo.ItemInstanceUUID == null)
		{
			itemMoveResponseEntry.errorID = 900;
			return itemMoveResponseEntry;
		}
		int newOrder = 0;
		bool setOrder = false;
		// Order is only touched when the value is above the -1000 sentinel and actually differs
		// from the item's current order.
		if (moveRequestEntry.order > DO_NOT_SET_ORDER_VAL && moveRequestEntry.order != sceneItem.ItemInfo.Order)
		{
			if (!LeanWindow.NoWindowActive())
			{
				itemMoveResponseEntry.errorID = 903;
				return itemMoveResponseEntry;
			}
			if (!ItemController.IsValidAndAvailableOrder(moveRequestEntry.order))
			{
				itemMoveResponseEntry.errorID = 902;
				return itemMoveResponseEntry;
			}
			newOrder = moveRequestEntry.order;
			setOrder = true;
		}
		float fadeTime;
		bool instant;
		CurveFadeMode fadeMode = CurveFadeMode.linear;
		// Times of 0.005 s or less count as instant; longer times are clamped, so 7 s becomes 5 s.
		if (moveRequestEntry.timeInSeconds <= 0.005)
		{
			fadeTime = 0f;
			instant = true;
			fadeMode = CurveFadeMode.linear;
		}
		else
		{
			fadeTime = MathExtensions.ClampBetween(moveRequestEntry.timeInSeconds, 0f, MAX_FADE_TIME_SECS);
			instant = false;
		}
		if (!instant)
		{
			if (moveRequestEntry.fadeMode == null)
			{
				fadeMode = CurveFadeMode.linear;
			}
			else if (!System.Enum.TryParse<CurveFadeMode>(moveRequestEntry.fadeMode.Trim(), ignoreCase: true, out fadeMode))
			{
				itemMoveResponseEntry.errorID = 901;
				return itemMoveResponseEntry;
			}
		}
		float positionX = moveRequestEntry.positionX;
		float positionY = moveRequestEntry.positionY;
		// Maps -1..1 to viewport 0..1, e.g. positionX -1 → 0, 0 → 0.5, 1 → 1, at a fixed depth of
		// 100.
		Vector3 targetPosition = Live2DModelCamera.ViewportToWorldPoint(new Vector3(positionX / 2f + 0.5f, positionY / 2f + 0.5f, DEFAULT_NON_PINNED_Z));
		float rotation = moveRequestEntry.rotation;
		// Size is clamped to 0..1 and squared before mapping onto the template's scale range, so
		// size 0.5 lands at 25% between ScaleLimit.Min and ScaleLimit.Max.
		float newScale = MathExtensions.MapAndClamp(Mathf.Pow(MathExtensions.ClampBetween(moveRequestEntry.size, 0f, 1f), 2f), 0f, 1f, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);
		bool userCanStop = moveRequestEntry.userCanStop;
		bool shouldFlip = false;
		if (moveRequestEntry.setFlip && sceneItem.ItemInfo.IsFlipped != moveRequestEntry.flip)
		{
			shouldFlip = true;
		}
		// Any value at or below -999.9 keeps that property's current value instead of moving it.
		bool ignorePosX = moveRequestEntry.positionX <= DO_NOT_FADE_VAL;
		bool ignorePosY = moveRequestEntry.positionY <= DO_NOT_FADE_VAL;
		bool ignoreScale = moveRequestEntry.size <= DO_NOT_FADE_VAL;
		bool ignoreRot = moveRequestEntry.rotation <= DO_NOT_FADE_VAL;
		startFade(sceneItem, targetPosition, rotation, newScale, newOrder, setOrder, instant, fadeMode, fadeTime, userCanStop, shouldFlip, ignorePosX, ignorePosY, ignoreScale, ignoreRot);
		itemMoveResponseEntry.success = true;
		return itemMoveResponseEntry;
	}

	private void startFade(SceneItem sceneItem, Vector3 targetPosition, float newRot, float newScale, int newOrder, bool setOrder, bool instant, CurveFadeMode fadeMode, float fadeTime, bool userCanStop, bool shouldFlip, bool ignorePosX, bool ignorePosY, bool ignoreScale, bool ignoreRot)
	{
		string itemInstanceUUID = sceneItem.ItemInfo.ItemInstanceUUID;
		// A stoppable move never starts on an item being dragged, and any fade already running for
		// it is dropped.
		if (userCanStop && sceneItem.IsDragging())
		{
			itemMovements.Remove(itemInstanceUUID);
			return;
		}
		// Flipping happens before the pinned check, so pinned items can still be flipped but are
		// never moved or reordered.
		if (shouldFlip)
		{
			sceneItem.FlipNow();
		}
		if (sceneItem.ItemInfo.IsPinned)
		{
			return;
		}
		if (setOrder)
		{
			sceneItem.ChangeItemOrderIfPossible(newOrder);
		}
		SceneItemPosition positionRotationScale = sceneItem.GetPositionRotationScale();
		float newPosX = (ignorePosX ? positionRotationScale.ItemPosition.x : targetPosition.x);
		float newPosY = (ignorePosY ? positionRotationScale.ItemPosition.y : targetPosition.y);
		float itemScale = (ignoreScale ? positionRotationScale.ItemScale : newScale);
		// The requested rotation is negated, so 90 becomes -90.
		float newRotation = (ignoreRot ? positionRotationScale.ItemRotation : (0f - newRot));
		// The protection timer is written before the instant branch so instant moves are covered
		// for ten seconds too.
		offScreenProtectionList[itemInstanceUUID] = new OngoingItemMovementFade(sceneItem, fadeMode, fadeTime + OFF_SCREEN_DELETION_PROTECTION_SECS, userCanStop, positionRotationScale.ItemPosition.x, newPosX, positionRotationScale.ItemPosition.y, newPosY, positionRotationScale.ItemScale, itemScale, positionRotationScale.ItemRotation, newRotation);
		if (instant)
		{
			itemMovements.Remove(itemInstanceUUID);
			// C# remainder keeps the sign, so -450 becomes -90.
			sceneItem.ForceSetPositionRotationScaleImmediate(new Vector3(newPosX, newPosY, targetPosition.z), newRotation % 360f, itemScale);
			return;
		}
		OngoingItemMovementFade movement = new OngoingItemMovementFade(sceneItem, fadeMode, fadeTime, userCanStop, positionRotationScale.ItemPosition.x, newPosX, positionRotationScale.ItemPosition.y, newPosY, positionRotationScale.ItemScale, itemScale, positionRotationScale.ItemRotation, newRotation);
		if (itemMovements.ContainsKey(itemInstanceUUID))
		{
			itemMovements[itemInstanceUUID] = movement;
		}
		else
		{
			itemMovements.Add(itemInstanceUUID, movement);
		}
	}

	/// <summary>
	/// Runs once per frame; Progress advances an entry by the frame time and returns true when it
	/// has run out, at which point the entry is removed.
	/// </summary>
	private void LateUpdate()
	{
		if (!PlatformHelper.IsDesktop)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		if (offScreenProtectionList.Count > 0)
		{
			protectionOverList.Clear();
			foreach (KeyValuePair<string, OngoingItemMovementFade> offScreenProtection in offScreenProtectionList)
			{
				if (offScreenProtection.Value.Progress(deltaTime, false))
				{
					protectionOverList.Add(offScreenProtection.Key);
				}
			}
			foreach (string protectionOver in protectionOverList)
			{
				offScreenProtectionList.Remove(protectionOver);
			}
		}
		if (itemMovements.Count == 0)
		{
			return;
		}
		List<string> itemIDsToRemove = new List<string>();
		List<OngoingItemMovementFade> movementsToApply = new List<OngoingItemMovementFade>();
		foreach (KeyValuePair<string, OngoingItemMovementFade> itemMovement in itemMovements)
		{
			OngoingItemMovementFade movement = itemMovement.Value;
			// Dragging cancels stoppable fades without applying a final frame.
			if (movement.canBeStoppedByUser && movement.item.IsDragging())
			{
				itemIDsToRemove.Add(itemMovement.Key);
				continue;
			}
			movementsToApply.Add(movement);
			if (movement.Progress(deltaTime, true))
			{
				itemIDsToRemove.Add(itemMovement.Key);
			}
		}
		// Interpolated values are applied after enumeration, and the finished entries still
		// receive their last frame.
		foreach (OngoingItemMovementFade movement in movementsToApply)
		{
			Vector3 targetPosition = new Vector3(movement.posX, movement.posY, DEFAULT_NON_PINNED_Z);
			movement.item.ForceSetPositionRotationScaleImmediate(targetPosition, movement.rotation % 360f, movement.size);
		}
		foreach (string itemIDToRemove in itemIDsToRemove)
		{
			itemMovements.Remove(itemIDToRemove);
		}
	}

	/// <summary>
	/// Only fades that the user cannot stop count as blocking; stoppable fades and off-desktop
	/// calls return false.
	/// </summary>
	public static bool HasOngoingBlockingMovement(string itemInstanceID)
	{
		if (!PlatformHelper.IsDesktop || itemMovements.Count == 0 || itemInstanceID == null)
		{
			return false;
		}
		if (itemMovements.TryGetValue(itemInstanceID, out var movement) && movement != null && !movement.canBeStoppedByUser)
		{
			return true;
		}
		return false;
	}

	public static bool CanBeDeletedIfOffScreen(string itemInstanceID)
	{
		if (!PlatformHelper.IsDesktop || offScreenProtectionList.Count == 0 || itemInstanceID == null)
		{
			return true;
		}
		return !offScreenProtectionList.ContainsKey(itemInstanceID);
	}

	/// <summary>
	/// Drops both the running fade and the off-screen protection so the item is treated as never
	/// moved.
	/// </summary>
	public static void CancelOngoingMovementRequests(string itemInstanceID)
	{
		if (PlatformHelper.IsDesktop && itemInstanceID != null)
		{
			itemMovements.Remove(itemInstanceID);
			offScreenProtectionList.Remove(itemInstanceID);
		}
	}

	/// <summary>
	/// Initialization succeeds only when ItemController, ItemConfigWindow and the CurveHelper
	/// singleton are all found.
	/// </summary>
	protected override bool InitializeInternal()
	{
		itemManager = Object.FindFirstObjectByType<ItemController>();
		itemConfigWindow = Object.FindFirstObjectByType<ItemConfigWindow>();
		curveHelper = SingletonMonoBehaviour<CurveHelper>.Instance();
		if (itemManager != null && itemConfigWindow != null)
		{
			return curveHelper != null;
		}
		return false;
	}

	protected override string GetExecutorRequestName()
	{
		return "ItemMoveRequest";
	}
}
