using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Lean.Gui;
using System.Linq;

public class VNetItemCrossPinningController : VNetSingletonMonoBehaviour<VNetItemCrossPinningController>
{
	//---FIELDS---
	//CONST FIELDS
	private const string LOG_TAG = "[VNetCrossPin]";

	//FIELDS
	[SerializeField] private SerializableDictionary<string, OutstandingCrossPin> pendingCrossPins_OntoOtherPeople = new SerializableDictionary<string, OutstandingCrossPin>(); //key = cross-pin ID built from the item instance UUID
	[SerializeField] private List<MessageHandler_CrossPin.VNetCrossPinData> localCrossPinsWaitingForDownload_OntoMe = new List<MessageHandler_CrossPin.VNetCrossPinData>();
	[SerializeField] private List<SceneItem> localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe = new List<SceneItem>();
	[SerializeField] private List<ItemsClicked> itemsClickedThisFrame = new List<ItemsClicked>();
	private static bool sessionActive = false; //Whether the player is currently in a collab session (not just joining/starting up). Based on called recieved NetworkEvents
	private static bool borrowingAllowed = true; //set this to false if the player is interacting with a YesNo prompt. Else, multiple options could spawn.

	#region Class: Outstanding cross-pins
	[Serializable]
	private class OutstandingCrossPin
	{
		public SceneItem Item;
		public ItemMetadata ItemInfo;
		public string CrossPinYesNoID;
		public ulong Pinner;
		public ulong Recipient;
		public MessageHandler_CrossPin.VNetCrossPinData PinData = null;
	}
	#endregion

	#region Class: Recording clicked items
	[Serializable]
	private class ItemsClicked
	{
		public float MouseDownTime;
		public Vector2 ClickedMousePos;
		public ItemMetadata ItemInfo;

		public ItemsClicked(ItemMetadata itemInfo)
		{
			ItemInfo = itemInfo;
			ClickedMousePos = Input.mousePosition;
			MouseDownTime = Time.time;
		}
	}
	#endregion

	//CACHED FIELDS
	private static CollabState collabState;
	private static VNetAssetDatabase assetDatabase;
	private static MessageHandler_ItemLoaded loadedItemHandler;
	private static MessageHandler_ModelData modelDataHandler;
	private static VNetModelLoader vNetModelLoader;
	private static ItemConfigWindow itemConfigWindow;
	private static ItemController itemController;
	private static ImageYesNo imageYesNo;
	private static InfoWindowNamespace.InfoWindow infoWindow;
	private static QuickSelection quickSelection;

	//DEBUG FIELDS
	public MessageHandler_CrossPin.VNetCrossPinData LastReceivedCrossPin_DEBUG;

	//---FUNCTIONS---
	#region MonoBehaviour callbacks (Awake, Start, Update)
	public override void RegisterHandlers()
	{

	}

	public override void UnregisterHandlers()
	{

	}

	private void Awake()
	{
		InitVNetSingleton(this);
	}

	private void Start()
	{
		// On platforms without Steam the whole controller is disabled before any singleton is
		// cached, so the static caches stay null there.
		if (!PlatformHelper.SupportsSteam)
		{
			enabled = false;
			return;
		}

		infoWindow = InfoWindowNamespace.InfoWindow.Instance();
		imageYesNo = ImageYesNo.Instance();
		collabState = CollabState.Instance();
		assetDatabase = VNetAssetDatabase.Instance();
		itemController = ItemController.Instance();
		quickSelection = QuickSelection.Instance();

		vNetModelLoader = VNetModelLoader.Instance();
		modelDataHandler = MessageHandler_ModelData.Instance();
		itemConfigWindow = ItemConfigWindow.Instance();
		loadedItemHandler = MessageHandler_ItemLoaded.Instance();
	}

	public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
	{
		if (networkEvent == NetworkEventType.YouJoinedAsClient)
		{
			sessionActive = true;
			itemsClickedThisFrame.Clear();

			//Also delete my borrowed items which are still around from the last collab session
			deleteAllBorrowedItemsFromOthersessions();
		}
		else if (networkEvent == NetworkEventType.YouLeftAsClient)
		{
			UnityEngine.Debug.Log($"{LOG_TAG} You left the collab session. Cancel any pending cross-pins and borrow requests.");
			sessionActive = false;
			itemsClickedThisFrame.Clear();
			cancelAllBorrowAndCrossPinRequests();

			//Remove all waiting cross-pins (we left anyway....)
			localCrossPinsWaitingForDownload_OntoMe.Clear();
			localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe.Clear();
		}
		else if (networkEvent == NetworkEventType.AClientLeft)
		{
			NetworkEventData_ParticipantJoinedLeft eventData = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
			UnityEngine.Debug.Log($"{LOG_TAG} Participant {eventData.SteamID} left the collab session. Cancel any pending cross-pins and borrow requests for that user.");

			foreach (OutstandingCrossPin pendingPin in pendingCrossPins_OntoOtherPeople.Values.ToList())
			{
				if (pendingPin.Recipient == eventData.SteamID) //The user the item was meant for left
				{
					// Unlike the other cancel paths, an item meant for the participant who left is
					// removed from my scene, not just unpinned. The general cancel afterwards also
					// clears every other pending pin.
					pendingPin.Item.RemoveItem();
				}
			}

			cancelAllBorrowAndCrossPinRequests();
		}
		else if (networkEvent == NetworkEventType.YouClosedAServer)
		{
			cancelAllBorrowAndCrossPinRequests();
		}
	}

	public void VNetGuestModelUnloaded(VNetParticipantLoadedModel removedModelForUser)
	{
		if (removedModelForUser == null || removedModelForUser.VTubeStudioModel == null)
		{
			return;
		}

		//Cancel that user's cross-pin requests
		foreach (OutstandingCrossPin pendingPin in pendingCrossPins_OntoOtherPeople.Values.ToList())
		{
			if (pendingPin.Recipient == removedModelForUser.SteamID)
			{
				// CancelCrossPin only drops the entry and its prompt, and leaves the item pinned.
				// The values are copied with ToList first because the dictionary changes inside
				// the loop.
				CancelCrossPin(pendingPin.Item); //this call will remove it from the dictionary as well
			}
		}

		//Remove all VNet items that are waiting for deletion after a cross-pin onto the now unloaded model
		foreach (SceneItem item in itemController.GetAllItemsInScene().ToList())
		{
			if (item.ItemInfo.WaitingForDeletionAfterCrossPin && item.ItemInfo.WaitingForDeletionAfterCrossPin_Recipient == removedModelForUser.SteamID)
			{
				item.RemoveItem(deleteEvenIfVNet: true, deleteEvenIfWaitingForDeletionAfterCrossPin: true);
			}
		}
	}

	//This is necessary to support the slow in-update VNet item loading (every nth frame instead of whole batch at once)
	private void Update()
	{
		// The return fires only while collab is active but this client has not yet been told it
		// joined. sessionActive stays true after leaving until YouLeftAsClient arrives, so queued
		// work keeps running through that window.
		if (collabState != null && !sessionActive && collabState.IsActive()) //The check for sessionActive is necessary becasue State is set back to ReallyInactive after like 2-3 seconds, but we still need to keep this functioning until we have truly left.
		{
			return;
		}

		checkAndExecuteAllItemLoadsForLocalCrossPinsIfDownloaded();
		checkForClicksOnVNetItems();
	}

	private void LateUpdate()
	{
		// Same gate as in Update. collabState is not null-checked here, so Start must have cached
		// it before the first LateUpdate.
		if (!sessionActive && collabState.IsActive())
		{
			return;
		}

		//Check if there are cross-pins to handle that were dropped onto us => LateUpdate is necessary because only then the item is fully loaded.
		if (localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe.HasItems())
		{
			foreach (SceneItem item in localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe.ToList()) //Copy list, need to make changes to original one.
			{
				localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe.Remove(item);
				executeCrossPinImmediately(item); //Will only actually execute if all src model + scene items are there
			}
		}

		//Must run in late update etc because the clicks are checked in update.
		if (Input.GetMouseButtonUp(0))
		{
			mouseUp_checkIfAnyVNetItemsClickedToBorrow();
		}
	}
	#endregion

	#region Callbacks when VNet items are added to the scene, to remove cross-pin etc.
	public void ItemAdded(SceneItem item, ItemController.ItemAction action)
	{
		if (item == null || item.ItemInfo == null)
		{
			return;
		}

		if (action == ItemController.ItemAction.Added)
		{
			itemAddedToScene(item);
		}

		if (action == ItemController.ItemAction.Removed)
		{
			itemRemovedFromScene(item);
		}
	}

	private void itemAddedToScene(SceneItem item)
	{
		if (!item.IsAnyVNet())
		{
			//Item borrowed by me has finished loading
			if (item.ItemInfo.IsVNetBorrowed && item.ItemInfo.VNetOwner == VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID)
			{
				itemSuccessfullyLoadedAndBorrowed(item);
			}
		}
	}

	private void itemRemovedFromScene(SceneItem item)
	{
		//A VNet item was removed => cancel a borrow request for it, if there is one.
		if (item.IsAnyVNet())
		{
			string uiID = getLocalVNetItemBorrowID(item.ItemInfo);
			quickSelection.CancelIfARequestHasThisID(uiID);
		}
	}

	//Item was loaded after borrowing.
	private void itemSuccessfullyLoadedAndBorrowed(SceneItem item)
	{
		//Now that the item is loaded, we can immediately load the dragging physics and expressions.
		MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState borrowedModelState = modelDataHandler.GetOtherStateFor(item.ItemInfo.VNetJustBorrowedFrom, item.ItemInfo.VNetJustBorrowedFromItemID);

		//Set drag strength, expressions...
		if (borrowedModelState != null)
		{
			VTubeStudioModel model = item.GetVTubeStudioModel();
			if (model != null)
			{
				model.DraggingPhysicsStrength = borrowedModelState.DraggingPhysics;

				model.ExpressionMixer.RemoveAllExpressions();
				if (borrowedModelState.ActiveExpressions != null && model.Expressions != null)
				{
					foreach (string expressionName in borrowedModelState.ActiveExpressions)
					{
						if (expressionName != null && model.Expressions.TryGetValue(expressionName, out Live2DExpression expression))
						{
							model.ExpressionMixer.AddExpression(expression, true);
						}
					}
				}
			}
		}

		//Pin afterwards
		if (item.ItemInfo.CrossPinOnceLoaded != null && item.ItemInfo.CrossPinOnceLoaded.PinData != null)
		{
			// Pinning is deferred to LateUpdate instead of done here, because the item is not
			// fully loaded at the moment it is added.
			localCrossPinsWaitingForItemLoaded_InLateUpdate_OntoMe.AddIfNotContained(item);
		}
	}
	#endregion

	#region Mouse click stuff (Item borrow request)
	private bool canBorrowItemsRightNow()
	{
		bool noWindowsBlocking = !LeanWindow.VNetItemLoadingBlocked();
		return noWindowsBlocking;
	}

	public void VNetLive2DItemClicked(ItemMetadata itemInfo)
	{
		if (borrowingAllowed && sessionActive)
		{
			itemsClickedThisFrame.Add(new ItemsClicked(itemInfo));
		}
	}

	//Check if any VNet item in the scene was clicked.
	private void checkForClicksOnVNetItems()
	{
		//Check the mouse position against all items when a new left-click action starts
		if (Input.GetMouseButtonDown(0) && canBorrowItemsRightNow() && collabState.IsActive())
		{
			foreach (SceneItem item in itemController.GetAllVNetItemsInScene())
			{
				if (item.ItemInfo.AssetType == ItemAssetType.Live2D)
				{
					item.GetVTubeStudioModel().GetComponent<Live2DItem>().UpdateInteractableState(true);
				}

				//Enable the collider temporarily for the click check
				BoxCollider2D col = item.GetComponent<BoxCollider2D>();
				col.size = item.ItemInfo.InitialBoxColliderSize;
				Vector2 mousePos = SingletonMonoBehaviour<Live2DItemManager>.Instance().Live2DItemRaycastCamera.ScreenToWorldPoint(Input.mousePosition);

				if (col.OverlapPoint(mousePos) && borrowingAllowed)
				{
					itemsClickedThisFrame.Add(new ItemsClicked(item.ItemInfo));
				}

				//disable the collider again
				col.size = new Vector2(0, 0);
			}
		}
	}

	private void mouseUp_checkIfAnyVNetItemsClickedToBorrow()
	{
		//Always delete previous request if there was one
		if (quickSelection.CancelAllRequestsWithThisGroup(YES_NO_BORROW_REQUEST_GROUP_ID) > 0 || !borrowingAllowed)
		{
			itemsClickedThisFrame.Clear();
			return;
		}

		//No session active, no borrowing
		if (!sessionActive)
		{
			return;
		}

		//Clear all where previous Mouse Down was more than 0.3 seconds ago, or the mouse has moved
		itemsClickedThisFrame.RemoveAll(clicked => (Time.time - clicked.MouseDownTime > 0.3f || Vector2.Distance(Input.mousePosition, clicked.ClickedMousePos) > 10));

		//This was not a "click" in that sense. Probably overlay dragging or something like that.
		if (itemsClickedThisFrame.Count == 0)
		{
			return;
		}

		//Get the item to borrow
		ItemMetadata itemInfo = null;
		int highestOrder = int.MinValue;

		foreach (ItemsClicked itemClicked in itemsClickedThisFrame)
		{
			VNetParticipantLoadedModel otherModel = VNetModelLoader.GetLoadedModelFor(itemClicked.ItemInfo.VNetOwner);
			// The clicked item with the highest combined order wins. An item whose owner's model
			// isn't loaded gets +10,000,000, so it beats any loaded owner's item. Otherwise the
			// owner's sort layer is worth 1000 per step, e.g. item order 5 on sort layer 2 scores
			// 2005 and beats order 900 on layer 1 (1900).
			int order = itemClicked.ItemInfo.Order + ((otherModel == null) ? 10000000 : otherModel.SortLayerID * 1000);
			if (itemInfo == null || highestOrder < order)
			{
				highestOrder = order;
				itemInfo = itemClicked.ItemInfo;
			}
		}

		itemsClickedThisFrame.Clear();

		//Nothing to borrow
		if (itemInfo == null || !itemInfo.IsAnyVNet())
		{
			return;
		}

		//Nothing to borrow anymore, as scene is already full
		if (warnSceneFull(itemInfo))
		{
			return;
		}

		//Not during other UI interactions
		if (isOverUI())
		{
			return;
		}

		//---ALL OK---
		VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
		VNetParticipantLoadedModel otherModelLoaded = VNetModelLoader.GetLoadedModelFor(itemInfo.VNetOwner);

		//Item is pinned to its owner's loaded model
		bool pinToOwnerModel = itemInfo.IsPinned && otherModelLoaded != null && otherModelLoaded.IsLoaded && itemInfo.PinnedModel_InternalID.EQ(otherModelLoaded.ModelID);
		bool pinToOtherExisting = itemInfo.IsPinned && !pinToOwnerModel;

		//If the item is pinned to MY own model
		bool pinToMyExisting = itemInfo.IsPinned && itemInfo.VNetOwner != VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID && mainModel != null && mainModel.ModelJSON != null && itemInfo.PinnedModel_InternalID.EQ(mainModel.ModelJSON.ModelID);

		if (itemInfo.IsPinned && (pinToOtherExisting || pinToMyExisting))
		{
			return;
		}

		//Get some more info for the request
		string myName = SteamNameDatabase.GetNicknameForSteamIDOrNull(VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID);
		myName = (myName == null) ? "?" : myName;

		string otherOwnerName = SteamNameDatabase.GetNicknameForSteamIDOrNull(itemInfo.VNetOwner);
		otherOwnerName = (otherOwnerName == null) ? "?" : otherOwnerName;

		string itemName = (itemInfo.ItemName == null || itemInfo.ItemName.IsNullOrEmptyOrWhitespace()) ? "?" : itemInfo.ItemName;
		string borrowRequestID = getLocalVNetItemBorrowID(itemInfo);

		//Never send the same request twice at the same time.
		if (quickSelection.RequestWithIDActive(borrowRequestID))
		{
			UnityEngine.Debug.Log($"{LOG_TAG} Canceled pending item borrow request with ID \"{borrowRequestID}\". Normally this should not happen.");
			return;
		}

		//Send the quickselection UI
		string log = $"Asking user \"{myName}\" if they want to borrow item \"{itemName}\" from user \"{otherOwnerName}\".";
		string txt = L.GetString("vnet_crosspin_ask_borrow");
		UnityEngine.Debug.Log($"{LOG_TAG} {log}");

		//Cancel any old running ones
		quickSelection.CancelAllRequestsWithThisGroup(YES_NO_BORROW_REQUEST_GROUP_ID);
		itemInfo.SceneItemComponent?.WiggleLeftRightNow(0.8f);

		ShowCrossPinInfo();

		quickSelection.ShowQuickSelection(borrowRequestID, YES_NO_BORROW_REQUEST_GROUP_ID, txt, ITEM_BORROW_DECISION_TIME, true, true, decided_BorrowItem, itemInfo);
	}

	private const float ITEM_BORROW_DECISION_TIME = 1.681f;
	private const float ITEM_CROSS_PIN_DECISION_TIME = 2.031f;
	private const string YES_NO_BORROW_REQUEST_GROUP_ID = "CrossPinningBorrow_YesNo_ID";
	private const string YES_NO_CROSS_PIN_REQUEST_GROUP_ID = "CrossPinningPin_YesNo_ID";
	private void decided_BorrowItem(string ID, string group, QuickSelectResult result, float timeTaken, object genericObject)
	{
		//Always disallow borrowing when yes/no dialog is closed
		borrowingAllowed = false;

		//Cancelled by user or timeout
		if (ID == null || genericObject == null || result != QuickSelectResult.Yes)
		{
			Invoke(nameof(allowBorrowingAgainAfterDelay), 0.14f);
			return;
		}

		ItemMetadata itemInfo = (ItemMetadata)genericObject;

		//Nothing to borrow anymore, as scene is already full
		if (itemInfo == null || warnSceneFull(itemInfo))
		{
			Invoke(nameof(allowBorrowingAgainAfterDelay), 0.14f);
			return;
		}

		//Borrow and re-enable borrow after delay
		borrowNow(itemInfo, null);
		Invoke(nameof(allowBorrowingAgainAfterDelay), 0.14f);
	}

	private bool isOverUI()
	{
		if (EventSystem.current == null)
		{
			return false;
		}

		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = Input.mousePosition;
		List<RaycastResult> raycasts = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, raycasts);

		// Only UI hits at sorting order 999 or above block a borrow. Lower canvases under the
		// cursor are ignored.
		return raycasts.Count > 0 && raycasts[0].sortingOrder >= 999; //Only UI hits at sorting order 999 or above count
	}

	private void allowBorrowingAgainAfterDelay()
	{
		borrowingAllowed = true;
	}

	private bool warnSceneFull(ItemMetadata itemInfo)
	{
		if (!itemConfigWindow.HasFreeOrderSpotInScene())
		{
			string itemName = (itemInfo == null || itemInfo.ItemName == null) ? "?" : itemInfo.ItemName;
			InfoPushdown.Instance().Push(InfoPushdownType.CatError, L.GetString("error_scene_full"), 0);
			UnityEngine.Debug.Log($"{LOG_TAG} Failed to borrow item \"{itemName}\": scene is full. Delete other items first.");
			return true;
		}

		return false;
	}

	private ItemMetadata borrowNow(ItemMetadata itemInfo, MessageHandler_CrossPin.VNetCrossPinData crossPinAfterLoading)
	{
		//Guard because something else may have deleted it meanwhile...
		if (itemInfo == null || itemInfo.SceneItemComponent == null || itemInfo.SceneItemComponent.RemovalTriggered() || !itemInfo.IsVNetItem)
		{
			return null;
		}

		UnityEngine.Debug.Log($"{LOG_TAG} Executing borrow request for item \"{itemInfo.ItemName}\", currently belonging to {itemInfo.VNetOwner}." +
			$"Item has VNet item ID {itemInfo.VNetItemID}. Will cross-pin after borrow: {crossPinAfterLoading}. Will send delete-request to current owner.");

		//Ask the current owner to delete the item
		loadedItemHandler.SendDeleteItemRequestForClient(itemInfo);

		//Borrow item
		ItemMetadata borrowedItemInfo = ItemMetadata.FromVNetBorrowed(itemInfo, VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID);
		borrowedItemInfo.CrossPinOnceLoaded = crossPinAfterLoading;
		itemConfigWindow.ConfigureItem(borrowedItemInfo, quickAdd: true, detailedLog: false);

		return borrowedItemInfo;
	}


	//It is possible to leave during a cross-pin. In this case, the item never gets deleted on the original / sending source.
	//We delete it manually when we join another session.
	private void deleteAllBorrowedItemsFromOthersessions()
	{
		List<SceneItem> items = itemController.GetAllItemsInScene();
		byte[] id = collabState.GetSessionID();
		foreach (SceneItem item in items.ToList())
		{
			// A stored session ID of length 0 or 1 is treated as "not borrowed in a session" and
			// kept. Items are removed only when both IDs exist and differ.
			bool borrowedFromOtherSession = item.ItemInfo.BorrowedDuringVNetSessionID != null && item.ItemInfo.BorrowedDuringVNetSessionID.Length > 1 && id != null && !ByteHelper.CompareByteArrays(id, item.ItemInfo.BorrowedDuringVNetSessionID);
			if (borrowedFromOtherSession)
			{
				item.RemoveItem(deleteEvenIfWaitingForDeletionAfterCrossPin: true);
			}
		}
	}
	#endregion

	#region Cross-pinning
	public bool HasPendingCrossPinOntoOtherUser(SceneItem item)
	{
		return pendingCrossPins_OntoOtherPeople.ContainsKey(getCrossPinID(item.ItemInfo.ItemInstanceUUID));
	}

	public void ScheduleCrossPin(SceneItem item, MessageHandler_CrossPin.VNetCrossPinData crossPinData)
	{
		//Be sure nothing else interferes, and that the item is NOT a VNet item
		if (item == null || item.ItemInfo == null || item.ItemInfo.ItemInstanceUUID == null || item.ItemInfo.ItemInstanceUUID.IsNullOrEmptyOrWhitespace()
			|| crossPinData == null || crossPinData.PinData == null || !crossPinData.PinData.IsPinned
			|| item.IsDragging() || item.RemovalTriggered() || item.IsAnyVNet())
		{
			// An invalid request still cancels any earlier pending pin for this item, so a failed
			// re-drop never leaves a stale prompt running.
			CancelCrossPin(item);
			return;
		}

		// Each item instance has at most one pending cross-pin. Scheduling again replaces the old
		// entry and its prompt, so the dictionary Add below cannot hit a duplicate key.
		CancelCrossPin(item); //Cancel any previous requests for this item (keyed by instance)

		string crossPinID = getCrossPinID(item.ItemInfo.ItemInstanceUUID);

		//Cache the current data for creating the PinData msg for the other user.
		OutstandingCrossPin outstanding = new OutstandingCrossPin();
		outstanding.Item = item;
		outstanding.ItemInfo = item.ItemInfo;
		outstanding.CrossPinYesNoID = crossPinID;
		outstanding.Pinner = VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID;
		outstanding.Recipient = crossPinData.Receiver;
		outstanding.PinData = crossPinData;

		pendingCrossPins_OntoOtherPeople.Add(crossPinID, outstanding);

		//Show pinning prompt
		string txt = L.GetString("vnet_crosspin_ask_pinning");
		quickSelection.ShowQuickSelection(crossPinID, YES_NO_CROSS_PIN_REQUEST_GROUP_ID, txt, ITEM_CROSS_PIN_DECISION_TIME, false, false, decided_CrossPinItemPrompt, crossPinID);
	}

	public void CancelCrossPin(SceneItem item)
	{
		//External call, e.g. from SceneItem which doesn't know the internally used ID function
		string itemInstanceID = (item == null || item.ItemInfo == null || item.ItemInfo.ItemInstanceUUID == null) ? string.Empty : item.ItemInfo.ItemInstanceUUID;
		itemInstanceID = getCrossPinID(itemInstanceID);
		cancelScheduledCrossPinForItemInstanceID(itemInstanceID);
	}

	public void ItemScrolledDelayCrossPin(SceneItem sceneItem, float scrollDelta)
	{
		//Nothing to slow down if no cross pin is running
		if (pendingCrossPins_OntoOtherPeople.Count == 0)
		{
			return;
		}

		string crossPinID = getCrossPinID(sceneItem.ItemInfo.ItemInstanceUUID);
		// Scrolling an item while its pin prompt is running slows the timeout. This gives more
		// time before the pin is confirmed automatically.
		quickSelection.SlowDownRequestWithID(crossPinID);
	}

	//Only a timeout confirms the cross-pin
	private void decided_CrossPinItemPrompt(string ID, string group, QuickSelectResult result, float timeTaken, object genericObject)
	{
		string crossPinID = (ID == null) ? string.Empty : ID;
		OutstandingCrossPin outstanding = null;
		if (pendingCrossPins_OntoOtherPeople.TryGetValue(crossPinID, out outstanding))
		{
			pendingCrossPins_OntoOtherPeople.Remove(crossPinID);
		}

		//Timeout -> confirm (Only if item is still valid)
		if (genericObject != null && outstanding != null && result == QuickSelectResult.Timeout)
		{
			//Sanity checks
			if (outstanding.Item == null || outstanding.Item.ItemInfo == null || outstanding.Item.IsDragging() || outstanding.Item.RemovalTriggered() || !outstanding.Item.ItemInfo.TrackingModel)
			{
				return;
			}

			//Get the latest pin data
			VNetItemPositionState updatedTransform = outstanding.Item.GetVNetPositionUpdate();
			// The transform is re-read at confirm time because the item may have moved or been
			// re-pinned during the prompt. The data captured when the pin was scheduled would be
			// stale.
			outstanding.PinData.PinData = updatedTransform.PinData;

			// The local copy is only marked here, not removed. It waits for the recipient to
			// borrow it. If that model unloads first, VNetGuestModelUnloaded removes the marked
			// copy.
			outstanding.Item.WaitingToBeDeletedAfterCrossPin(outstanding.PinData.Receiver);

			//Show message and log
			ShowCrossPinInfo();
			UnityEngine.Debug.Log($"{LOG_TAG} Sending cross-pin request for item \"{outstanding.ItemInfo.ItemName}\" (VNet ID {outstanding.PinData.VNetItemID}) " +
				$"from {outstanding.PinData.Sender} (me) to {outstanding.PinData.Receiver}. Will pin to ArtMesh \"{outstanding.PinData.PinData.PinnedTo}\".");

			MessageHandler_CrossPin.Instance().SendCrossPin(outstanding.PinData);
		}
	}

	//Received a cross-pin message from someone. Put it on the local waiting queue and try to execute it right away.
	public void TryCrossPin(MessageHandler_CrossPin.VNetCrossPinData crossPin)
	{
		//Nothing to do => none or corrupted data
		if (crossPin == null || crossPin.PinData == null || crossPin.ReceiverModelID == null)
		{
			return;
		}

		//This is for debugging checks in the editor - just a slot to store the last cross-pin
		if (Application.isEditor)
		{
			LastReceivedCrossPin_DEBUG = crossPin;
		}

		localCrossPinsWaitingForDownload_OntoMe.AddIfNotContainedAndNotNull(crossPin);
		checkAndExecuteAllItemLoadsForLocalCrossPinsIfDownloaded();
	}

	private void checkAndExecuteAllItemLoadsForLocalCrossPinsIfDownloaded()
	{
		if (localCrossPinsWaitingForDownload_OntoMe.Count == 0)
		{
			return; //short circuit to avoid unneccesary garbage allocs later
		}

		//Cache vars
		List<SceneItem> vNetItems = itemController.GetAllVNetItemsInScene();
		VTubeStudioModel currentMainModel = VTubeStudioModelLoader.GetMainModel();

		//Abort all operations if we don't have a main model loaded.
		if (currentMainModel == null || currentMainModel.ModelJSON == null || currentMainModel.ModelJSON.ModelID == null || currentMainModel.ModelJSON.ModelID.IsNullOrEmptyOrWhitespace())
		{
			// Without a usable main model, every received pin is thrown away rather than kept
			// waiting. A pin for a later model would not match anyway.
			localCrossPinsWaitingForDownload_OntoMe.Clear();
			return;
		}

		//Discard all cross-pins with outdated model IDs
		string myCurrentModelID = currentMainModel.ModelJSON.ModelID;
		List<Tuple<SceneItem, MessageHandler_CrossPin.VNetCrossPinData>> processedCrossPins = new List<Tuple<SceneItem, MessageHandler_CrossPin.VNetCrossPinData>>();

		// Pins addressed to another model ID are dropped. Pins whose item hasn't arrived yet stay
		// queued, and Update retries them every frame.
		foreach (MessageHandler_CrossPin.VNetCrossPinData crossPinData in localCrossPinsWaitingForDownload_OntoMe.ToList()) //the list may be changed => copy with ToList first
		{
			if (crossPinData == null || crossPinData.ReceiverModelID == null || !crossPinData.ReceiverModelID.EQ(myCurrentModelID))
			{
				localCrossPinsWaitingForDownload_OntoMe.Remove(crossPinData);
			}
			else
			{
				//Check if the item to borrow is in the scene
				SceneItem itemToBorrow = checkIfLocalItemsAndMainModelReadyForCrossPin(crossPinData, vNetItems, currentMainModel);

				if (itemToBorrow != null)
				{
					localCrossPinsWaitingForDownload_OntoMe.Remove(crossPinData);
					processedCrossPins.Add(new Tuple<SceneItem, MessageHandler_CrossPin.VNetCrossPinData>(itemToBorrow, crossPinData));
				}
			}
		}

		//Execute cross-pins that can be executed NOW
		foreach (Tuple<SceneItem, MessageHandler_CrossPin.VNetCrossPinData> item in processedCrossPins)
		{
			borrowNow(item.Item1.ItemInfo, item.Item2);
		}
	}

	private SceneItem checkIfLocalItemsAndMainModelReadyForCrossPin(MessageHandler_CrossPin.VNetCrossPinData crossPinData, List<SceneItem> vNetItems, VTubeStudioModel currentMainModel)
	{
		if (crossPinData == null || vNetItems == null || vNetItems.Count == 0 || currentMainModel == null || currentMainModel.ModelJSON == null || currentMainModel.ModelJSON.ModelID == null || currentMainModel.ModelJSON.ModelID.Length <= 1
			|| crossPinData.ReceiverModelID == null || crossPinData.ReceiverModelID.Length <= 1)
		{
			return null;
		}

		//CrossPin data is for a different model than the currently loaded one
		if (!currentMainModel.ModelJSON.ModelID.EQ(crossPinData.ReceiverModelID))
		{
			return null;
		}

		//Find the item from the sender with the given VNet item ID.
		SceneItem itemToBorrow = null;
		foreach (SceneItem item in vNetItems)
		{
			// The item is matched by sender and VNet item ID together, because VNet IDs are only
			// unique per owner.
			if (item != null && item.ItemInfo != null && crossPinData.Sender == item.ItemInfo.VNetOwner && crossPinData.VNetItemID == item.ItemInfo.VNetItemID)
			{
				itemToBorrow = item;
				break;
			}
		}

		return itemToBorrow;
	}
	#endregion

	#region Cancel borrow and cross-pin
	//Cancel ongoing borrow and cross-pins (usually happens when someone leaves).
	private void cancelAllBorrowAndCrossPinRequests()
	{
		int nBorrowCanceled = quickSelection.CancelAllRequestsWithThisGroup(YES_NO_BORROW_REQUEST_GROUP_ID);
		if (nBorrowCanceled > 0)
		{
			UnityEngine.Debug.Log($"{LOG_TAG} Canceled {nBorrowCanceled} ongoing item borrow UI request{StringHelper.Plural(nBorrowCanceled)}.");
		}

		int nCrossPinCanceled = quickSelection.CancelAllRequestsWithThisGroup(YES_NO_CROSS_PIN_REQUEST_GROUP_ID);
		if (nCrossPinCanceled > 0)
		{
			UnityEngine.Debug.Log($"{LOG_TAG} Canceled {nCrossPinCanceled} ongoing item cross-pin UI request{StringHelper.Plural(nCrossPinCanceled)}.");
		}

		//Unpin all items with pending cross-pins
		foreach (OutstandingCrossPin pendingPin in pendingCrossPins_OntoOtherPeople.Values.Where(pendingPin => pendingPin != null && pendingPin.Item != null).ToList())
		{
			if (!pendingPin.Item.RemovalTriggered() && !pendingPin.Item.IsDragging())
			{
				pendingPin.Item.UnpinIfPinned(); //just clear its pinned state => stay where it was dropped
			}
		}

		pendingCrossPins_OntoOtherPeople.Clear();
	}

	private bool cancelScheduledCrossPinForItemInstanceID(string crossPinIDToCancel)
	{
		//Delete the pending cross-pin and its YES/NO request if it exists
		if (pendingCrossPins_OntoOtherPeople.ContainsKey(crossPinIDToCancel))
		{
			pendingCrossPins_OntoOtherPeople.Remove(crossPinIDToCancel);
		}

		return quickSelection.CancelIfARequestHasThisID(crossPinIDToCancel);
	}
	#endregion

	#region Execute a cross-pin (for onto other user)
	private bool executeCrossPinImmediately(SceneItem sceneItem)
	{
		// The pin is applied only if it is addressed to me, and both sender and receiver IDs are
		// non-zero.
		if (sceneItem == null || sceneItem.ItemInfo == null || sceneItem.ItemInfo.CrossPinOnceLoaded == null || sceneItem.ItemInfo.CrossPinOnceLoaded.PinData == null || sceneItem.IsDragging() || sceneItem.RemovalTriggered()
			|| sceneItem.ItemInfo.CrossPinOnceLoaded.Sender <= 0 || sceneItem.ItemInfo.CrossPinOnceLoaded.Receiver <= 0 || sceneItem.ItemInfo.CrossPinOnceLoaded.Receiver != VNetSingletonMonoBehaviour<VNetItemCrossPinningController>.SteamID
			|| sceneItem.ItemInfo.ItemName == null)
		{
			return false;
		}

		VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();

		//If I'm not at the right model => No cross-pin; check valid model
		if (mainModel == null || mainModel.ModelJSON == null || mainModel.ModelJSON.ModelID == null || sceneItem.ItemInfo.CrossPinOnceLoaded.ReceiverModelID == null
			|| sceneItem.ItemInfo.CrossPinOnceLoaded.ReceiverModelID.Length <= 1 || !mainModel.ModelJSON.ModelID.EQ(sceneItem.ItemInfo.CrossPinOnceLoaded.ReceiverModelID)) //Check if the model that is supposed to receive the pin is actually loaded right now.
		{
			return false;
		}

		//Log
		string itemName = sceneItem.ItemInfo.ItemName.IsNullOrEmptyOrWhitespace() ? "?" : sceneItem.ItemInfo.ItemName;
		ulong sender = sceneItem.ItemInfo.CrossPinOnceLoaded.Sender;
		ulong receiver = sceneItem.ItemInfo.CrossPinOnceLoaded.Receiver;
		string from = SteamNameDatabase.GetNicknameAndSteamIDFormattedForSteamID(sender, true);
		string to = SteamNameDatabase.GetNicknameAndSteamIDFormattedForSteamID(receiver, true);
		UnityEngine.Debug.Log($"{LOG_TAG} Executing cross-pin for item \"{itemName}\". Sent from {from} to {to} (you).");

		//Clear the sent-over cross-pin because it's used now
		VNetItemPinData pinData = sceneItem.ItemInfo.CrossPinOnceLoaded.PinData;
		// The pin data is cleared before re-pinning so it can never be applied twice to the same
		// item.
		sceneItem.ItemInfo.CrossPinOnceLoaded = null;

		//Repin the item based on metadata provided by that user
		sceneItem.PinThisVNetItemToAVNetModelOrMyOwnModel(true, null, null, pinData);

		return true;
	}
	#endregion

	#region Misc
	private string getCrossPinID(string itemInstanceUUID)
	{
		// A null UUID gives an empty string, not "cross_pin_". That keeps every null-derived
		// lookup on one key.
		return (itemInstanceUUID == null) ? string.Empty : $"cross_pin_{itemInstanceUUID}";
	}

	private string getLocalVNetItemBorrowID(ItemMetadata itemInfo)
	{
		string itemName = (itemInfo.ItemName == null || itemInfo.ItemName.IsNullOrEmptyOrWhitespace()) ? "?" : itemInfo.ItemName;
		int itemVNetID = itemInfo.VNetItemID;
		return $"{itemName}_{itemVNetID}";
	}
	#endregion

	#region Cross-pin message
	public static void ShowCrossPinInfo()
	{
		// The info message is skipped during the first 3 seconds after joining. It shows at most
		// once, because the do-not-show list records it, and it appears 3.11 seconds after the
		// call.
		if (PlatformHelper.SupportsSteam && collabState != null && collabState.IsActive() && collabState.GetSessionJoinedSeconds() >= 3)
		{
			string crossPinInfoMessage = L.GetString("vnet_crosspin_basic_info");
			if (crossPinInfoMessage != null && crossPinInfoMessage.Length > 5 && !infoWindow.CheckIfMessageIsInDoNotShowListAndAdd_External(crossPinInfoMessage))
			{
				SingletonMonoBehaviour<VNetItemCrossPinningController>.Instance().InvokeLambda(() => { InfoPushdown.Instance().Push(InfoPushdownType.CatMedal, crossPinInfoMessage, 850, 6.543f); }, 3.11f);
			}
		}
	}
	#endregion
}
