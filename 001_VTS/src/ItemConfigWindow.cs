/*
 * Runs the window where a user sets up an item before it spawns, and tracks which draw-order slots
 * the scene's items hold. Slots run from -30 to 30, with 0 skipped. The static TakenSpots map
 * links each slot to the item name that holds it. Items get a slot in one of two ways.
 * ConfigureItem with quickAdd picks a free slot, reserves it and spawns at once. Otherwise it
 * opens the window, where Update and UpdateSliders track the order slider until a spawn button
 * calls SpawnItem. ItemAdded is the callback that records or frees slots once a SceneItem reports
 * that it was added or removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Colors;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemConfigWindow : AutoScaleWindow
{
   /// <summary>
   /// Lower bound of the order range; the upper bound is the literal 30 used throughout.
   /// </summary>
   private const int MAX_ORDER = -30;
   /// <summary>
   /// Set while a SpawnItem that was not quick-added waits for its ItemAdded callback. A quickAdd
   /// request that logs in detail is refused while this is set.
   /// </summary>
   private bool currentlyInitializingItem                                   = false;
   /// <summary>
   /// Gate against double spawns. Only enableWindow sets it; each spawn button click and
   /// DisableWindow clear it.
   /// </summary>
   private bool allowSpawnButtonClick                                       = false;
   /// <summary>
   /// Every valid order (-30..-1 and 1..30, 60 values), filled in Awake and used by
   /// GetAvailableSpots.
   /// </summary>
   private static List<int> allOrderSpots = new List<int>();
   /// <summary>
   /// Static counter that makes each spawned GameObject name unique for the process, e.g. Item_0,
   /// Item_1.
   /// </summary>
   private static int       itemCounter = 0;
   /// <summary>
   /// Order slot to item name for non-VNet items in the scene; a key present means that slot is
   /// occupied.
   /// </summary>
   private static Dictionary<int, string> TakenSpots = new Dictionary<int, string>();
   private ItemMetadata currentItem;

   public  ItemController SceneItemController;
   public  GameObject     ItemPrototype;
   public  Animator       OrderSliderAnimator;

   public  TextMeshProUGUI     ItemNameText;
   public  CanvasGroup         ModelOrderSelectedOverlay;
   public  LeanToggle          PinToModelToggle;
   public  LeanToggle          CensorToggle;
   public  LeanToggle          FlipToggle;
   public  LeanButton          OrderSelectButton;
   public  Image               OrderSelectButtonImage;
   public  LeanButton          ConfigureLive2DItemButton;
   public  Image               ConfigureLive2DItemButtonImage;
   public  LeanWindow          ItemWindow;
   public  RectTransform       MainWindowPanel;
   public  Image               OrderSliderImage;
   public  TextMeshProUGUI     CurrentlySelectedOrderStateText;
   public  ColorDot            OrderDot;
   public  GenericSlider       ItemSmoothingSlider;
   public  float               ItemSmoothingValue;
   public  GameObject          FPSClickBlocker;
   public  GameObject          CensorToggleClickBlocker;
   public  TMP_InputField      FPSInputField;
   public  GameObject          ConfigureLive2DItemButtonGameObject;

   /// <summary>
   /// Item whose pin settings showItemConfigDelayed opens; set just before that delayed call.
   /// </summary>
   private SceneItem itemToLoadConfigFor = null;
   /// <summary>
   /// Most recent SceneItem reported by ItemAdded, read by ConfigureLive2DItemButtonClicked to
   /// match the UUID of the item it just spawned.
   /// </summary>
   private SceneItem lastLoadedItem = null;
   public TextMeshProUGUI      textItemOrder;
   public RectTransform        sliderItemOrder;
   public RectTransform        barItemOrder;

   private bool draggingSliderItemOrder       = false;
   /// <summary>
   /// Order currently selected in the window. 0 stands for the model's own slot, or for a full
   /// scene when returned by findFirstFreeSpotStartingAt.
   /// </summary>
   private int orderValue = 0;

   private static ItemConfigWindow _instance = null;
   public static ItemConfigWindow Instance() {return _instance;}

   private void Awake() {
      // Builds the 60 valid orders, leaving out 0, which belongs to the model.
      for (int i = MAX_ORDER; i <= 30; i++) {
         if (i != 0) {
            allOrderSpots.Add(i);
         }
      }

      ItemSmoothingValue = ItemSmoothingSlider.Initialize("Slider_Item_Smoothing", ConfigManager.C_ITEM_SMOOTHING_DEFAULT, true, false);

      _instance = this;
   }

   void Start() {
      initItemSelectionWindow();
      SetAutoScaleWindow(MainWindowPanel, 70, 1900);
      ItemPrototype.SetActive(false);
   }

   private void initItemSelectionWindow() {
      GetComponent<CanvasGroup>().alpha   = 0f;
      DisableWindow();

      RectTransform rt = (RectTransform) transform;
      rt.SetLeft(0f);
      rt.SetRight(0f);

      orderValue = 0;
   }

   /// <summary>
   /// Searches upward from the clamped base to 30, then downward from the base to -30, skipping 0
   /// and taken slots. Example: base 28 with 28, 29 and 30 taken fails upward and returns 27 on the
   /// way down. A return of 0 means no free slot is left.
   /// </summary>
   private int findFirstFreeSpotStartingAt(int baseOrder) {
      baseOrder = baseOrder.ClampBetween(MAX_ORDER, 30);
      for (int i = baseOrder; i <= 30; i++) {
         if (i != 0 && !TakenSpots.ContainsKey(i)) {return i;}
      }

      for (int i = baseOrder; i >= MAX_ORDER; i--) {
         if (i != 0 && !TakenSpots.ContainsKey(i)) {return i;}
      }

      return 0;
   }

   /// <summary>
   /// Besides hiding the window, this blocks the spawn button until enableWindow runs again.
   /// </summary>
   public void DisableWindow() {
      ItemWindow.TurnOff();
      allowSpawnButtonClick = false;
      SetWindowScalingActive(false);
   }

   private void SetSliderStateByName(string sliderName, bool setTo) {
      if (sliderName == "ItemOrder") {
         draggingSliderItemOrder        = setTo;
         return;
      }

      Debug.Log($"[ItemSystem] Slider ID unknown: {sliderName}");
   }

   public void SliderDragStarted(string sliderName) {
      SetSliderStateByName(sliderName, true);
   }

   public void SliderDragEnded(string sliderName) {
      SetSliderStateByName(sliderName, false);
   }

   /// <summary>
   /// Resets the toggles and smoothing slider to defaults for the newly selected item. The censor
   /// toggle is blocked for Live2D items and the FPS field is blocked for static ones. The slot is
   /// picked after a short delay by setOrderDelayed.
   /// </summary>
   private void enableWindow() {
      ItemWindow.TurnOn();
      SetWindowScalingActive(true);

      PinToModelToggle.TurnOn();
      CensorToggle.TurnOff();
      FlipToggle.TurnOff();

      ItemSmoothingSlider.SetValueManual(0);

      CensorToggleClickBlocker.SetActive(currentItem.AssetType == ItemAssetType.Live2D);
      FPSClickBlocker.SetActive(!currentItem.IsAnimated);
      // Static items get an FPS of 0, which ApplyFPS stores and displays as 0.00.
      string FPSToApply = currentItem.IsAnimated ? $"{currentItem.FPS}" : $"{0d}";
      ApplyFPS(FPSToApply);

      ConfigureLive2DItemButtonGameObject.SetActive(true);

      allowSpawnButtonClick = true;

      Invoke(nameof(setOrderDelayed), 0.02f);
   }

   /// <summary>
   /// Starts the search at 0, so slot 1 is chosen when free. The slider, its text and
   /// currentItem.Order are then synced to that slot.
   /// </summary>
   private void setOrderDelayed() {
      orderValue = findFirstFreeSpotStartingAt(0);

      Debug.Log($"{ItemController.LOG} First free spot for item is at position {orderValue}.");

      LeanSliderExtensions.SetValueTo2(sliderItemOrder, barItemOrder, textItemOrder, ref orderValue, orderValue, MAX_ORDER, true);
      currentItem.Order = orderValue;
   }

   /// <summary>
   /// Parses with en-US rules so that "." is the decimal separator. The value is rounded to one
   /// decimal and clamped to 0..60: "75.46" becomes 75.5 and is capped at 60, while "12.34" becomes
   /// 12.3 and shows as "12.30". If parsing fails, the previous FPS is kept but still written back
   /// to the field and to PlayerPrefs under a key built from the item name.
   /// </summary>
   public void ApplyFPS(string FPSInput) {
      if (double.TryParse(FPSInput, NumberStyles.Any, new CultureInfo("en-US"), out double FPSToApply)) {
         FPSToApply = Math.Round(FPSToApply, 1);
         if (FPSToApply <= 0d) {
            FPSToApply = 0d;
         } else if (FPSToApply >= 60d) {
            FPSToApply = 60d;
         }

         currentItem.FPS = FPSToApply;
      }

      string FPSString = $"{currentItem.FPS:0.00}";
      FPSInputField.text = FPSString;
      FPSInputField.GetComponent<TextMeshProUGUI>().text = FPSString;

      PlayerPrefs.SetFloat(ConfigManager.C_FPS_ITEM_PREFIX+currentItem.ItemName, (float)currentItem.FPS);
   }

   /// <summary>
   /// Two paths. Without quickAdd, it only loads the item into the window. With quickAdd, it closes
   /// any open window, picks an order, reserves it and spawns right away without any user input. On
   /// smartphones, Live2D items are refused before any state changes.
   /// </summary>
   public void ConfigureItem(ItemMetadata selectedItem, bool quickAdd = false, bool detailedLog = true) {
      if (detailedLog) {Debug.Log($"[ItemSystem] Trying to configure item \"{selectedItem.ItemName}\"");}
      if (PlatformHelper.IsSmartphone && selectedItem.AssetType == ItemAssetType.Live2D) {
         Debug.LogError("[ItemSystem] Live2D Items are not currently supported on mobile.");
         return;
      }

      currentItem = selectedItem;

      ItemNameText.text = currentItem.ItemName;

      if (quickAdd) {
         if (currentlyInitializingItem && detailedLog) {
            Debug.LogError("[ItemSystem] Currently initializing an item. Wait a bit and try again.");
            return;
         }

         bool isVNetObject = selectedItem.IsAnyVNet();

         if (ItemWindow.On) {
            DisableWindow();
            SceneItemController.ShowItemLoadWindow();
         }

         // VNet items keep their given order and VNet models take the model slot 0. Other items
         // take the first free slot at or after their requested order, searching downward if none
         // is free above.
         if (selectedItem.IsVNetItem) {
            orderValue = selectedItem.Order;
         } else if (selectedItem.IsVNetModel) {
            orderValue = 0;
         } else {
            orderValue = findFirstFreeSpotStartingAt(selectedItem.Order);
         }

         // Order of 0 is normal for VNet model, but not for items! So check for any VNet separately.
         if (orderValue != 0 || isVNetObject) {
            currentItem.Order = orderValue;
            if (!isVNetObject) {
               // The slot is reserved before spawning, so the callback from a quick-added item
               // does not add it a second time. ItemAdded skips the Add for quick-added items for
               // this reason.
               TakenSpots.Add(currentItem.Order, currentItem.ItemName);
            }

            if (!SpawnItem(detailedLog) && !isVNetObject) {
               // Only needed for items, the model gets registered in ItemAdded once the spawn was successful.
               TakenSpots.Remove(currentItem.Order);
            }
         } else {
            // Reached only for non-VNet items when findFirstFreeSpotStartingAt returned 0, meaning
            // all 60 slots are taken.
            Debug.LogError("[ItemSystem] Could not spawn item because scene is full. Delete an item from the scene before adding another one.");
         }
      } else {
         enableWindow();
      }
   }

   /// <summary>
   /// True while at least one of the 60 slots is unoccupied.
   /// </summary>
   public bool HasFreeOrderSpotInScene() {
      return findFirstFreeSpotStartingAt(0) != 0;
   }

   /// <summary>
   /// Runs only while the window is open. Each frame it sets the order controls to one of three
   /// states: model slot (0), slot held by another item (its name is shown), or free. Only the free
   /// state lets the user confirm or configure.
   /// </summary>
   void Update() {
      if (!ItemWindow.On) {return;}

      UpdateScale();

      if (orderValue == 0) {
         OrderDot                            .SetDot(ColorDot.ColorDotState.Hidden);
         OrderSelectButtonImage              .color = Colors.Color.BlueButtonInactive;
         ConfigureLive2DItemButtonImage      .color = Colors.Color.BlueButtonInactive;
         OrderSelectButton                   .interactable = false;
         ConfigureLive2DItemButton           .interactable = false;
         CurrentlySelectedOrderStateText     .text = L.GetString("item_order_model");
         OrderSliderImage                    .color = Colors.Color.BlueButtonRed;
         ModelOrderSelectedOverlay.alpha = 1f;
      } else if (TakenSpots.ContainsKey(orderValue)) {
         OrderDot                            .SetDot(ColorDot.ColorDotState.Blocked);
         OrderSelectButtonImage              .color = Colors.Color.BlueButtonInactive;
         ConfigureLive2DItemButtonImage      .color = Colors.Color.BlueButtonInactive;
         OrderSliderImage                    .color = Colors.Color.BlueButtonRed;
         OrderSelectButton                   .interactable = false;
         ConfigureLive2DItemButton           .interactable = false;
         CurrentlySelectedOrderStateText     .text = string.Format(L.GetString("item_order_other_item"), TakenSpots[orderValue]);
         ModelOrderSelectedOverlay.alpha = 0f;
      } else {
         OrderDot                            .SetDot(ColorDot.ColorDotState.Active);
         OrderSelectButtonImage              .color = Colors.Color.BlueButtonActive;
         ConfigureLive2DItemButtonImage      .color = Colors.Color.BlueButtonActive;
         OrderSliderImage                    .color = Colors.Color.BlueButtonActive;
         OrderSelectButton                   .interactable = true;
         ConfigureLive2DItemButton           .interactable = true;
         CurrentlySelectedOrderStateText     .text = L.GetString("item_order_all_ok");
         ModelOrderSelectedOverlay.alpha = 0f;
      }

      // Negative orders are passed to Map with the ranges -30..-1 and 0..0.33, positive ones with
      // 1..30 and 0.6..1. Order 0 stays 0; the result drives the slider colour animation.
      float colourPos = orderValue;

      if (orderValue < 0) {
         colourPos = colourPos.Map(-30f, -1f, 0f, 0.33f);
      } else if (orderValue > 0) {
         colourPos = colourPos.Map(1f, 30f, 0.6f, 1f);
      }

      OrderSliderAnimator.SetFloat("order", colourPos);

      UpdateSliders();
   }

   private void UpdateSliders() {
      // Drag state comes from SliderDragStarted/Ended. While the drag is active, the slider
      // position is read back into orderValue and currentItem.Order each frame.
      if (draggingSliderItemOrder) {
         sliderItemOrder.UpdateValueBySliderPos(barItemOrder, textItemOrder, ref orderValue, MAX_ORDER, true);
         currentItem.Order = orderValue;
      }
   }

   public void SpawnItemButtonClicked() {
      if (allowSpawnButtonClick) {
         allowSpawnButtonClick = false;
         SpawnItem();
      } else {
         Debug.LogWarning("[ItemSystem] Prevented item system double-spawn.");
      }
   }

   /// <summary>
   /// Clones the hidden prototype under the same parent and hands it the current metadata, then
   /// initializes it. A saved position is applied with z forced to 100. Returns false and destroys
   /// the clone if Initialize or the placement throws; the caller then releases any reserved slot.
   /// </summary>
   public bool SpawnItem(bool detailedLog = true) {
      string animationFPS = currentItem.IsAnimated ? $" (animated, {currentItem.FPS} FPS)" : "";
      if (detailedLog) {Debug.Log($"{ItemController.LOG} Spawning item \"{currentItem.ItemName}\" at order {currentItem.Order}{animationFPS}.");}

      GameObject newItem = Instantiate(ItemPrototype, ItemPrototype.transform.parent);
      newItem.name       = $"Item_{itemCounter++}";

      SceneItem itemScript = newItem.GetComponentInChildren<SceneItem>();
      itemScript.ItemInfo = currentItem;

      if (!itemScript.ItemInfo.QuickAdded) {
         // Quick added items don't use ItemConfigWindow. The SceneItems call ItemAdded by themselves (meaning the item registers itself).
         currentlyInitializingItem      = true;
      }

      itemScript.ItemInfo.ItemObjectInScene = newItem;

      try {
         itemScript.Initialize(detailedLog);
         if (itemScript.ItemInfo.ShouldSetPosition) {
            Vector3 itemPos = itemScript.ItemInfo.Position;
            itemPos.z = 100;
            itemScript.ForceSetPositionRotationScaleImmediate(itemPos, itemScript.ItemInfo.Rotation, itemScript.ItemInfo.Size);
         }

         // Lock into place as default spawn animation!
         itemScript.GetComponent<Animator>().SetBool("fromHotkey", itemScript.ItemInfo.FromHotkey || itemScript.ItemInfo.FromAPI || itemScript.ItemInfo.IsVNetItem || itemScript.ItemInfo.IsVNetModel);
      } catch (Exception e) {
         string message = e != null && e.Message.IsNotNullOrEmpty() ? e.Message : "Unknown";

         Debug.LogError($"[ItemSystem] Failed to initialize item \"{itemScript.ItemInfo.ItemName}\". Reason: {message} \n\n{e.StackTrace}");
         currentlyInitializingItem      = false;
         Destroy(newItem);
         return false;
      }

      return true;
   }

   /// <summary>
   /// For a model, the loaded Live2D content at that file path is unloaded before spawning again.
   /// The UUID is read before SpawnItem so the reported item can be matched to this spawn.
   /// </summary>
   public void ConfigureLive2DItemButtonClicked() {
      if (allowSpawnButtonClick) {
         allowSpawnButtonClick = false;

         // Unload old contents. But only unload, if we are switching out a live model, because otherwise the model
         // backing this config window is not unloaded.
         if (currentItem.IsModel) {
            SceneItemController.UnloadLive2DItems(currentItem.ItemFileNameWithFullPath);
         }

         string itemInstanceUUID = currentItem.ItemInstanceUUID;

         SpawnItem();

         // If the spawned item is a live item, then show its config after the first frame (because Live2D items take several frames to load).
         // It is important that we check the UUID of the item. Otherwise, we might open the config for an item spawned
         // by a different user!
         //
         // We can't use GetUserName() anymore because the item was split into config and content part.
         // (You wouldn't be allowed to configure items you didn't spawn yourself).
         // So for me, the UUID here is acceptable.
         if (lastLoadedItem != null && lastLoadedItem.ItemInfo != null && lastLoadedItem.ItemInfo.ItemInstanceUUID.EQ(itemInstanceUUID)) {
            itemToLoadConfigFor = lastLoadedItem;
            Invoke(nameof(showItemConfigDelayed), 0.16f);
         }

         lastLoadedItem = null;
      } else {
         Debug.LogWarning("[ItemSystem] Prevented item system double-spawn.");
      }
   }

   /// <summary>
   /// Opens the pin settings for the matched item, then drops the reference.
   /// </summary>
   private void showItemConfigDelayed() {
      SingletonMonoBehaviour<ItemPinSettings>.Instance().ShowConfigForItem(itemToLoadConfigFor);
      itemToLoadConfigFor = null;
   }

   /// <summary>
   /// VNet objects are ignored here, so their orders never enter TakenSpots. Added records the slot
   /// and clears the initializing flag. Removed frees the slot whatever way it was added.
   /// </summary>
   public void ItemAdded(SceneItem item, ItemController.ItemAction action) {
      if (item.IsAnyVNet()) {return;}

      if (action == ItemController.ItemAction.Added) {
         if (!item.ItemInfo.QuickAdded) {
            // Quick added items spawn their content after their config is done.
            TakenSpots.Add(item.ItemInfo.Order, item.ItemInfo.ItemName);
         }
         lastLoadedItem = item;
         currentlyInitializingItem = false;
      } else if (action == ItemController.ItemAction.Removed) {
         TakenSpots.Remove(item.ItemInfo.Order);
      }
   }

   /// <summary>
   /// Only the percentage is stored; the integer slider value is not used.
   /// </summary>
   public void ItemSmoothingValueChanged(string sliderName, int newValue, float percentage) {
      if (currentItem != null) {
         currentItem.Smoothing = percentage;
      }
   }

   public void ToggleItemTrackingModel(bool tracking) {
      currentItem.TrackingModel = tracking;
   }

   public void ToggleCensor(bool censor) {
      currentItem.IsCensored = censor;
   }

   public void ToggleFlip(bool flip) {
      currentItem.IsFlipped = flip;
   }

   public static int GetMaxItemCount() {
      // |-30 * 2| = 60, which matches the count of orders from -30 to 30 without 0.
      return Math.Abs(MAX_ORDER *  2); // Double that, giving us upper and lower limit.
   }

   public static int GetMaxItemOrderInclusive() {
      return Math.Abs(MAX_ORDER);
   }

   public static List<int> GetTakenSpots() {
      return TakenSpots.Keys.ToList();
   }

   /// <summary>
   /// Valid orders minus occupied ones, returned as a new list.
   /// </summary>
   public static List<int> GetAvailableSpots() {
      return allOrderSpots.Except(GetTakenSpots()).ToList();
   }

   public static bool IsValidOrder(int order) {
      return order != 0 && order >= MAX_ORDER && order <= 30;
   }

   public static bool IsValidAndAvailableOrder(int order) {
      return IsValidOrder(order) && !TakenSpots.Keys.Contains(order);
   }

   /// <summary>
   /// Moves the item name held at removed to added, overwriting any name already at added. Returns
   /// false and changes nothing if removed was not occupied.
   /// </summary>
   public static bool OrderSwitched(int removed, int added) {
      if (TakenSpots.TryGetValue(removed, out string value)) {
         TakenSpots.Remove(removed);
         if (TakenSpots.ContainsKey(added)) {
            TakenSpots[added] = value;
         } else {
            TakenSpots.Add(added, value);
         }
         return true;
      }
      return false;
   }
}
