/*
 * Shows and hides a ring of on-screen buttons through an animator, and keeps their lock icons and
 * tooltips in step with the model and item lock state. ShowCircleButtons acts only when no listed
 * window, cooldown or tagged UI element is in the way. HideCircleButtons starts the hide animation
 * and deactivates the button objects three seconds later, unless they were shown again in between.
 * Timed Invoke calls drive the desktop auto-hide, the right-click cooldown and the short block
 * after other UI clicks. Each of these timers is cancelled before it is rescheduled, so only one
 * of each is pending.
 */
using System;
using System.Collections.Generic;
using Lean.Gui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CircleButtonController : MonoBehaviour
{
	public Animator CircleButtonAnimator;

	/// <summary>
	/// Set true only by ShowCircleButtons and false only by HideCircleButtons; the delayed disable,
	/// the auto-hide and the icon sync all read it.
	/// </summary>
	private bool circleButtonsShown = false;

	public UnityEvent CircleButtonShownEvent;

	public TransformController ModelTransformController;

	public ItemController ItemManager;

	public SimpleTooltip ModelLockTooltip;

	public SimpleTooltip ItemLockTooltip;

	public RawImage LockModelImage;

	public RawImage LockItemImage;

	public Texture LockedLockTexture;

	public Texture UnlockedLockTexture;

	public SceneCleaner SceneCleaningManager;

	/// <summary>
	/// Cleared for 0.2 s by OnScreenButtonHotkeyOrOtherUIButtonWasClicked, so a click on another
	/// control does not also open the buttons.
	/// </summary>
	private bool showingCircleButtonsAllowed = true;

	public List<GameObject> AllCircleButtons;

	/// <summary>
	/// Desktop only: the seconds between showing and the auto-hide. Each show restarts this
	/// countdown and any circle button click cancels it.
	/// </summary>
	private static readonly float AUTO_HIDE_CIRCLE_BUTTONS_SECS = 8.61f;

	private bool showInitially = true;

	private const string CIRCLE_BUTTON_CLICK_BLOCK_TAG = "CircleButtonClickBlocking";

	/// <summary>
	/// Set on a desktop right mouse press and cleared 0.15 s later by rightClickCooldownOver; while
	/// it is set, ShowCircleButtons does nothing.
	/// </summary>
	private bool rightClickedRecently = false;

	public void Start()
	{
		// When the setting is off, the buttons start hidden, and HideCircleButtons also schedules
		// their deactivation after three seconds.
		showInitially = ConfigManager.GetBool(ConfigManager.C_SHOW_CONTROLS_WHEN_LOADING_MODEL, defaultValue: true);
		if (!showInitially)
		{
			HideCircleButtons();
		}
		if (PlatformHelper.SupportsTooltips)
		{
			// The tooltips get their text from these methods, which read the lock state at the
			// time they are called.
			ModelLockTooltip?.SetTooltipDataSource(tooltipUpdate_ModelLock);
			ItemLockTooltip?.SetTooltipDataSource(tooltipUpdate_ItemLock);
		}
		CircleButtonAnimator.SetBool("ShowInitially", showInitially);
	}

	public void ShowCircleButtons()
	{
		// Every condition must hold, otherwise the call is ignored without changing any state. The
		// conditions are no active cooldown, none of the listed windows open or busy, and, on
		// desktop, the pointer not over an element tagged CircleButtonClickBlocking.
		if (showingCircleButtonsAllowed && !rightClickedRecently && !ConfigWindowController.IsConfigWindowVisible() && !ItemSelectionWindow.Instance().IsOpen() && !TextInputRequest.Instance().IsOpen() && !SingletonMonoBehaviour<QuickInput>.Instance().IsOpen() && LeanWindow.NoWindowActive(LeanWindowType.NonBlockingOnly) && !WorkshopHelper.WorkshopActive() && !MultiplayerSetupWindow.WindowActive() && MultiSelectionWindow.GetInstance().IsReady() && !ScreenshotConfigWindow.IsOpen() && !ScreenshotPreviewWindow.IsOpen() && !mouseOverBlockingUIElement())
		{
			circleButtonsShown = true;
			CircleButtonAnimator.SetBool("Show", value: true);
			CircleButtonShownEvent.Invoke();
			if (PlatformHelper.IsDesktop)
			{
				// Cancelling first keeps a single pending auto-hide, so showing again restarts the
				// full 8.61 s countdown.
				CancelInvoke("autoHideCircleButtonsAfterXSeconds");
				Invoke("autoHideCircleButtonsAfterXSeconds", CircleButtonController.AUTO_HIDE_CIRCLE_BUTTONS_SECS);
			}
			// Reactivates the button objects, which an earlier hide may have deactivated.
			setCircleButtonsEnabled(enableButtons: true);
		}
	}

	private bool mouseOverBlockingUIElement()
	{
		if (!PlatformHelper.IsDesktop)
		{
			return false;
		}
		// Always false off desktop, so touch input is never blocked by tagged elements.
		return MouseHelper.IsHoveringElementWithTag("CircleButtonClickBlocking");
	}

	private bool IsPointerOverUIElement(string tagToCheck, List<RaycastResult> eventSystemRaysastResults)
	{
		int i = 0;
		for (int count = eventSystemRaysastResults.Count; i < count; i++)
		{
			if (eventSystemRaysastResults[i].gameObject.tag.Equals(tagToCheck))
			{
				return true;
			}
		}
		return false;
	}

	private static List<RaycastResult> getEventSystemRaycastResults()
	{
		PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
		pointerEventData.position = Input.mousePosition;
		List<RaycastResult> raycastResults = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointerEventData, raycastResults);
		return raycastResults;
	}

	public void HideCircleButtons()
	{
		circleButtonsShown = false;
		CircleButtonAnimator.SetBool("Show", value: false);
		CancelInvoke("autoHideCircleButtonsAfterXSeconds");
		// Deactivation waits three seconds after the hide animation starts;
		// disableCircleButtonsDelayed skips it if the buttons were shown again meanwhile.
		Invoke("disableCircleButtonsDelayed", 3f);
	}

	private void autoHideCircleButtonsAfterXSeconds()
	{
		// While the config window or workshop is active, the buttons are left up. This timer does
		// not retry, so they stay shown until something else hides them.
		if (PlatformHelper.IsDesktop && circleButtonsShown && !ConfigWindowController.IsConfigWindowVisible() && !WorkshopHelper.WorkshopActive())
		{
			HideCircleButtons();
		}
	}

	public void AnyCircleButtonClicked()
	{
		// Stops only the auto-hide; the buttons stay shown until HideCircleButtons is called.
		CancelInvoke("autoHideCircleButtonsAfterXSeconds");
	}

	public bool GetCircleButtonsShown()
	{
		return circleButtonsShown;
	}

	public void OnScreenButtonHotkeyOrOtherUIButtonWasClicked()
	{
		showingCircleButtonsAllowed = false;
		CancelInvoke("allowShowingCircleButtonsNow");
		Invoke("allowShowingCircleButtonsNow", 0.2f);
	}

	private void allowShowingCircleButtonsNow()
	{
		showingCircleButtonsAllowed = true;
	}

	private void Update()
	{
		// Each desktop right press restarts the 0.15 s window in which ShowCircleButtons is
		// ignored.
		if (PlatformHelper.IsDesktop && Input.GetMouseButtonDown(1))
		{
			rightClickedRecently = true;
			CancelInvoke("rightClickCooldownOver");
			Invoke("rightClickCooldownOver", 0.15f);
		}
		if (circleButtonsShown)
		{
			// The icon counts as locked only when its texture is exactly LockedLockTexture; on a
			// mismatch the texture is swapped. Example: the model is locked but the icon shows
			// UnlockedLockTexture. Then modelIconLocked is false, the two differ, and the icon
			// becomes LockedLockTexture.
			bool modelLocked = ModelTransformController.ModelMovementLocked();
			bool itemsLocked = ItemManager.GetAllItemsLockState();
			bool modelIconLocked = LockModelImage.texture == LockedLockTexture;
			bool itemIconLocked = LockItemImage.texture == LockedLockTexture;
			if (modelLocked != modelIconLocked)
			{
				LockModelImage.texture = (modelIconLocked ? UnlockedLockTexture : LockedLockTexture);
			}
			if (itemsLocked != itemIconLocked)
			{
				LockItemImage.texture = (itemIconLocked ? UnlockedLockTexture : LockedLockTexture);
			}
		}
	}

	private void rightClickCooldownOver()
	{
		rightClickedRecently = false;
	}

	private string tooltipUpdate_ModelLock()
	{
		if (!ModelTransformController.ModelMovementLocked())
		{
			return L.GetString("tt_lock_model_a");
		}
		return L.GetString("tt_lock_model_b");
	}

	private string tooltipUpdate_ItemLock()
	{
		// Builds a heading chosen by whether all items are locked, then a blank line, then the
		// locked and unlocked counts filled into tt_lock_item_c.
		var (lockedCount, unlockedCount, totalCount, allItemsLocked) = ItemManager.GetLockedUnlockedCount();
		return (allItemsLocked ? L.GetString("tt_lock_item_b") : L.GetString("tt_lock_item_a")) + "\n\n" + string.Format(L.GetString("tt_lock_item_c"), StringHelper.EmphasisNonBold(lockedCount), StringHelper.EmphasisNonBold(unlockedCount));
	}

	private void disableCircleButtonsDelayed()
	{
		// Guards against a show that happened during the three-second wait.
		if (!circleButtonsShown)
		{
			setCircleButtonsEnabled(enableButtons: false);
		}
	}

	private void setCircleButtonsEnabled(bool enableButtons)
	{
		// Null entries are skipped. Disabling deactivates every other entry. Enabling activates
		// each one unless its trimmed tag equals the SceneCleaner tag for the current platform.
		// Example: on desktop, a button tagged with deactivateOnDesktopTag stays inactive, while
		// untagged buttons become active.
		foreach (GameObject circleButton in AllCircleButtons)
		{
			if (!(circleButton == null))
			{
				if (!enableButtons)
				{
					circleButton.SetActive(value: false);
					continue;
				}
				bool active = true;
				string buttonTag = ((circleButton.tag == null) ? string.Empty : circleButton.tag.Trim());
				if (buttonTag.IsNullOrEmptyOrWhitespace())
				{
					active = true;
				}
				else if (PlatformHelper.IsDesktop && SceneCleaningManager.deactivateOnDesktopTag != null && SceneCleaningManager.deactivateOnDesktopTag.EQ(buttonTag))
				{
					active = false;
				}
				else if (PlatformHelper.IsSmartphone && SceneCleaningManager.deactivateOnSmartphoneTag != null && SceneCleaningManager.deactivateOnSmartphoneTag.EQ(buttonTag))
				{
					active = false;
				}
				circleButton.SetActive(active);
			}
		}
	}
}
