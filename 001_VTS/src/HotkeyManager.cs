/*
 * Routes hotkey triggers from raw key events, external controllers, gestures and API requests to
 * actions on the loaded main model, Live2D item models, scene items and app features. Key events
 * keep pressedKeys current and queue fully pressed combos into activeHotkeys, which the next
 * Update hands to ExecuteHotkey; API requests wait in a queue that Update drains one event per
 * frame. ExecuteHotkey dispatches on the hotkey's action type, applies the change, registers timed
 * or key-up deactivation, and reports a HotkeyEventExecutionResult through
 * hotkeyExecutionResultEvent. Update also counts down timed deactivations and per-hotkey frame
 * cooldowns. ModelLoaded and SceneItemChanged rebuild the hotkeys list as the main model and
 * Live2D items come and go.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Lean.Gui;
using Live2D.Cubism.Core;
using UnityRawInput;

/// <summary>
/// A scene component whose collaborators are wired in the inspector. Other systems feed it through
/// its public methods: ModelLoaded and SceneItemChanged supply models, ScheduleForExecution
/// supplies API requests, and the foreground, controller and macOS background handlers supply key
/// input.
/// </summary>
public class HotkeyManager : MonoBehaviour {
	public const string DEBUG_TAG = "HotkeyManager";

	/// <summary>
	/// SendHotkeyResultEvent invokes this, on desktop only, once for each reported outcome of an
	/// execution attempt. The first argument is null when the trigger did not come from the API.
	/// </summary>
	[SerializeField]
	public HotkeyExecutionResultEvent hotkeyExecutionResultEvent = new HotkeyExecutionResultEvent();

	[Serializable]
	public class HotkeyExecutionResultEvent : UnityEvent<APITriggeredHotkeyEvent, HotkeyEntry, HotkeyManager.HotkeyEventExecutionResult, bool> {}

	/// <summary>
	/// The numbers are set explicitly. The ExecutedBut codes mean the hotkey was found and
	/// dispatched, but its stored data or the current app state kept the action from taking effect.
	/// The Failed codes mean dispatch never started or the action itself failed.
	/// </summary>
	public enum HotkeyEventExecutionResult {
		OK = 0,
		FailedNoModelLoaded = 1,
		FailedHotkeyIDNotFound = 2,
		FailedCooldownNotOver = 3,
		FailedLive2DItemNotFound = 4,
		FailedLive2DItemDoeNotSupportHotkeyType = 5,
		ExecutedButHotkeyInvalid = 6,
		ExecutedButBadState = 7,
		FailedReasonUnknown = 8,
	}

	/// <summary>
	/// Set via inspector.
	/// Enables debug key printing for the hotkey system.
	/// </summary>
	public bool debugKeys;

	/// <summary>
	/// This is the live list that keyboard and controller input can trigger. ModelLoaded adds
	/// main-model entries, SceneItemChanged adds item entries, and AddHotkey adds others.
	/// getKeysToCheck and CheckForActivatedHotkeys read entry.Hotkey without a null check, so every
	/// entry placed here needs its Hotkey built, for example by CreateHotkeyFromHotkeyEntryJSON.
	/// </summary>
	[SerializeField]
	public List<HotkeyEntry> hotkeys = new List<HotkeyEntry>();

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public TobiiController tobiiTracker;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public VTubeStudioNetworkServer server;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public IPhoneUSBClient usb;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public TransformController transformController;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public VTubeStudioModelLoader vtsModelLoader;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ConfigTab_Hotkeys hotkeyTab;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ModelVolumeConfig modelVolumeConfig;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public MacOSBackgroundKeyManager macOSBackgroundKeyManager;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public BackgroundLoader backgroundLoader;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public MicrophoneConfigItem microphoneConfig;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ModelMetaDataItem modelMetaDataItem;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ItemController itemController;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public WebcamTrackingConfigItem calibWebcam;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public Mocap4FaceCalibration calibMocap4Face;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ARKitCalibration calibARKit;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public ScreenColorOverlay colorOverlay;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public LeanToggle WifiConnectToggle;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public LeanToggle USBConnectToggle;

	/// <summary>
	/// Set via inspector.
	/// </summary>
	public WorkshopRandomItemLoader randomItemLoader;

	/// <summary>
	/// ScheduleForExecution fills this queue and Update takes at most one event from it per frame.
	/// A burst of five API requests therefore runs over five consecutive frames.
	/// </summary>
	private Queue<APITriggeredHotkeyEvent> apiScheduledHotkeyEvents = new Queue<APITriggeredHotkeyEvent>();
	/// <summary>
	/// CheckForActivatedHotkeys fills this list when a combo becomes complete. The next Update
	/// executes the entries and then empties the list.
	/// </summary>
	private List<HotkeyEntry> activeHotkeys;
	/// <summary>
	/// Holds entries whose TimeLeftToDeactivation Update counts down in seconds. These are
	/// expressions, VFX presets and item scenes started with DeactivateAfterSeconds. Entries leave
	/// the set when the timer reaches zero, when the expression is toggled off, when a VFX hotkey
	/// fires, or through CancelHotkeyDeactivationCountdown.
	/// </summary>
	private HashSet<HotkeyEntry> expressionAndEffectDeactivationAfterTimeList;
	/// <summary>
	/// Holds expression entries with DeactivateAfterKeyUp. CheckForDeactivatedHotkeys removes the
	/// expression and the entry once a trigger key of the combo is no longer held.
	/// </summary>
	private HashSet<HotkeyEntry> expressionsAndEffectsToDeactivateAfterKeyUp;
	/// <summary>
	/// Holds expression entries whose gesture has ended. Each CheckForDeactivatedHotkeys call
	/// processes the whole set and then clears it.
	/// </summary>
	private HashSet<HotkeyEntry> expressionsToDeactivateBecauseGestureNotDetectedAnymore;
	/// <summary>
	/// Lists the entries already executed in the current frame, so ExecuteHotkey can reject a
	/// second run of the same entry. Update clears it at the start of every frame.
	/// </summary>
	private List<HotkeyEntry> hotkeysExecutedInThisFrame = new List<HotkeyEntry>();
	/// <summary>
	/// The value -1 means no on-screen hotkey is pending. WriteLastOnScreenHotkey stores an ID, and
	/// ReadLastOnScreenHotkey returns it and resets the field to -1.
	/// </summary>
	private int lastPressedOnScreenHotkey = -1;
	/// <summary>
	/// Every value of RestrictedRawKey. getKeysToCheck polls all of them while a new combo is being
	/// recorded.
	/// </summary>
	public static readonly Array AvailableKeys = Enum.GetValues(typeof(RestrictedRawKey));

	/// <summary>
	/// Keys currently held, as RestrictedRawKey values. The key-down handlers add to it and the
	/// key-up handlers remove from it. CheckIfHotkeyTriggerKeyActive reads it to decide whether a
	/// combo is complete.
	/// </summary>
	private List<RestrictedRawKey> pressedKeys;
	/// <summary>
	/// ModelLoaded sets this field. While it is null, CheckForDeactivatedHotkeys and
	/// getHotkeyByIDOrName (for main-model lookups) return early, and the API path reports
	/// FailedNoModelLoaded.
	/// </summary>
	private VTubeStudioModel mainModel;

	/// <summary>
	/// When this is true, Unity KeyCode events passed to ForegroundKeyDown and ForegroundKeyUp are
	/// translated into raw keys and handled. When it is false, those calls only notify the macOS
	/// manager.
	/// </summary>
	private bool useForegroundHotkeys;

	/// <summary>
	/// While this is true, Update drops queued key hotkeys instead of running them, and
	/// getKeysToCheck polls every available key. HotkeyIsBeingRecorded clears it 0.2 s after
	/// recording stops.
	/// </summary>
	private bool recordingHotkey;

	/// <summary>
	/// Set to false when the tracker-toggle hotkey runs and back to true 0.5 s later. Presses in
	/// between are refused with ExecutedButBadState.
	/// </summary>
	bool toggleTrackerCooldownOver = true;

	/// <summary>
	/// Unity calls Start before the first Update, so the collections that Update and the key
	/// handlers use exist before any input arrives.
	/// </summary>
	private void Start() {
		pressedKeys = new List<RestrictedRawKey>();
		activeHotkeys = new List<HotkeyEntry>();
		expressionAndEffectDeactivationAfterTimeList = new HashSet<HotkeyEntry>();
		expressionsAndEffectsToDeactivateAfterKeyUp = new HashSet<HotkeyEntry>();
		expressionsToDeactivateBecauseGestureNotDetectedAnymore = new HashSet<HotkeyEntry>();
		
		// On Windows, RawKeyInput is started and delivers key events through OnKeyDown and
		// OnKeyUp. macOS and smartphones use foreground KeyCode events forwarded to
		// ForegroundKeyDown and ForegroundKeyUp. Desktop platforms that are neither Windows nor
		// macOS take neither branch.
		if (PlatformHelper.IsDesktop) {
			if (PlatformHelper.IsWindows) {
				RawKeyInput.Start();
			}
			else if (PlatformHelper.IsMac) {
				useForegroundHotkeys = true;
			}
		} else {
			useForegroundHotkeys = true;
		}

		// The handlers are subscribed on every platform and unsubscribed in OnApplicationQuit.
		RawKeyInput.OnKeyUp += HandleKeyUp;
		RawKeyInput.OnKeyDown += HandleKeyDown;
	}

	/// <summary>
	/// Runs in a fixed order each frame: poll input, reset the same-frame guard, run key-triggered
	/// hotkeys, run one API event, tick deactivation timers, and finally lower all cooldowns.
	/// Cooldowns are lowered last, so a cooldown of 3 set during this frame's input poll is already
	/// 2 when the next frame starts.
	/// </summary>
	private void Update() {
		RawKeyInput.UpdateMouseState();
		// The poll covers only the keys used by existing hotkeys, or every key while recording. On
		// smartphones and macOS the list is empty.
		RawKeyInput.UpdateKeyboardState(getKeysToCheck());

		hotkeysExecutedInThisFrame.Clear();

		if (activeHotkeys.Count > 0) {
			// While recording, the queued entries are still cleared below without running.
			// Pressing a combo in order to record it therefore does not fire an existing hotkey
			// that uses the same keys.
			if (!recordingHotkey) {
				foreach (HotkeyEntry activeHotkey in activeHotkeys) {
					ExecuteHotkey(activeHotkey, null, activeHotkey.Model);
				}
			}

			activeHotkeys.Clear();
		}

		//Execute API-triggered hotkey events
		if (apiScheduledHotkeyEvents.Count > 0) {
			// Only the oldest request is taken per frame. The rest stay queued for later frames.
			APITriggeredHotkeyEvent scheduledHotkeyEvent = apiScheduledHotkeyEvents.Dequeue();

			// The hotkey is looked up in the item model's hotkeys when the request targets an item
			// that exists. Otherwise it is looked up in the main model's hotkeys. Both lookups
			// match either the ID or the name.
			HotkeyEntry hotkey = getHotkeyByIDOrName(scheduledHotkeyEvent.hotkeyID, (scheduledHotkeyEvent.forItem && (scheduledHotkeyEvent.item != null)) ? scheduledHotkeyEvent.item.GetVTubeStudioModel() : null);

			// If the request named the hotkey by its name, the event is rewritten to carry the
			// real ID, so the result event reports the ID.
			if ((hotkey != null) && (hotkey.HotkeyID != null)) {
				scheduledHotkeyEvent.hotkeyID = hotkey.HotkeyID;
			}

			// With no main model, the failure is reported to the API client at this point.
			if (!ModelCurrentlyAcceptsHotkeyExecution()) {
				SendHotkeyResultEvent(scheduledHotkeyEvent, hotkey, HotkeyEventExecutionResult.FailedNoModelLoaded);
			}

			// A request aimed at an item that is missing, or that has no model, is rejected before
			// the hotkey lookup result is considered.
			if (scheduledHotkeyEvent.forItem && ((scheduledHotkeyEvent.item == null) || (scheduledHotkeyEvent.item.GetVTubeStudioModel() == null))) {
				//item doesn't exist
				SendHotkeyResultEvent(scheduledHotkeyEvent, hotkey, HotkeyEventExecutionResult.FailedLive2DItemNotFound);
			}
			else if (hotkey == null) {
				//Invalid hotkey ID
				SendHotkeyResultEvent(scheduledHotkeyEvent, hotkey, HotkeyEventExecutionResult.FailedHotkeyIDNotFound);
			}
			else if (hotkey.Hotkey.Cooldown >= 0) {
				//Hotkey cooldown not over
				SendHotkeyResultEvent(scheduledHotkeyEvent, hotkey, HotkeyEventExecutionResult.FailedCooldownNotOver);
			}
			else {
				// The model stays null for main-model hotkeys. ExecuteHotkey then falls back to
				// mainModel.
				VTubeStudioModel model = null;

				if (scheduledHotkeyEvent.forItem) {
					model = scheduledHotkeyEvent.item.GetVTubeStudioModel();
				}

				//all is good, can trigger the preexisting hotkey
				ExecuteHotkey(hotkey, scheduledHotkeyEvent, model);
			}
		}

		//Deactivate expressions if required
		foreach (HotkeyEntry hotkeyEntry in expressionAndEffectDeactivationAfterTimeList) {
			Hotkey hotkey = hotkeyEntry.Hotkey;

			VTubeStudioModel model = hotkeyEntry.Model;

			hotkey.TimeLeftToDeactivation -= Time.deltaTime;

			if (hotkeyEntry.Hotkey.TimeLeftToDeactivation <= 0) {
				// An expression is removed only if it is still active. An expression that was
				// already turned off some other way just has its entry dropped below.
				if (hotkey.Action.IsExp()) {
					//is an expression
					Live2DExpression exp;
					if (model.Expressions.TryGetValue(hotkey.File, out exp)) {
						if (exp.active) {
							//is active
							Logger.Log(DEBUG_TAG, "Auto-deactivating expression because countdown is done: \"" + exp.name + "\"");
							model.ExpressionMixer.RemoveExpression(exp);

							toggleableHotkeyTurnedOff(hotkeyEntry, model, hotkeyEntry.TriggeredByItemAction);
						}
					}
				}
				else if (hotkey.Action.IsPostProcessingEffectPreset()) {
					// The VFX preset is switched off only if it is still the active preset and no
					// window is open. The turn-off sound is sent in either case.
					bool isPresetActive = PostProcessingUICard.Instance().IsPresetActive(hotkey.File);

					bool noWindowActive = LeanWindow.NoWindowActive(LeanWindowType.Any);

					if (isPresetActive && noWindowActive) {
						// The fade time is clamped to the range 0–2 s, so a stored 3.5 becomes 2.
						PostProcessingConstants.FADE_TIME = MathExtensions.ClampBetween(hotkeyEntry.FadeSecondsAmount, 0f, 2f);

						PostProcessingUICard.Instance().SetValuesOnUI(false);
						PostProcessingUICard.Instance().PresetNoLongerActive();

						PostProcessingEffects.Instance().PostProcessingConfigUpdated();
					}

					toggleableHotkeyTurnedOff(hotkeyEntry, model, hotkeyEntry.TriggeredByItemAction);
				}
				else if (hotkey.Action.IsItemScene()) {
					toggleableHotkeyTurnedOff(hotkeyEntry, model, hotkeyEntry.TriggeredByItemAction);
				}
			}
		}

		// Finished entries are removed after the loop, because removing from a HashSet while
		// enumerating it with foreach throws. Expired entries are dropped whether or not their
		// deactivation actually ran.
		expressionAndEffectDeactivationAfterTimeList.RemoveWhere(h => h.Hotkey.TimeLeftToDeactivation <= 0f);

		//Reduce hotkey cooldowns
		foreach (HotkeyEntry hotkeyEntry in hotkeys) {
			if (hotkeyEntry.Hotkey != null) {
				hotkeyEntry.Hotkey.Cooldown--;
			}
		}
	}

	/// <summary>
	/// Builds the key list that RawKeyInput polls this frame. Smartphones and macOS get an empty
	/// list because their keys arrive through foreground events.
	/// </summary>
	private List<RawKey> getKeysToCheck() {
		List<RawKey> keys = new List<RawKey>();

		if (!(PlatformHelper.IsSmartphone || PlatformHelper.IsMac)) {
			if (recordingHotkey) {
				foreach (object key in AvailableKeys) {
					// The casts between RestrictedRawKey and RawKey rely on the two enums sharing
					// numeric values, which HandleKeyDown assumes as well.
					keys.Add((RawKey) key);
				}
			}
			else {
				foreach (HotkeyEntry hotkey in hotkeys) {
					// Unset triggers are 0 and are added as RawKey 0. Duplicate keys shared by
					// several hotkeys are not removed from the list.
					keys.Add((RawKey) hotkey.Hotkey.Trigger1);
					keys.Add((RawKey) hotkey.Hotkey.Trigger2);
					keys.Add((RawKey) hotkey.Hotkey.Trigger3);
				}
			}
		}

		return keys;
	}

	/// <summary>
	/// The handlers are unsubscribed before RawKeyInput is stopped on desktop.
	/// </summary>
	private void OnApplicationQuit() {
		RawKeyInput.OnKeyUp -= HandleKeyUp;
		RawKeyInput.OnKeyDown -= HandleKeyDown;
		
		if (PlatformHelper.IsDesktop) {
			RawKeyInput.Stop();
		}
	}

	/// <summary>
	/// Manually execute a hotkey.
	/// </summary>
	/// <param name="hotkeyEntry"></param>
	/// <param name="triggeredEvent"></param>
	/// <param name="overrideModel"></param>
	public void ExecuteHotkey(HotkeyEntry hotkeyEntry, APITriggeredHotkeyEvent triggeredEvent = null, VTubeStudioModel overrideModel = null) {
		// ExecuteHotkey passes through several guard checks before dispatching on the action type.
		// Every path through the method either reports a result through SendHotkeyResultEvent or
		// only logs.
		Hotkey hotkey = hotkeyEntry.Hotkey;

		// An entry can reach this method twice in one frame, from the key queue and from the API
		// queue. The second call is rejected and reported as FailedCooldownNotOver.
		if (hotkeysExecutedInThisFrame.Contains(hotkeyEntry)) {
			Logger.LogWarning(DEBUG_TAG, "Tried to execute the same hotkey twice in the same frame: \"" + hotkey.HotkeyName + "\". Ignoring.");
			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.FailedCooldownNotOver);
			return;
		}

		// While the multiplayer setup window is open, no hotkey of any type runs.
		if (MultiplayerSetupWindow.WindowActive()) {
			Logger.LogWarning(DEBUG_TAG, "Cannot execute hotkeys while certain windows are open.");
			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.FailedReasonUnknown);
			return;
		}

		// The entry is marked as executed before the item-type check below, so a rejected item
		// attempt still blocks further attempts in this frame.
		hotkeysExecutedInThisFrame.Add(hotkeyEntry);

		VTubeStudioModel model = mainModel;

		bool isItem = false;

		// Passing null, or the main model itself, keeps the main model. Any other model is treated
		// as a Live2D item and limits which action types are allowed.
		if ((overrideModel != null) && (overrideModel != mainModel)) {
			isItem = true;
			model = overrideModel;

			//Check if hotkey type is allowed
			if (!hotkey.Action.IsSupportedByLive2DItems()) {
				Logger.Log(DEBUG_TAG, $"Tried to trigger unsupported hotkey type in Live2D Item: {hotkey.Action}");
				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.FailedLive2DItemDoeNotSupportHotkeyType);
				return;
			}
		}

		// The sound for a non-toggleable action is requested before the validity checks below. It
		// plays even if the action later fails.
		anyHotkeyTriggered(hotkeyEntry, model, isItem);

		string logEintrag = isItem ? "(Live2D Item)" : "(Main Model)";

		// The item flag is stored on the entry. ModelLoaded uses it to decide whether the entry's
		// timers, key-up entries and sounds survive a main-model change.
		hotkeyEntry.TriggeredByItemAction = isItem;

		string hotkeyDescriptor = StringHelper.IsNullOrEmpty(hotkey.HotkeyName) ? "No hotkey name set" : "\"" + hotkey.HotkeyName + "\"";

		Logger.Log(DEBUG_TAG, $"Hotkey of type \"{hotkey.Action}\" triggered for model \"{model.ModelJSON.Name}\" {logEintrag}: {hotkeyDescriptor}.");

		// On desktop, a hotkey-triggered notification is also sent with the model's ID, name, and
		// the API and item flags.
		if (PlatformHelper.IsDesktop) {
			if (model != null && model.ModelJSON != null) {
				bool isAPI = (triggeredEvent != null);

				SingletonMonoBehaviour<Handler_HotkeyTriggeredEvent>.Instance().Trigger(hotkeyEntry, model.ModelJSON.ModelID, model.ModelJSON.Name, isAPI, isItem);
			}
		}

		// These action types need a File value, such as an expression, animation, scene, item
		// action or preset name. Without one they are reported as invalid before any type-specific
		// code runs.
		if ((hotkey.Action.IsExp() || hotkey.Action.IsOneShotAnimation() || hotkey.Action.IsItemScene() || hotkey.Action.IsLive2DItemAction() || hotkey.Action.IsPostProcessingEffectPreset())
			&& StringHelper.IsNullOrEmpty(hotkey.File)) {
			Logger.LogWarning(DEBUG_TAG, "Hotkey has no file set. Ignoring.");

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
		}
		else if (hotkey.Action.IsPositionChange() && hotkey.Position == null) {
			Logger.LogWarning(DEBUG_TAG, "Hotkey has no position set.");

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
		}
		else if (WorkshopHelper.WorkshopActive()) {
			Logger.LogWarning(DEBUG_TAG, "Failed to trigger hotkey because VTube Studio is currently interacting with the Steam Workshop.");

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (!QuickInput.Instance().HotkeysAllowed()) {
			Logger.LogWarning(DEBUG_TAG, "Failed to trigger hotkey because text input request is currently active on the UI.");

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (hotkey.Action.IsAnyAnim()) {
			//is an animation trigger hotkey
			if (LeanWindow.NoWindowActive(LeanWindowType.NonBlockingOnly) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
				bool fileIsWhiteSpace = string.IsNullOrWhiteSpace(hotkey.File);

				// TrimAndLower makes " - " count as the idle-reset marker as well. A blank File
				// counts too, but only for ChangeIdleAnimation.
				bool fileParsedIsIdle = (hotkey.File != null) && StringHelper.TrimAndLower(hotkey.File).Equals("-");

				Live2DAnimation anim = null;
				// TryGetValue sets anim only when the file exists in this model's animation table.
				// The branches below use anim only when fExists is true.
				bool fExists = (hotkey.File != null) && model.Animations.TryGetValue(hotkey.File, out anim);

				if ((fileIsWhiteSpace || fileParsedIsIdle) && hotkey.Action == HotkeyAction.ChangeIdleAnimation) {
					//reset idle animation
					Logger.Log(DEBUG_TAG, "Switching idle animation to \"None\".");

					SwitchToIdleAnimation(null, model);

					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
				}
				else if (fExists) {
					if (hotkey.Action == HotkeyAction.ChangeIdleAnimation) {
						Logger.Log(DEBUG_TAG, "Switching idle animation to \"" + hotkey.File + "\".");

						SwitchToIdleAnimation(anim, model);

						SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
					}
					else if (hotkey.Action == HotkeyAction.TriggerAnimation) {
						// The fade speed is written onto the model's shared animation object, so
						// it stays set for later plays of this animation.
						anim.fadeSpeed = hotkeyEntry.FadeSecondsAmount;

						Logger.Log(DEBUG_TAG, "Playing animation \"" + hotkey.File + "\".");

						// A value of -1 means the one-shot is not faded out on a timer.
						float fadeOutAfterSeconds = (hotkeyEntry.DeactivateAfterSeconds) ? hotkeyEntry.DeactivateAfterSecondsAmount : -1f;

						PlayOneShotAnimation(anim, hotkeyEntry.StopsOnLastFrame, fadeOutAfterSeconds, model);

						SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
					}
				}
				else {
					Logger.LogError(DEBUG_TAG, "Animation \"" + hotkey.File + "\" triggered by hotkey \"" + hotkey.HotkeyName + "\" not found.");

					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Failed to trigger animation. Can't trigger animations right now.");

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
			}
		}
		else if (hotkey.Action.IsExp()) {
			//is an expression trigger hotkey
			if (LeanWindow.NoWindowActive(LeanWindowType.NonBlockingOnly) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsExpressionOnOffWindow() || LeanWindow.ActiveWindowIsPerItemConfigWindow() || LeanWindow.ActiveWindowIsSoundConfig()) {
				Live2DExpression exp;
				if (model.Expressions.TryGetValue(hotkey.File, out exp)) {
					// The model is stored so that Update and CheckForDeactivatedHotkeys later
					// remove the expression from the model it was added to.
					hotkeyEntry.Model = model;

					exp.fadeSpeed = hotkeyEntry.FadeSecondsAmount;

					// Expressions that end on key-up or on a timer are passed as not savable. Only
					// plain toggles are allowed to persist.
					bool canSaveExpression = (!hotkeyEntry.DeactivateAfterKeyUp && !hotkeyEntry.DeactivateAfterSeconds);

					Logger.Log(DEBUG_TAG, "Toggling expression \"" + hotkey.File + "\".");

					// ChangeExpression flips the expression's state. Reading exp.active afterwards
					// tells whether this call turned it on or off.
					ChangeExpression(model, exp, canSaveExpression);

					//Toggle expression
					if (exp.active) {
						// Turning the expression on starts a fresh timer from
						// DeactivateAfterSecondsAmount, for example 5 s, which Update counts down.
						if (hotkeyEntry.DeactivateAfterSeconds) {
							float timeLeftToDeactivation = hotkeyEntry.DeactivateAfterSecondsAmount;

							hotkeyEntry.Hotkey.TimeLeftToDeactivation = timeLeftToDeactivation;

							expressionAndEffectDeactivationAfterTimeList.Add(hotkeyEntry);
						}

						if (hotkeyEntry.DeactivateAfterKeyUp) {
							expressionsAndEffectsToDeactivateAfterKeyUp.Add(hotkeyEntry);
						}

						toggleableHotkeyTurnedOn(hotkeyEntry, model, isItem);
					}
					else {
						// The loop works on a snapshot because it removes from the set. Entries
						// are matched by File, so a timer for the same expression started by a
						// different entry is cancelled as well.
						foreach (HotkeyEntry entryKVP in expressionAndEffectDeactivationAfterTimeList.ToList()) {
							if (entryKVP.File.Equals(hotkeyEntry.File)) {
								expressionAndEffectDeactivationAfterTimeList.Remove(entryKVP);
							}
						}

						toggleableHotkeyTurnedOff(hotkeyEntry, model, isItem);
					}

					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
				}
				else {
					Logger.LogError(DEBUG_TAG, "Expression \"" + hotkey.File + "\" triggered by hotkey \"" + hotkey.HotkeyName + "\" not found.");

					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Failed to trigger expression. Can't trigger expressions right now.");

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
			}
		}
		else if (hotkey.Action.IsRemoveAllExpressions()) {
			//remove all expressions
			model.ExpressionMixer.RemoveAllExpressions();
			Logger.Log(DEBUG_TAG, "Removed all expressions.");

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
		}
		else if (hotkey.Action.IsRemoveAllItemsFromScene()) {
			if (LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
				// An empty or whitespace File removes every item. Any other value is treated as a
				// group name, and only items in that group are removed.
				if ((hotkey.File == null) || StringHelper.IsNullOrEmptyOrWhitespace(hotkey.File)) {
					itemController.RemoveAllItemsFromScene();
					Logger.Log(DEBUG_TAG, "Removed all items from scene.");
				}
				else {
					itemController.DeactivateAllItemsWithGroup(hotkey.File);
					Logger.Log(DEBUG_TAG, "Removed all items in group \"" + hotkey.File + "\" from scene.");
				}

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
			}
			else {
				Logger.Log(DEBUG_TAG, "Failed to remove all items from scene. Can't use item hotkeys while windows are open.");

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
			}
		}
		else if (hotkey.Action.IsReloadTextures()) {
			//reload textures
			model.GetComponent<CubismTextureReplacer>().Reload(showPopupOnSuccess:false);

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
		}
		else if (hotkey.Action.IsPositionChange()) {
			//Position change
			if (PlatformHelper.SupportsTwitch) {
				SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().CooldownRelevant_MainModelWasMoved();
			}

			// FadeSecondsAmount is passed to TransformController as the duration of the move.
			transformController.SetPosition(hotkey.Position, hotkeyEntry.FadeSecondsAmount);

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
		}
		else if (hotkey.Action.IsScreenOverlayChange()) {
			//Screen color overlay change
			if (hotkeyEntry != null && hotkeyEntry.ColorOverlay != null) {
				//Only run on desktop, or on smartphone if it's either static color or turned off. Syncing the sequence settings could have a negative performance impact on some devices.
				bool isAllowedFeatureToRunOnSmartphone = hotkeyEntry.ColorOverlay.IsStaticColor || !hotkeyEntry.ColorOverlay.On;

				if (PlatformHelper.IsDesktop || isAllowedFeatureToRunOnSmartphone) {
					bool success = colorOverlay.SetFromHotkey(hotkeyEntry.ColorOverlay);

					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.FailedReasonUnknown);
				}
				else {
					Logger.Log(DEBUG_TAG, "Can't use screen color overlay hotkeys with these settings on smartphone. Only color overlays with static colors or state OFF are allowed.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "The screen color overlay hotkey you are trying to trigger has no recorded settings. Ignoring.");

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.FailedReasonUnknown);
			}
		}
		else if (hotkey.Action.IsBackgroundChange()) {
			//BG change
			Logger.Log(DEBUG_TAG, "Requested background change by hotkey to BG \"" + hotkey.File + "\".");

			bool changed = false;

			// The background is loaded only when no window is open, apart from the Twitch hotkey
			// and sound config windows. A refusal and a failed name lookup are both reported as
			// ExecutedButHotkeyInvalid.
			if (LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
				changed = backgroundLoader.TryToLoadBackgroundWithName(hotkey.File);
			}
			else {
				Logger.LogError(DEBUG_TAG, "Failed to change background because windows are currently open.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, changed ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
		}
		else if (hotkey.Action.IsCameraCalibration()) {
			//Webcam / tracker calibration
			Logger.Log(DEBUG_TAG, "Requested camera calibration by hotkey.");

			// Each platform uses its own tracker: Android and iPhone start their quick
			// calibration, and desktop calibrates the webcam tracker and Tobii if present.
			if (PlatformHelper.IsAndroid) {
				calibMocap4Face.StartQuickCalibration();
			}
			else if (PlatformHelper.IsIphone) {
				calibARKit.StartQuickCalibration();
			}
			else {
				calibWebcam.DoCalibrationNow();

				if (PlatformHelper.IsWindows && (tobiiTracker != null)) {
					tobiiTracker.CalibrateNowIfSupportedAndOn();
				}

				//Notify smartphones connected to VTube Studio PC of calibration request
				if ((mainModel != null) && mainModel.ModelJSON.HotkeySettings.SendOnScreenHotkeysToPC) {
					Logger.Log(DEBUG_TAG, "Will also request smartphone camera calibration if one is connected.");

					VTubeStudioNetworkMessage msg = new VTubeStudioNetworkMessage();
					msg.Command = VTubeStudioNetworkMessage.VTSNetworkCommand.CalibrateCamera;
					server.SendCommandToClient(msg);
					usb.SendCommandToClient(msg);
				}
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);
		}
		else if (hotkey.Action.IsTakeScreenshot()) {
			//Screenshot
			Logger.Log(DEBUG_TAG, "Requested screenshot using previous settings per hotkey. Say cheeeeese!");

			// The screenshot window is found in the scene on each call and must exist there. It
			// decides whether a capture may start right now.
			var screenshotConfigWindow = FindFirstObjectByType<ScreenshotConfigWindow>();
			bool success = false;

			if (screenshotConfigWindow.ScreenshotRequestAllowed()) {
				screenshotConfigWindow.StartScreenshot();
				success = true;
			}
			else {
				Logger.Log(DEBUG_TAG, "Screenshot request failed: Screenshot timer still active or screenshot window open.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (hotkey.Action.IsLive2DEditorAPI()) {
			//Live2D Editor API support toggle
			Logger.Log(DEBUG_TAG, "Requested Live2D Editor API parameter sync toggle via hotkey.");

			bool isSupported = PlatformHelper.SupportsLive2DEditorAPI;

			// On platforms without Live2D Editor API support, nothing is toggled and the result is
			// FailedReasonUnknown.
			if (isSupported) {
				Live2DEditorAPIController editorAPIController = FindFirstObjectByType<Live2DEditorAPIController>();

				if ((editorAPIController != null) && (editorAPIController.SendParamToggle != null)) {
					editorAPIController.SendParamToggle.Toggle();
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Live2D Editor API cannot be configured on this platform because it is not supported.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, isSupported ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.FailedReasonUnknown);
		}
		else if (hotkey.Action.IsToggleTracker()) {
			//Toggle Webcam / Tracker On/Off
			Logger.Log(DEBUG_TAG, "Requested webcam/tracker to be turned on/off!");

			bool success = false;

			if (PlatformHelper.IsDesktop) {
				if (LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
					// A second press within 0.5 s of the last toggle is refused.
					if (toggleTrackerCooldownOver) {
						toggleTrackerCooldownOver = false;
						
						// File is compared with the enum names without regard to case, so
						// "toggleusb" selects USB. Any other value, including null, toggles the
						// webcam tracker.
						string file = (hotkeyEntry.File == null) ? "" : StringHelper.TrimAndLower(hotkeyEntry.File);
						if (file.Equals(TrackerToggleType.ToggleUSB.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
							//Toggle USB

							if (USBConnectToggle.On) {
								USBConnectToggle.TurnOff();
							}
							else {
								USBConnectToggle.TurnOn();
							}
						}
						else if (file.Equals(TrackerToggleType.ToggleWiFi.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
							//Toggle wireless

							if (WifiConnectToggle.On) {
								WifiConnectToggle.TurnOff();
							}
							else {
								WifiConnectToggle.TurnOn();
							}
						}
						else {
							//Toggle webcam
						
							if (calibWebcam.GetTrackingActive()) {
								calibWebcam.StopTracking();
							}
							else {
								calibWebcam.StartTracking();
							}
						}

						success = true;

						// The cooldown flag is reset 0.5 s later through a delayed lambda on this
						// component.
						this.InvokeLambda(() => {
							toggleTrackerCooldownOver = true;
						}, 0.5f);
					}
					else {
						Logger.Log(DEBUG_TAG, "Cannot turn tracker on/off because 0.5 second cooldown is not over.");
					}
				}
				else {
					Logger.Log(DEBUG_TAG, "Cannot turn tracker on/off while windows are open.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Cannot turn tracker on/off. This hotkey type is not supported in the smartphone version.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (hotkey.Action.IsToggleTwitchFeature()) {
			//Toggle Twitch feature on/off
			Logger.Log(DEBUG_TAG, "Requested Twitch feature to be turned on/off! Feature: " + ((hotkeyEntry.File == null) || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.File) ? "-" : hotkeyEntry.File));

			bool success = false;

			if (PlatformHelper.SupportsTwitch) {
				// Presses within the first 6.8 s of app time are refused.
				if (Time.time > 6.8f) {
					TwitchFeatureToggleType twitchFeature = HotkeyStringHelper.ParseTwitchToggleType(hotkeyEntry.File);

					if (PlatformHelper.SupportsTwitch) {
						SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().CooldownRelevant_TwitchFeatureToggled(twitchFeature);
					}

					ToggleTwitchFeatureNow(twitchFeature);

					success = true;
				}
				else {
					Logger.Log(DEBUG_TAG, "Cannot turn Twitch features on/off while app is starting. Please wait a bit.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Cannot turn Twitch feature on/off. This hotkey type is not supported in the smartphone version.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (hotkey.Action.IsWebItemAction()) {
			//Web Item action trigger
			Logger.Log(DEBUG_TAG, "Requested Web Item action execution! Action: " + ((hotkeyEntry.File == null) || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.File) ? "-" : hotkeyEntry.File));

			bool success = false;

			if (PlatformHelper.SupportsWebItems) {
				// Web Item actions need no blocking window open and at least 7.9 s of app time. A
				// parsed action of None still counts as success.
				if ((LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) && Time.time > 7.9f) {
					WebItemActionType webItemAction = HotkeyStringHelper.ParseWebItemHotkeyActionType(hotkeyEntry.File);

					string webItemActionLocalized = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(webItemAction);

					if (webItemAction == WebItemActionType.None) {
						Logger.Log(DEBUG_TAG, "No Web Item action was selected.");
					}
					else {
						Logger.Log(DEBUG_TAG, "Triggering Web Item action: \"" + webItemActionLocalized + "\".");

						SingletonMonoBehaviour<WebItemController>.Instance().ExecuteHotkeyAction(webItemAction);
					}

					success = true;
				}
				else {
					Logger.Log(DEBUG_TAG, "Cannot trigger Web Item actions while config windows are open or while app is starting. Close config and/or wait a bit.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Cannot use Web Item actions. This hotkey type is not supported in the smartphone version because Web Items are not supported on mobile.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else if (hotkey.Action.IsModelLoadHotkey()) {
			//Load model by hotkey
			Logger.Log(DEBUG_TAG, "Requested model change by hotkey to model \"" + hotkey.File + "\".");

			// With no load settings stored, or with LoadAtCurrentPosition set, the new model takes
			// the current model's position. Otherwise it uses the position saved for that model.
			ModelLoadPositionType modelLoadPositionType = (hotkeyEntry.LoadModelSettings == null || hotkeyEntry.LoadModelSettings.LoadAtCurrentPosition) ? ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel : ModelLoadPositionType.LoadAtPreviousPositionForThisModel;

			ModelLoadRequestResult result = vtsModelLoader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(hotkey.File, modelLoadPositionType);

			HotkeyEventExecutionResult hotkeyEventExecutionResult = HotkeyEventExecutionResult.OK;

			// Only "model not found" and "config windows open" are reported as failures. Every
			// other load result, including other refusals, is reported as OK.
			if (result == ModelLoadRequestResult.LoadingFailedBecauseModelNotFound) {
				hotkeyEventExecutionResult = HotkeyEventExecutionResult.ExecutedButHotkeyInvalid;
			}
			else if (result == ModelLoadRequestResult.LoadingFailedBecauseConfigWindowsOpen) {
				hotkeyEventExecutionResult = HotkeyEventExecutionResult.ExecutedButBadState;
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, hotkeyEventExecutionResult);
		}
		else if (hotkey.Action.IsReloadMicrophone()) {
			if (microphoneConfig != null) {
				bool success;

				// If File marks a microphone reload, the microphone is reinitialized. Otherwise
				// lipsync is toggled on or off. A toggle that returns false is reported as
				// FailedCooldownNotOver.
				if (LipsyncHelper.IsReloadMicHotkey(hotkey.File)) {
					microphoneConfig.ReInitializeMicrophoneIfActive(true);
					success = true;
				}
				else {
					success = microphoneConfig.ToggleOnOff();
				}

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.FailedCooldownNotOver);
			}
			else {
				Logger.Log(DEBUG_TAG, "Microphone lipsync not supported on this platform.");

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
			}
		}
		else if (hotkey.Action.IsItemScene()) {
			//Item Scene (de)activate
			string sceneName = hotkey.File;

			if (LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
				// The hotkey works as a toggle. If deactivating the scene removed at least one
				// item, the scene was present and is now unloaded. Otherwise it is loaded below.
				bool removed = itemController.DeactivateAllItemsWithScene(sceneName, false) > 0;

				bool success = removed;

				if (!removed) {
					//Load scene if not removed
					string filePath = Path.Combine(IOHelper.GetItemScenesFolderPath(), sceneName) + ".itemscene.json";

					ItemScene itemScene = itemController.TryToReadItemFileAndLoad(filePath, false, false, true, true);

					if (itemScene != null) {
						//Deactivate all other items in the same group as well
						itemController.DeactivateAllItemsWithGroup(itemScene.SceneGroupName);

						bool onlyLoadOneRandomItem = hotkeyEntry.OnlyLoadOneRandomItem;

						int itemCount = itemScene.Items.Count;

						// With OnlyLoadOneRandomItem set, items attached to other models are
						// filtered out first, and one of the remaining items is kept.
						if (onlyLoadOneRandomItem && itemCount > 0) {
							//Filter out foreign attached models
							itemScene.Items = ItemController.FilterOutForeignAttachedModelsFromScene(itemScene.Items, mainModel);
							itemCount = itemScene.Items.Count;

							if (itemCount > 0) {
								System.Random random = new System.Random();

								// Next(itemCount) returns a value from 0 to itemCount − 1. With 3
								// items, index 0, 1 or 2 is chosen.
								int randomIndex = random.Next(itemCount);
								ItemMetadata selectedRandomItem = itemScene.Items[randomIndex];

								itemScene.Items.Clear();
								itemScene.Items.Add(selectedRandomItem);
							}
						}

						foreach (ItemMetadata item in itemScene.Items) {
							item.FromHotkey = true;
							// The fade is clamped to 0–2 s. The auto-deactivation delay is clamped
							// to 0–3600 s, or set to -1 when no timer is wanted.
							item.FadeTime = MathExtensions.ClampBetween(hotkeyEntry.FadeSecondsAmount, 0f, 2f);
							item.DeactivateInSeconds = hotkeyEntry.DeactivateAfterSeconds ? MathExtensions.ClampBetween(hotkeyEntry.DeactivateAfterSecondsAmount, 0f, 3600f) : -1f; //1 hour limit
							item.AutoDeactivate = hotkeyEntry.DeactivateAfterSeconds;
							// Items loaded this way are marked as coming from a hotkey, not from
							// the API or a plugin, with no session tie.
							item.FromAPI = false;
							item.Plugin = string.Empty;
							item.RemoveWhenSessionDisconnects = string.Empty;
						}

						itemController.LoadItemScene(itemScene, false);
						// The scene and group names are set after LoadItemScene has created the
						// scene objects. Later DeactivateAllItemsWithScene and
						// DeactivateAllItemsWithGroup calls find the items through these names.
						foreach (ItemMetadata item in itemScene.Items) {
							item.Scene = sceneName;
							item.Group = itemScene.SceneGroupName;

							// Items that track the model and are pinned are re-pinned with no
							// delay. An exception from one item is swallowed so the other items
							// are still processed.
							if (item.TrackingModel && item.IsPinned && (item.PinnedTo != null)) {
								try {
									item.ItemObjectInScene.GetComponentInChildren<SceneItem>().PinInSeconds(0f, false);
								}
								catch {}
							}
						}

						success = true;
					}
					else {
						success = false;
					}
				}

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);

				Logger.Log(DEBUG_TAG, "Item Scene \"" + sceneName + "\" " + (removed ? "unloaded" : "loaded") + ": " + (success ? "success" : "failed") + ".");

				// After a load, the turn-on sound plays and an optional timer entry is added.
				// After an unload, only the turn-off sound is sent.
				if (success && (!removed)) {
					toggleableHotkeyTurnedOn(hotkeyEntry, model, isItem);

					if (hotkeyEntry.DeactivateAfterSeconds) {
						hotkeyEntry.Model = model;
						// This timer only drives the turn-off sound in Update. Removing the items
						// is left to each item's own DeactivateInSeconds.
						hotkeyEntry.Hotkey.TimeLeftToDeactivation = hotkeyEntry.DeactivateAfterSecondsAmount;
						expressionAndEffectDeactivationAfterTimeList.Add(hotkeyEntry);
					}
				}
				else if (success) {
					if (removed) {
						toggleableHotkeyTurnedOff(hotkeyEntry, model, isItem);
					}
				}
			}
			else {
				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);

				Logger.Log(DEBUG_TAG, "Item Scene \"" + sceneName + "\" failed to load. Can't use item hotkeys while windows are open.");
			}
		}
		else if (hotkey.Action.IsRandomWorkshopDownload()) {
			if (PlatformHelper.IsDesktop && (randomItemLoader != null)) {
				HotkeyEventExecutionResult randomItemLoadResult = HotkeyEventExecutionResult.OK;

				// When the random loader's cooldown is not over, the request is refused with
				// FailedCooldownNotOver. No item is loaded.
				if (randomItemLoader.IsCooldownOver()) {
					WorkshopRandomItemLoaderConfig config = new WorkshopRandomItemLoaderConfig();

					if (!randomItemLoader.LoadRandomItem(config)) {
						randomItemLoadResult = HotkeyEventExecutionResult.FailedReasonUnknown;
					}

				}
				else {
					WorkshopHelper.LogError($"Tried to load random Steam Workshop item but initialization is not done yet. Ignoring.");
					randomItemLoadResult = HotkeyEventExecutionResult.FailedCooldownNotOver;
				}

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, randomItemLoadResult);
			}
			else {
				Logger.Log(DEBUG_TAG, "Steam Workshop not supported on this platform.");
				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
			}
		}
		else if (hotkey.Action.IsLive2DItemAction()) {
			// The File string is parsed into a Live2D item action. An invalid or empty result is
			// reported as ExecutedButHotkeyInvalid.
			Live2DItemAction itemAction = new Live2DItemAction(hotkey.File);

			if (itemAction.IsValid()) {
				bool success = Live2DItemManager.Instance().TriggerItemAction(itemAction);

				if (!success) {
					Logger.LogError(DEBUG_TAG, $"Triggering Live2D Item Action hotkey failed.");
				}

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
			}
			else {
				Logger.LogError(DEBUG_TAG, $"Tried to trigger Live2D Item Action hotkey but data was invalid/empty. Check and redo the settings for this hotkey.");
				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
			}
		}
		else if (hotkey.Action.IsArtMeshColorPreset()) {
			if (LeanWindow.NoWindowActive(LeanWindowType.Any) || LeanWindow.ActiveWindowIsTwitchHotkeyConfig() || LeanWindow.ActiveWindowIsSoundConfig()) {
				// A missing or empty color preset means the model's colors are reset.
				bool resetColors = (hotkeyEntry == null) || (hotkeyEntry.ColorScreenMultiplyPreset == null) || (hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors == null) || (hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors.Count == 0);

				if (!resetColors) {
					//Also resets if current ArtMesh screen/recolor presets are the same as the presets in this hotkey
					resetColors = ArrayHelper.FakeDictionaryEquals(hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors, model.ModelJSON.ArtMeshDetails.ArtMeshMultiplyAndScreenColors);
				}

				List<StringStringTuple> colorPreset = resetColors ? (new List<StringStringTuple>()) : hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors;

				model.ColorMultiplyScreenOverrides = ColorHelper.ColorMultiplyScreenOverridesFromDict(colorPreset);
				int count = model.ColorMultiplyScreenOverrides.Count;
				string modelName = model.ModelJSON.Name;

				Logger.Log(DEBUG_TAG, resetColors ? $"Resetting ArtMesh screen/multiply color overlay for model \"{modelName}\"." : $"Applying ArtMesh screen/multiply color overlay for model \"{modelName}\". Active colors overlays: {count}.");

				// The fade is clamped to 0.0001–2 s. A stored 0 becomes 0.0001.
				float fadeTime = MathExtensions.ClampBetween(hotkeyEntry.FadeSecondsAmount, 0.0001f, 2f);
				ArtMeshColorTint.SetMultiplyAndScreenColors(model, fadeTime);

				// The applied preset, or the empty list after a reset, is written to the model
				// JSON and saved. This keeps the next press's comparison consistent.
				model.ModelJSON.ArtMeshDetails.ArtMeshMultiplyAndScreenColors = colorPreset;
				vtsModelLoader.SaveModelNoLog(model.ModelJSON, true);

				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.OK);

				MessageHandler_Recolor.LocalModelColorChanged(model, fadeTime);
			}
			else {
				SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
				Logger.Log(DEBUG_TAG, "Failed to set ArtMesh screen/multiply color overlay for model because windows are open.");
			}
		}
		else if (hotkey.Action.IsPostProcessingEffectPreset()) {
			if (PlatformHelper.SupportsPostProcessing) {
				hotkeyEntry.Model = model;

				// Every VFX countdown is cancelled here, not just this entry's, because any VFX
				// hotkey replaces or ends the current preset.
				expressionAndEffectDeactivationAfterTimeList.RemoveWhere(x => x.Hotkey.Action.IsPostProcessingEffectPreset()); //remove any running deactivation countdown

				string preset = (hotkey.File == null) ? string.Empty : hotkey.File;

				Logger.Log(DEBUG_TAG, "Triggering hotkey to load VFX effect preset: \"" + preset + "\".");

				if (PostProcessingController.Instance().CanChangePostProcessingConfigsRightNow()) {
					var activePreset = PostProcessingUICard.Instance().GetCurrentPreset();
					// The preset counts as active only if a non-blank current preset equals the
					// hotkey's preset without regard to case. The hotkey then switches it off.
					bool presetIsActive = (activePreset != null) && (activePreset.Length > 0) && !StringHelper.IsNullOrEmptyOrWhitespace(activePreset) && activePreset.Equals(preset, StringComparison.InvariantCultureIgnoreCase);

					PostProcessingConstants.FADE_TIME = MathExtensions.ClampBetween(hotkeyEntry.FadeSecondsAmount, 0f, 2f);

					if (PostProcessingConstants.DEBUG) {
						Logger.Log(DEBUG_TAG, string.Format("Set VFX fade time to {0:0.00} seconds.", hotkeyEntry.FadeSecondsAmount));
					}

					bool success;
					if (presetIsActive) {
						PostProcessingUICard.Instance().SetValuesOnUI(false);
						PostProcessingUICard.Instance().PresetNoLongerActive();
						success = true;

						Logger.Log(DEBUG_TAG, "Turned off currently active VFX preset \"" + preset + "\".");

						toggleableHotkeyTurnedOff(hotkeyEntry, model, isItem);
					}
					else {
						PostProcessingPresetLoadResult result = PostProcessingUICard.Instance().LoadPresetWithName(preset, false);

						// Every load result except FailedToLoadFileSoUnloaded counts as success,
						// including a preset stored as OFF that disables the effects.
						success = (result != PostProcessingPresetLoadResult.FailedToLoadFileSoUnloaded);

						Logger.Log(DEBUG_TAG, success ? "Done loading VFX preset." : "Failed to load VFX preset. Maybe the file was deleted.");

						// The timer starts whenever DeactivateAfterSeconds is set, even when the
						// load failed. Update then switches the preset off if it is still active
						// when the timer ends.
						if (hotkeyEntry.DeactivateAfterSeconds) {
							hotkeyEntry.Hotkey.TimeLeftToDeactivation = hotkeyEntry.DeactivateAfterSecondsAmount;
							expressionAndEffectDeactivationAfterTimeList.Add(hotkeyEntry);
						}

						if (result == PostProcessingPresetLoadResult.UnloadedBecausePresetWasOff) {
							Logger.Log(DEBUG_TAG, "Preset was set to OFF, so VFX were disabled. No preset is currently active.");
						}

						// The turn-on sound plays only when a preset was actually loaded.
						if (result == PostProcessingPresetLoadResult.Loaded) {
							toggleableHotkeyTurnedOn(hotkeyEntry, model, isItem);
						}
					}

					PostProcessingEffects.Instance().PostProcessingConfigUpdated();
					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.FailedReasonUnknown);
				}
				else {
					SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButBadState);
					Logger.Log(DEBUG_TAG, "Failed to load VFX preset because windows related to VFX configuration are open.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, $"Triggered post-processing hotkey on unsupported platform. Ignoring.");
			}
		}
		else if (hotkey.Action.IsToggleModelSound()) {
			//Turn model sound on or off
			Logger.Log(DEBUG_TAG, "Requested model/item sound volume toggle via hotkey.");

			bool success = false;

			if (PlatformHelper.SupportsSound) {
				if (Time.time > 7.9f) {
					// This is a toggle between 0 and the parsed volume. With a parsed value of 80,
					// a current volume of 80 becomes 0, while a current volume of 0 or 50 becomes
					// 80.
					int fileParsed = HotkeyStringHelper.ParseSoundVolumeFromFile(hotkeyEntry.File);

					int curVolume = model.ModelVolume;
					
					int newVolume = (curVolume == fileParsed) ? 0 : fileParsed;

					model.ModelVolume = newVolume;

					model.ModelJSON.GeneralSettings.ModelVolume = newVolume;

					// Item models are saved through SaveItemModel and notify ItemPinSettings. Main
					// models are saved normally and update the volume config UI.
					bool isItemModel = model.IsItem();

					if (isItemModel) {
						vtsModelLoader.SaveItemModel(model.ModelJSON);

						SingletonMonoBehaviour<ItemPinSettings>.Instance().ModelVolumeHotkeyTriggered(newVolume, model);
					}
					else {
						vtsModelLoader.SaveModelNoLog(model.ModelJSON, true);

						modelVolumeConfig.UpdatedMainModelSoundFromHotkey();
					}

					success = true;

					Logger.Log(DEBUG_TAG, $"Toggled {(isItemModel ? "item" : "main")} model sound volume. Previous volume: {curVolume}, new volume: {newVolume}.");
				}
				else {
					Logger.Log(DEBUG_TAG, $"Cannot toggle model volume yet. Please wait a few seconds.");
				}
			}
			else {
				Logger.Log(DEBUG_TAG, "Cannot toggle model sound. Sound is not supported on this platform.");
			}

			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, success ? HotkeyEventExecutionResult.OK : HotkeyEventExecutionResult.ExecutedButBadState);
		}
		else {
			// Action types without a handled branch, such as Unset from an unknown stored action,
			// end here.
			Logger.Log(DEBUG_TAG, $"Hotkey type behaviour undefined.");
			SendHotkeyResultEvent(triggeredEvent, hotkeyEntry, HotkeyEventExecutionResult.ExecutedButHotkeyInvalid);
		}
	}

	/// <summary>
	/// Set a gesture hotkey's on/off state via gesture recognition.
	/// </summary>
	/// <param name="gestureHotkey"></param>
	/// <param name="active"></param>
	public void GestureActiveStateForHotkeyChanged(HotkeyEntry gestureHotkey, bool active) {
		if (gestureHotkey == null) {
			Logger.LogError(DEBUG_TAG, "Gesture hotkey cannot be null.");
			return;
		}

		string name = (gestureHotkey.Name == null) ? "" : gestureHotkey.Name;

		if (active) {
			Logger.Log(DEBUG_TAG, "The hotkey \"" + name + "\" has been triggered by a gesture.");

			ExecuteHotkey(gestureHotkey);
		}
		else {
			if (gestureHotkey.Hotkey.Action.IsExp()) {
				//deactivate expression (will not wait for key up event)
				Logger.Log(DEBUG_TAG, "The expression hotkey \"" + name + "\" will now be deactivated because its gesture is no longer detected.");

				// The entry is handed to CheckForDeactivatedHotkeys, which removes the expression
				// from the main model. It does so without waiting for a key-up event.
				expressionsToDeactivateBecauseGestureNotDetectedAnymore.Add(gestureHotkey);

				CheckForDeactivatedHotkeys();
			}
		}
	}

	/// <summary>
	/// Toggle twitch feature on/off instantly.
	/// </summary>
	/// <param name="twitchFeatureToToggle"></param>
	public void ToggleTwitchFeatureNow(TwitchFeatureToggleType twitchFeatureToToggle) {
		string featureLocalized = HotkeyStringHelper.GetLocalizedTwitchToggleType(twitchFeatureToToggle);

		if (twitchFeatureToToggle == TwitchFeatureToggleType.None) {
			Logger.Log(DEBUG_TAG, "No feature was selected.");
			return;
		}
		else if (twitchFeatureToToggle == TwitchFeatureToggleType.TwitchEmoteDropper) {
			//Turn dropper on/off
			TwitchDropper dropper = TwitchDropper.Instance();

			bool droppersAreAlreadyOn = TwitchDropper.IsOn();

			// Existing drops are cleared on every toggle, in both directions.
			TwitchDropper.RemoveAllDrops();//remove drops

			dropper.Show(!droppersAreAlreadyOn, false, true);

			Logger.Log(DEBUG_TAG, "Twitch feature \"" + featureLocalized + "\" is now " + StringHelper.OnOff(!droppersAreAlreadyOn, uppercase:false) + ".");

			// The dropper and chat-scroll states are stored in the config. The hotkey-trigger
			// system saves its own state through TurnedOnOffByHotkey.
			ConfigManager.SetBool(ConfigManager.C_TW_F_DROPPER_ONOFF, !droppersAreAlreadyOn);
		}
		else if (twitchFeatureToToggle == TwitchFeatureToggleType.TwitchChatScroll) {
			//Turn chat scroll on/off
			TwitchChatFly scroll = TwitchChatFly.Instance();

			bool scrollIsAlreadyOn = TwitchChatFly.IsOn();

			scroll.SetOn(!scrollIsAlreadyOn, false, true);

			Logger.Log(DEBUG_TAG, "Twitch feature \"" + featureLocalized + "\" is now " + StringHelper.OnOff(!scrollIsAlreadyOn, uppercase:false) + ".");

			ConfigManager.SetBool(ConfigManager.C_TW_F_SCROLL_ONOFF, !scrollIsAlreadyOn);
		}
		else if (twitchFeatureToToggle == TwitchFeatureToggleType.TwitchHotkeyTriggers) {
			//Turn Twitch chat hotkey trigger system on/off
			TwitchHotkeyTriggerConfig config = SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance();

			bool alreadyOn = TwitchHotkeyTriggerConfig.IsOn();

			config.TurnedOnOffByHotkey(!alreadyOn);

			Logger.Log(DEBUG_TAG, "Twitch feature \"" + featureLocalized + "\" is now " + StringHelper.OnOff(!alreadyOn, uppercase:false) + ".");
		}
	}

	/// <summary>
	/// Each time an item is loaded/unloaded, we need to save it to have access to it for hotkeys.
	/// </summary>
	/// <param name="item"></param>
	/// <param name="action"></param>
	public void SceneItemChanged(SceneItem item, ItemController.ItemAction action) {
		if ((item == null) || (item.ItemInfo == null) || item.IsAnyVNet()) {
			return;
		}

		if (item.ItemInfo.AssetType == ItemAssetType.Live2D) {
			//Model is an item
			VTubeStudioModel itemVTSModel = item.GetVTubeStudioModel();

			if ((itemVTSModel != null) && (itemVTSModel.ModelJSON != null) && (itemVTSModel.ModelJSON.Hotkeys != null)) {
				if (action == ItemController.ItemAction.Added) {
					// An entry's Hotkey is built only if it is missing, so an entry that already
					// carries one keeps its state. Each entry is tied to the item model and marked
					// ForLive2DItem.
					foreach (HotkeyEntry entry in itemVTSModel.ModelJSON.Hotkeys) {
						if (entry.Hotkey == null) {
							entry.Hotkey = CreateHotkeyFromHotkeyEntryJSON(entry);
						}

						entry.Model = itemVTSModel;
						entry.ForLive2DItem = true;

						hotkeys.Add(entry);
					}
				}
				else if (action == ItemController.ItemAction.Removed) {
					//Remove all active sounds that might be playing for hotkeys from this model
					if (PlatformHelper.SupportsSound) {
						// Sounds still playing for this item's hotkeys are stopped before the
						// entries are filtered out of the list.
						List<HotkeyEntry> hotkeysFromThisModel = hotkeys.Where(x => x.Model == itemVTSModel).ToList();

						if (hotkeysFromThisModel.Count > 0) {
							SingletonMonoBehaviour<SoundHotkeyConfig>.Instance().ModelUnloadedStopActiveHotkeySounds(hotkeysFromThisModel);
						}
					}

					// The list is rebuilt without the removed item's entries. Entries of other
					// models are unchanged.
					hotkeys = hotkeys.Where(x => x.Model != itemVTSModel).ToList();
				}
			}
		}
	}

	/// <summary>
	/// Each time a model is loaded, we need to save it to have access to it for hotkeys.
	/// </summary>
	/// <param name="loadedModel"></param>
	public void ModelLoaded(VTubeStudioModel loadedModel) {
		// Main model hotkeys can carry a model reference once triggered, so after a model change they
		// are the entries not marked ForLive2DItem; item hotkeys always are.
		mainModel = loadedModel;

		//Hotkeys for models that were removed can't last any longer, empty timers and active sounds must be cleared from them
		if (PlatformHelper.SupportsSound) {
			// Sounds are stopped for every entry that is neither an item entry nor triggered
			// through an item.
			List<HotkeyEntry> hotkeysThatAreOutDated = hotkeys.Where(x => (!x.ForLive2DItem) && (!x.TriggeredByItemAction)).ToList();

			if (hotkeysThatAreOutDated.Count > 0) {
				SingletonMonoBehaviour<SoundHotkeyConfig>.Instance().ModelUnloadedStopActiveHotkeySounds(hotkeysThatAreOutDated);
			}
		}

		//Remove all hotkeys linked to other models
		hotkeys = hotkeys.Where(x => (x.Model != null) && x.ForLive2DItem).ToList();

		// Timer, key-up and gesture sets keep only entries triggered through an item. Pending
		// main-model deactivations are dropped without removing their expressions.
		expressionAndEffectDeactivationAfterTimeList.RemoveWhere(x => !x.TriggeredByItemAction);
		expressionsAndEffectsToDeactivateAfterKeyUp.RemoveWhere(x => !x.TriggeredByItemAction);
		expressionsToDeactivateBecauseGestureNotDetectedAnymore.RemoveWhere(x => !x.TriggeredByItemAction);

		// A null model leaves only item hotkeys registered, and key and API triggers for the main
		// model do nothing.
		if (mainModel == null) {
			return;
		}

		// Every main-model entry gets a freshly built Hotkey, so cooldowns and deactivation timers
		// start from their defaults.
		foreach (HotkeyEntry entry in loadedModel.ModelJSON.Hotkeys) {
			Hotkey newHotkey = CreateHotkeyFromHotkeyEntryJSON(entry);

			entry.Hotkey = newHotkey;
			hotkeys.Add(entry);
		}
	}

	/// <summary>
	/// Convert hotkeys from a store format to in-engine memory format.
	/// </summary>
	/// <param name="hotkeyJSON"></param>
	/// <returns></returns>
	public static Hotkey CreateHotkeyFromHotkeyEntryJSON(HotkeyEntry hotkeyJSON) {
		Hotkey hotkey = new Hotkey();
		hotkey.HotkeyID = hotkeyJSON.HotkeyID;
		hotkey.HotkeyName = hotkeyJSON.Name;
		hotkey.File = hotkeyJSON.File;
		hotkey.Position = hotkeyJSON.Position;

		// Enum.TryParse also accepts numeric strings. An unparsable action becomes Unset, which
		// ExecuteHotkey reports as ExecutedButHotkeyInvalid.
		if (System.Enum.TryParse(hotkeyJSON.Action, out HotkeyAction actionEnum)) {
			hotkey.Action = actionEnum;
		} else {
			Logger.LogWarning(DEBUG_TAG, $"Unknown hotkey type: \"{hotkeyJSON.Action}\".");
			hotkey.Action = HotkeyAction.Unset;
		}

		if (hotkeyJSON.Triggers != null) {
				RestrictedRawKey newRawkey;

				// Empty trigger strings leave the slot at its default value. Unknown key names are
				// set to 0. Both count as "no key" in the combo checks.
				if (!string.IsNullOrEmpty(hotkeyJSON.Triggers.Trigger1)) {
					if (System.Enum.TryParse(hotkeyJSON.Triggers.Trigger1, out newRawkey)) {
						hotkey.Trigger1 = newRawkey;
					} else {
						Logger.LogError(DEBUG_TAG, $"Unknown key: \"{hotkeyJSON.Triggers.Trigger1}\".");
						hotkey.Trigger1 = 0;
					}
				}

				if (!string.IsNullOrEmpty(hotkeyJSON.Triggers.Trigger2)) {
					if (System.Enum.TryParse(hotkeyJSON.Triggers.Trigger2, out newRawkey)) {
						hotkey.Trigger2 = newRawkey;
					} else {
						Logger.LogError(DEBUG_TAG, $"Unknown key: \"{hotkeyJSON.Triggers.Trigger2}\".");
						hotkey.Trigger2 = 0;
					}
				}

				if (!string.IsNullOrEmpty(hotkeyJSON.Triggers.Trigger3)) {
					if (System.Enum.TryParse(hotkeyJSON.Triggers.Trigger3, out newRawkey)) {
						hotkey.Trigger3 = newRawkey;
					} else {
						Logger.LogError(DEBUG_TAG, $"Unknown key: \"{hotkeyJSON.Triggers.Trigger3}\".");
						hotkey.Trigger3 = 0;
					}
				}

			// The on-screen button ID is copied only when a Triggers object exists.
			hotkey.ScreenButtonID = hotkeyJSON.Triggers.ScreenButton;
		}

		return hotkey;
	}

	/// <summary>
	/// Read last on-screen hotkey that was pressed.
	/// </summary>
	/// <returns></returns>
	public int ReadLastOnScreenHotkey() {
		if (lastPressedOnScreenHotkey != -1) {
			Logger.Log(DEBUG_TAG, $"Sending hotkey with ID {lastPressedOnScreenHotkey} to server.");
		}

		int temp = lastPressedOnScreenHotkey;
		lastPressedOnScreenHotkey = -1;
		return temp;
	}

	/// <summary>
	/// Write last on-screen hotkey that was pressed.
	/// </summary>
	/// <param name="hotkeyId"></param>
	public void WriteLastOnScreenHotkey(int hotkeyId) {
		lastPressedOnScreenHotkey = hotkeyId;
	}

	/// <summary>
	/// Remove a hotkey from the main list.
	/// </summary>
	/// <param name="hotkey"></param>
	/// <param name="model"></param>
	public void RemoveHotkey(HotkeyEntry hotkey, VTubeStudioModel model) {
		if ((hotkey != null) && (model != null)) {
			hotkeys.Remove(hotkey);

			//if animation, remove the animation
			if ((hotkey.Hotkey != null) && hotkey.Hotkey.Action.IsAnyAnim()) {
				// For animation hotkeys, a one-shot play with no animation is requested on the
				// given model.
				model.ModelAnimator.PlayAnimation(mainModel, null, Live2DAnimationType.OneShotAnimation, false, -1f);
			}
		}
	}

	/// <summary>
	/// Add a hotkey to the main list.
	/// </summary>
	/// <param name="hotkey"></param>
	public void AddHotkey(HotkeyEntry hotkey) {
		if (hotkey != null) {
			hotkeys.Add(hotkey);
		}
	}

	/// <summary>
	/// Check if expression is marked to deactivate after key is let go.
	/// </summary>
	/// <param name="expressionFileName"></param>
	/// <returns></returns>
	public bool WillThisExpressionBeDeactivatedAfterKeyIsLetGo(string expressionFileName) {
		// True if any key-up entry uses this expression file, compared with InvariantCulture.
		return expressionsAndEffectsToDeactivateAfterKeyUp.Any(x => x.File.Equals(expressionFileName, StringComparison.InvariantCulture));
	}

	/// <summary>
	/// Check if expression is marked to deactivate after timer.
	/// </summary>
	/// <param name="expressionFileName"></param>
	/// <returns></returns>
	public Tuple<bool, float> WillThisExpressionBeDeactivatedAfterSeconds(string expressionFileName) {
		// Returns true and the remaining seconds of the first running timer for this file.
		// Otherwise it returns (false, 0).
		foreach (HotkeyEntry entryKVP in expressionAndEffectDeactivationAfterTimeList) {
			if ((entryKVP.File != null) && (entryKVP.File.Equals(expressionFileName, StringComparison.InvariantCulture))) {
				return new Tuple<bool, float>(true, entryKVP.Hotkey.TimeLeftToDeactivation);
			}
		}

		return new Tuple<bool, float>(false, 0f);
	}

	/// <summary>
	/// Checks if the hotkey has duplicate mappings to other existing hotkeys.
	/// </summary>
	/// <param name="thisHotkeyEntry"></param>
	/// <returns></returns>
	public List<HotkeyEntry> GetHotkeysWithSameTriggers(HotkeyEntry thisHotkeyEntry) {
		List<HotkeyEntry> result = new List<HotkeyEntry>();

		// An empty result is returned for null input, for a list of one or fewer hotkeys, or when
		// all three triggers are blank.
		if ((thisHotkeyEntry == null) || (hotkeys == null) || (hotkeys.Count <= 1) || (thisHotkeyEntry.Triggers == null) || (((thisHotkeyEntry.Triggers.Trigger1 == null) || StringHelper.IsNullOrEmptyOrWhitespace(thisHotkeyEntry.Triggers.Trigger1)) && ((thisHotkeyEntry.Triggers.Trigger2 == null) || StringHelper.IsNullOrEmptyOrWhitespace(thisHotkeyEntry.Triggers.Trigger2)) && ((thisHotkeyEntry.Triggers.Trigger3 == null) || StringHelper.IsNullOrEmptyOrWhitespace(thisHotkeyEntry.Triggers.Trigger3)))) {
			return result;
		}

		//Large list to store the keys of the compared hotkey
		List<string> triggersOfMainHotkey = new List<string>();

		//List to store the keys of the hotkey for which we're checking in each iteration
		List<string> triggersForCheck = new List<string>();

		//Add the three strings to the list for the hotkey we're checking the triggers of to avoid redundant code duplication
		ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersOfMainHotkey, thisHotkeyEntry.Triggers.Trigger1);
		ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersOfMainHotkey, thisHotkeyEntry.Triggers.Trigger2);
		ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersOfMainHotkey, thisHotkeyEntry.Triggers.Trigger3);

		foreach (HotkeyEntry hke in hotkeys) {
			//Don't compare self
			//Don't compare hotkey entries without triggers
			//Skip Live2D Item hotkeys
			if ((hke != thisHotkeyEntry) && (hke != null) && (hke.Triggers != null) && !hke.ForLive2DItem) {
				triggersForCheck.Clear();

				//Add the three strings to the list for the hotkey we're checking the triggers of to avoid redundant code duplication
				ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersForCheck, hke.Triggers.Trigger1);
				ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersForCheck, hke.Triggers.Trigger2);
				ListHelper.AddIfNotNullOrEmptyOrWhitespace(triggersForCheck, hke.Triggers.Trigger3);

				//Skip hotkeys with no active keys
				//Check for collisions
				if (((triggersForCheck.Count > 0) && (triggersOfMainHotkey).Count > 0) && (triggersForCheck.Count == triggersOfMainHotkey.Count)) {
					//ATTENTION: This algorithm may be vulnerable to cheating if the hotkeys can contain duplicate elements, but that should not be the case in this application
					if (triggersForCheck.OrderBy(fElement => fElement).SequenceEqual(triggersOfMainHotkey.OrderBy(sElement => sElement))) {
						//Add colliding hotkey
						result.Add(hke);
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// An unset slot, null or 0, counts as pressed. A hotkey with triggers (A, 0, 0) is therefore
	/// complete as soon as A is held.
	/// </summary>
	private bool CheckIfHotkeyTriggerKeyActive(RestrictedRawKey? keyCode) {
		return (!keyCode.HasValue || (keyCode == 0) || pressedKeys.Contains(keyCode.Value));
	}

	/// <summary>
	/// Turning recording on takes effect at once. Turning it off is delayed by 0.2 s, so the key
	/// releases that end the recording do not trigger hotkeys.
	/// </summary>
	public void HotkeyIsBeingRecorded(bool recording) {
		// Cancelling a pending delayed reset keeps an earlier stop from clearing a recording that
		// has just restarted.
		if (IsInvoking("doneRecordingHotkeyDelayed")) {
			CancelInvoke("doneRecordingHotkeyDelayed");
		}

		if (recording) {
			//is being recorded
			recordingHotkey = true;
		} else {
			//recording has just stopped
			Invoke("doneRecordingHotkeyDelayed", 0.2f);
		}
	}

	private void doneRecordingHotkeyDelayed() {
		recordingHotkey = false;
	}

	private void HandleKeyDown(RawKey key) {
		if (debugKeys) {
			Logger.Log(DEBUG_TAG, "HandleKeyDown: " + key);
		}

		ushort keyValue = (ushort) key;

		RestrictedRawKey keyToCheck = 0x00;

		// Only keys defined in RestrictedRawKey and below 0xD0 are recorded as held. Any other key
		// is passed on as 0, and the allKeysEmpty test in CheckForActivatedHotkeys keeps
		// trigger-less hotkeys from matching it.
		if (Enum.IsDefined(typeof(RestrictedRawKey), keyValue) && (keyValue < 0xD0)) { //the key must be valid and in the allowed domain, or we ignore it
			keyToCheck = (RestrictedRawKey) keyValue;
			pressedKeys.Add(keyToCheck);
		}

		CheckForActivatedHotkeys(keyToCheck);
	}

	private void HandleKeyUp(RawKey key) {
		ushort keyValue = (ushort) key;

		// The key-up check runs against all key-up hotkeys even when the released key was outside
		// the allowed range.
		if (Enum.IsDefined(typeof(RestrictedRawKey), keyValue) && (keyValue < 0xD0)) {
			pressedKeys.Remove((RestrictedRawKey) keyValue);
		}

		CheckForDeactivatedHotkeys();
	}

	/// <summary>
	/// Handle key down events from an external controller.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="isPressed"></param>
	public void HandleControllerKeyUpDown(RestrictedRawKey key, bool isPressed) {
		// Controller keys skip the range check that raw keyboard keys go through.
		if (isPressed) {
			pressedKeys.Add(key);
			CheckForActivatedHotkeys(key);
		}
		else {
			pressedKeys.Remove(key);
			CheckForDeactivatedHotkeys();
		}
	}

	/// <summary>
	/// Handle key press on macOS received while the app is in the background.
	/// </summary>
	/// <param name="key"></param>
	public void HandleKeyDown_macOSBackground(RawKey key) {
		// Background key events on macOS go through the same handling as foreground ones.
		HandleKeyDown(key);
	}

	/// <summary>
	/// Handle key release on macOS received while the app is in the background.
	/// </summary>
	/// <param name="key"></param>
	public void HandleKeyUp_macOSBackground(RawKey key) {
		HandleKeyUp(key);
	}

	/// <summary>
	/// Clear all keys manually.
	/// </summary>
	public void ReleaseAll_macOSBackground() {
		// Clearing every held key makes every key-up expression whose combo has a set trigger
		// count as released.
		pressedKeys.Clear();
		CheckForDeactivatedHotkeys();
	}

	/// <summary>
	/// Check if a given key (raw key, not translated to a keycode string) is currently pressed.
	/// </summary>
	/// <param name="keyToCheck"></param>
	/// <returns></returns>
	public bool HasCurrentlyPressedKey(RawKey? keyToCheck) {
		// Returns false when no keys are held, for a null key, or for keys that have no
		// RestrictedRawKey equivalent.
		if (!keyToCheck.HasValue || ((pressedKeys == null) || (pressedKeys.Count <= 0))) {
			return false;
		}

		ushort keyValue = (ushort) keyToCheck;

		return Enum.IsDefined(typeof(RestrictedRawKey), keyValue) && pressedKeys.Contains((RestrictedRawKey) keyValue);
	}

	/// <summary>
	/// Get a list of all currently pressed keys.
	/// </summary>
	/// <returns></returns>
	public List<RestrictedRawKey> GetPressedKeys() {
		// Returns the internal list itself, not a copy. Callers see later changes, and any change
		// a caller makes alters the held-key state.
		if (pressedKeys != null) {
			return pressedKeys;
		}

		return new List<RestrictedRawKey>();
	}

	/// <summary>
	/// Check if any inactive hotkeys should be activated.
	/// </summary>
	/// <param name="pressedKey"></param>
	private void CheckForActivatedHotkeys(RestrictedRawKey pressedKey) {
		// When the main model turns keyboard hotkeys off, item hotkeys are blocked too. With no
		// main model loaded, the check is skipped.
		if ((mainModel != null) && !mainModel.ModelJSON.HotkeySettings.UseKeyboardHotkeys) {
			return;
		}

		//Hotkeys without any keyboard trigger must not run when the "None" key is reported, so filter these out.

		foreach (HotkeyEntry entry in hotkeys) {
			Hotkey hotkey = entry.Hotkey;

			// With no trigger set, all three slots equal 0. These hotkeys are excluded so that a
			// key reported as 0 does not match them.
			bool allKeysEmpty = ((hotkey.Trigger1 == 0x00) && (hotkey.Trigger2 == 0x00) && (hotkey.Trigger3 == 0x00));

			if ((hotkey.Trigger1.Equals(pressedKey) || hotkey.Trigger2.Equals(pressedKey) || hotkey.Trigger3.Equals(pressedKey)) && !allKeysEmpty) {
				bool key1Active = CheckIfHotkeyTriggerKeyActive(hotkey.Trigger1);
				bool key2Active = CheckIfHotkeyTriggerKeyActive(hotkey.Trigger2);
				bool key3Active = CheckIfHotkeyTriggerKeyActive(hotkey.Trigger3);

				//if hotkey trigger has been pressed
				if ((key1Active && key2Active && key3Active) && (hotkey.Cooldown < 0)) {
					if (entry.IsActive) {
						// Non-global hotkeys run only while the app has focus.
						bool globalTriggerModeNotAllowed = !entry.IsGlobal && !FocusHelper.AppHasFocus;

						bool isItem = entry.ForLive2DItem;

						// Item hotkeys run from the keyboard only if the item's settings allow
						// normal hotkey triggers.
						bool itemLocalHotkeyTriggerAllowed = (isItem && entry.Model.ModelJSON.ItemSettings != null) && entry.Model.ModelJSON.ItemSettings.AllowNormalHotkeyTriggers;

						//Live2D Item "Allow local hotkey triggers" setting is used to check these (if model is a Live2D Item)
						if (!isItem || (isItem && itemLocalHotkeyTriggerAllowed)) {
							if (!globalTriggerModeNotAllowed) {
								// Entries are only queued here. The next Update executes them,
								// subject to the recording flag.
								if (!activeHotkeys.Contains(entry)) {
									hotkey.Cooldown = 3; //some bug cause repeat triggerings of the same hotkeys at times: throttle for 3 frames seems to fix (only relevant when gesture is enabled)

									activeHotkeys.Add(entry);
								}
							}
							else {
								Logger.Log(DEBUG_TAG, "Local hotkey \"" + hotkey.HotkeyName + "\" ignored because window is not focused.");
							}
						}
					}
					else {
						Logger.Log(DEBUG_TAG, "Inactive hotkey \"" + hotkey.HotkeyName + "\" triggered. Ignored.");
					}
				}
			}
		}
	}

	/// <summary>
	/// Check if any expressions with "remove on key up" flags should be deactivated.
	/// </summary>
	private void CheckForDeactivatedHotkeys() {
		// With no main model, nothing is deactivated, and both sets keep their entries.
		if (mainModel == null) {
			return;
		}

		// Gesture-ended expressions are always removed from the main model. Their key-up entries
		// are dropped so the loop below does not handle them a second time.
		foreach (HotkeyEntry expressionEntry in expressionsToDeactivateBecauseGestureNotDetectedAnymore) {
			Live2DExpression exp = null;
			if (expressionEntry.Hotkey.Action.IsExp() && (mainModel.Expressions.TryGetValue(expressionEntry.File, out exp) && (exp != null))) {
				mainModel.ExpressionMixer.RemoveExpression(exp);

				toggleableHotkeyTurnedOff(expressionEntry, mainModel, expressionEntry.TriggeredByItemAction);
				
				if (expressionsAndEffectsToDeactivateAfterKeyUp.Contains(expressionEntry)) {
					expressionsAndEffectsToDeactivateAfterKeyUp.Remove(expressionEntry);
				}
			}
		}
		
		expressionsToDeactivateBecauseGestureNotDetectedAnymore.Clear();

		// The loop works on a snapshot because entries are removed during it. The Contains check
		// skips entries already removed before they are reached.
		foreach (HotkeyEntry entry in expressionsAndEffectsToDeactivateAfterKeyUp.ToList()) {
			if (!expressionsAndEffectsToDeactivateAfterKeyUp.Contains(entry)) {
				//key has been removed before this was triggered
				continue;
			}

			Hotkey hotkey = entry.Hotkey;

			Live2DExpression exp = null;

			VTubeStudioModel model = entry.Model;

			// Only expression entries still flagged DeactivateAfterKeyUp whose expression exists
			// on the stored model qualify.
			bool hotkeyExp = hotkey.Action.IsExp() && entry.DeactivateAfterKeyUp && (model.Expressions.TryGetValue(entry.File, out exp));

			//deactivate this trigger's expression
			bool anyTriggerSet = (hotkey.Trigger1 != 0) || (hotkey.Trigger2 != 0) || (hotkey.Trigger3 != 0);

			// Releasing any one set trigger ends the combo. For Ctrl+E, releasing Ctrl alone is
			// enough. An entry with no triggers, such as one started by API or gesture, ends on
			// any key release.
			bool triggerNotActiveAnymore = !anyTriggerSet
				|| ((hotkey.Trigger1 != 0) && !CheckIfHotkeyTriggerKeyActive(hotkey.Trigger1))
				|| ((hotkey.Trigger2 != 0) && !CheckIfHotkeyTriggerKeyActive(hotkey.Trigger2))
				|| ((hotkey.Trigger3 != 0) && !CheckIfHotkeyTriggerKeyActive(hotkey.Trigger3));

			// The expression is removed from the model stored when it was activated, which may be
			// an item model.
			if (hotkeyExp && (exp != null) && triggerNotActiveAnymore) {
				//Removed key is part of hotkey combo
				model.ExpressionMixer.RemoveExpression(exp);

				toggleableHotkeyTurnedOff(entry, model, entry.TriggeredByItemAction);

				expressionsAndEffectsToDeactivateAfterKeyUp.Remove(entry);
			}
		}
	}

	/// <summary>
	/// Switch to idle animation.
	/// </summary>
	/// <param name="idleAnimation"></param>
	/// <param name="model"></param>
	private void SwitchToIdleAnimation(Live2DAnimation idleAnimation, VTubeStudioModel model) {
		// Item models switch their idle animation directly. The main model's switch goes through
		// the model metadata UI so that it is stored there.
		if (model != mainModel) { //for item models the animation will be set as the saved type instantly
			model.ModelAnimator.PlayAnimation(model, idleAnimation, Live2DAnimationType.IdleAnimation, false, -1f);
		} else {
			modelMetaDataItem.NormalIdleAnimationSwitchTriggeredByHotkey(idleAnimation);
		}
	}

	/// <summary>
	/// Trigger one shot animation.
	/// </summary>
	/// <param name="oneShotAnimation"></param>
	/// <param name="stopsOnLastFrame"></param>
	/// <param name="fadeOutAfter"></param>
	/// <param name="model"></param>
	private void PlayOneShotAnimation(Live2DAnimation oneShotAnimation, bool stopsOnLastFrame, float fadeOutAfter, VTubeStudioModel model) {
		// fadeOutAfter is -1 when no timed fade-out is wanted. stopsOnLastFrame holds the final
		// frame.
		model.ModelAnimator.PlayAnimation(model, oneShotAnimation, Live2DAnimationType.OneShotAnimation, stopsOnLastFrame, fadeOutAfter);
	}

	/// <summary>
	/// Remove a hotkey if it's an expression.
	/// </summary>
	/// <param name="expressionHotkey"></param>
	public void RemoveHotkeyIfExpression(Hotkey expressionHotkey) {
		// Acts only on ToggleExpression hotkeys, and only on the main model's expressions.
		bool expression = expressionHotkey.Action == HotkeyAction.ToggleExpression;

		Live2DExpression exp;
		bool expExists = mainModel.Expressions.TryGetValue(expressionHotkey.File, out exp);

		if (expression && expExists) {
			Logger.Log(DEBUG_TAG, "Deactivated expression \"" + expressionHotkey.File + "\".");
			mainModel.ExpressionMixer.RemoveExpression(exp);
		}
	}

	/// <summary>
	/// Switch expression on/off.
	/// </summary>
	/// <param name="model"></param>
	/// <param name="expression"></param>
	/// <param name="canSaveExpression"></param>
	private void ChangeExpression(VTubeStudioModel model, Live2DExpression expression, bool canSaveExpression) {
		// lastSetByAPI is cleared in both directions, so the expression no longer counts as set by
		// an API client. Only activation passes canSaveExpression on.
		if (expression.active) {
			expression.lastSetByAPI = String.Empty;

			model.ExpressionMixer.RemoveExpression(expression);
			Logger.Log(DEBUG_TAG, "Deactivated expression.");
		} else {
			expression.lastSetByAPI = String.Empty;

			model.ExpressionMixer.AddExpression(expression, canSaveExpression);
			Logger.Log(DEBUG_TAG, "Activated expression.");
		}
	}

	/// <summary>
	/// Send key-down event if focused and notify the macOS background key manager if needed.
	/// </summary>
	/// <param name="keyCode"></param>
	public void ForegroundKeyDown(KeyCode keyCode) {
		// On macOS, every foreground key event is reported to the background key manager, even
		// when foreground hotkeys are off.
		if (PlatformHelper.IsMac) {
			macOSBackgroundKeyManager.ReceivedNormalKeypressEvent();
		}
		
		if (useForegroundHotkeys) {
			// KeyCodes with no raw-key translation are ignored.
			RawKey? raw = RawKeyTranslator.GetRawKeyFromKeyCode(keyCode);

			if (raw.HasValue) {
				HandleKeyDown(raw.Value);
			}
		}
	}

	/// <summary>
	/// Send key-up event if focused and notify the macOS background key manager if needed.
	/// </summary>
	/// <param name="keyCode"></param>
	public void ForegroundKeyUp(KeyCode keyCode) {
		// Mirrors ForegroundKeyDown for key releases.
		if (PlatformHelper.IsMac) {
			macOSBackgroundKeyManager.ReceivedNormalKeypressEvent();
		}

		if (useForegroundHotkeys) {
			RawKey? raw = RawKeyTranslator.GetRawKeyFromKeyCode(keyCode);

			if (raw.HasValue) {
				HandleKeyUp(raw.Value);
			}
		}
	}

	/// <summary>
	/// Sets the timer to -1 and removes the entry, so Update never deactivates it. The expression
	/// or effect stays on.
	/// </summary>
	public void CancelHotkeyDeactivationCountdown(HotkeyEntry hotkeyEntry) {
		hotkeyEntry.Hotkey.TimeLeftToDeactivation = -1; //no longer deactivate after delay

		expressionAndEffectDeactivationAfterTimeList.Remove(hotkeyEntry);
	}

	/// <summary>
	/// Searches the stored hotkeys of the item model or the main model, not the live hotkeys list.
	/// An ID must match exactly. A name matches after trimming and lowercasing, so " Smile " finds
	/// "smile".
	/// </summary>
	private HotkeyEntry getHotkeyByIDOrName(string hotkeyID, VTubeStudioModel itemModel = null) {
		if ((hotkeyID == null) || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyID) || ((itemModel == null) && (mainModel == null))) {
			return null;
		}

		ModelDefinitionJSON modelJSON = (itemModel == null) ? mainModel.ModelJSON : itemModel.ModelJSON;

		string hotkeyIDParsed = StringHelper.TrimAndLower(hotkeyID);

		foreach (HotkeyEntry hke in modelJSON.Hotkeys) {
			if (hotkeyID.Equals(hke.HotkeyID) || (hke.Name != null && hotkeyIDParsed.Equals(StringHelper.TrimAndLower(hke.Name)))) {
				return hke;
			}
		}

		return null;
	}

	/// <summary>
	/// Currently the only condition is that a main model is loaded.
	/// </summary>
	private bool ModelCurrentlyAcceptsHotkeyExecution() {
		return (mainModel != null);
	}

	/// <summary>
	/// Queue an API scheduled event for execution in next update frame.
	/// </summary>
	/// <param name="apiHotkeyEvent"></param>
	public void ScheduleForExecution(APITriggeredHotkeyEvent apiHotkeyEvent) {
		// The event is not checked here. Update validates it when it is dequeued.
		apiScheduledHotkeyEvents.Enqueue(apiHotkeyEvent);
	}

	/// <summary>
	/// Schedule a hotkey execution result event for sending to API clients if this platform uses them.
	/// </summary>
	/// <param name="apiScheduledHotkeyEvent"></param>
	/// <param name="hotkeyEntry"></param>
	/// <param name="executionResult"></param>
	private void SendHotkeyResultEvent(APITriggeredHotkeyEvent apiScheduledHotkeyEvent, HotkeyEntry hotkeyEntry, HotkeyEventExecutionResult executionResult) {
		// Results are published only on desktop. Smartphone builds drop them.
		if (PlatformHelper.IsDesktop) {
			if (hotkeyExecutionResultEvent != null) {
				bool isAPI = (apiScheduledHotkeyEvent != null);
				
				hotkeyExecutionResultEvent.Invoke(apiScheduledHotkeyEvent, hotkeyEntry, executionResult, isAPI);
			}
		}
	}

	/// <summary>
	/// Actions that cannot be toggled play their sound on every execution. Toggleable ones play
	/// through toggleableHotkeyTurnedOn and toggleableHotkeyTurnedOff when their state actually
	/// changes.
	/// </summary>
	private void anyHotkeyTriggered(HotkeyEntry hotkeyEntry, VTubeStudioModel model, bool isItem) {
		if (hotkeyEntry == null || hotkeyEntry.Hotkey == null) {
			return;
		}

		if (!hotkeyEntry.Hotkey.Action.CanBeToggled()) {
			if (PlatformHelper.SupportsSound) {
				SingletonMonoBehaviour<SoundHotkeyConfig>.Instance().HotkeyExecuted(model, hotkeyEntry, playingToggleOn:false);
			}
		}
	}

	/// <summary>
	/// Asks SoundHotkeyConfig to play the hotkey's sound when a toggleable action has just been
	/// switched on.
	/// </summary>
	private void toggleableHotkeyTurnedOn(HotkeyEntry hotkeyEntry, VTubeStudioModel model, bool isItem) {
		if (hotkeyEntry == null || hotkeyEntry.Hotkey == null) {
			return;
		}

		if (PlatformHelper.SupportsSound) {
			SingletonMonoBehaviour<SoundHotkeyConfig>.Instance().HotkeyExecuted(model, hotkeyEntry, playingToggleOn:false);
		}
	}

	/// <summary>
	/// Asks SoundHotkeyConfig to handle deactivation when a toggleable action ends, whether by
	/// key-up, timer, gesture or a second press.
	/// </summary>
	private void toggleableHotkeyTurnedOff(HotkeyEntry hotkeyEntry, VTubeStudioModel model, bool isItem) {
		if (hotkeyEntry == null || hotkeyEntry.Hotkey == null) {
			return;
		}

		if (PlatformHelper.SupportsSound) {
			SingletonMonoBehaviour<SoundHotkeyConfig>.Instance().HotkeyDeactivated(model, hotkeyEntry);
		}
	}
}
