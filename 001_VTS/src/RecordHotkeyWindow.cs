/*
 * Runs a modal window for capturing hotkeys. TurnOn and TurnOn_Mouse only show instructions, while
 * GetKeyCombo opens a recording session that fills up to three key slots. The slots can come from
 * keys held each frame, from keys passed in as already assigned, or from a manual list picker
 * opened by the pencil buttons. Update does the live capture, ignoring new mouse clicks over UI
 * tagged to block them, and compares the slot contents with the hotkeys of a given model to show a
 * conflict warning. DoneClicked hands the de-duplicated slot keys to the caller's callback, and
 * CancelClicked hands an empty list; both clear the session references and close the window. The
 * manager's HotkeyIsBeingRecorded is set true when a session starts and false when it is confirmed
 * or canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A window used to display instructions for hotkey recording.
/// When active, records pressed keys and sends them to the callback.
/// </summary>
public class RecordHotkeyWindow : MonoBehaviour
{
    private const string LOG_TAG = "[HotkeyRecorder]";
    private const string TAG_DO_NOT_RECORD_CLICK = "BlockRecordMouseHotkeys";

    /// <summary>
    /// Outcome passed to the GetKeyCombo callback: Done with the recorded keys, or Canceled with an
    /// empty list.
    /// </summary>
    public enum HotkeyRecordResult : int
    {
        Done,
        Canceled
    }

    /// <summary>
    /// Set by GetKeyCombo; Update, the pencil picker and the callback paths in DoneClicked and
    /// CancelClicked act only while it is true.
    /// </summary>
    private bool recordingMultipleKeys = false;
    /// <summary>
    /// Holds the slot index 0 to 2 chosen through the pencil picker while that picker is open, or
    /// -1 when none is chosen; while it is not -1, Update records nothing.
    /// </summary>
    private int activeManualKeyInput = -1;
    /// <summary>
    /// Holds keys seen held in earlier frames and not yet released, so a key held across many
    /// frames is handled only on the frame it first appears.
    /// </summary>
    private List<RestrictedRawKey> keysCheckedLastFrame = new List<RestrictedRawKey>();

    [SerializeField] public Lean.Gui.LeanWindow window;
    [SerializeField] public HotkeyManager hotkeys;
    [SerializeField] public ConfigTab_Hotkeys hotkeyTab;
    [SerializeField] public TextMeshProUGUI pleasePressText;
    [SerializeField] public TextMeshProUGUI cancelButtonText;
    [SerializeField] public RawImage keyboardImage;
    [SerializeField] public RawImage mouseImage;

    [SerializeField] public GameObject HotkeyUIHolder;
    [SerializeField] public ClearableHotkeyUI HotkeyUI1;
    [SerializeField] public ClearableHotkeyUI HotkeyUI2;
    [SerializeField] public ClearableHotkeyUI HotkeyUI3;

    [SerializeField] public GameObject WarningArea;
    [SerializeField] public TextMeshProUGUI WarningText;

    [SerializeField] public RectTransform MainPanel;

    [SerializeField] public GameObject DoneButton;
    [SerializeField] public GameObject CancelButton;
    [SerializeField] public GameObject ResetButton;


    /// <summary>
    /// Set in Awake, so Instance() and getCurrentlyHeldKeys depend on Awake having run.
    /// </summary>
    private static RecordHotkeyWindow _instance;

    /// <summary>
    /// Session state set by GetKeyCombo and cleared by DoneClicked and CancelClicked; vtsModel and
    /// recordingForHotkey only feed the conflict check in Update.
    /// </summary>
    private Action<HotkeyRecordResult, List<RestrictedRawKey>> keyRecordDoneCallback;
    private VTubeStudioModel vtsModel;
    private Hotkey recordingForHotkey;

    /// <summary>
    /// Starts hidden: the canvas group is made transparent and the window turned off before any
    /// TurnOn call.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        activeManualKeyInput = -1;

        GetComponent<CanvasGroup>().alpha = 0f;
        window.TurnOff();

        // Reset the window's left/right offsets
        RectTransform rt = (RectTransform)transform;
        rt.SetLeft(0);
        rt.SetRight(0);
    }

    /// <summary>
    /// Returns null until Awake has run.
    /// </summary>
    public static RecordHotkeyWindow Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Only the vertical size of the main panel changes. The requested height goes through
    /// ClampBetween with bounds 200 and 5000, and the heights 1100 and 1650 used in this class lie
    /// inside them.
    /// </summary>
    private void setWindowHeight(int windowHeight)
    {
        Vector2 sizeDelta = MainPanel.sizeDelta;
        sizeDelta.y = windowHeight.ClampBetween(200, 5000);
        MainPanel.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// Shows the keyboard instruction state with only the Cancel button. GetKeyCombo calls this
    /// first and then overrides the text, height and buttons, so that order must be kept.
    /// </summary>
    public void TurnOn()
    {
        activeManualKeyInput = -1;

        // UI setup
        cancelButtonText.text = L.GetString("cancel");
        keyboardImage.enabled = true;
        mouseImage.enabled = false;
        pleasePressText.text = L.GetString("press_hotkey_please");

        HotkeyUIHolder.SetActive(false);
        HotkeyUI1.ClearText();
        HotkeyUI2.ClearText();
        HotkeyUI3.ClearText();

        WarningArea.SetActive(false);
        setWindowHeight(1100);

        DoneButton.SetActive(false);
        CancelButton.SetActive(true);
        ResetButton.SetActive(false);
        // Offsets of 40 belong to this single-button layout; GetKeyCombo moves both buttons to 640
        // for the three-button layout.
        DoneButton.GetComponent<RectTransform>().SetLeft(40f);
        CancelButton.GetComponent<RectTransform>().SetRight(40f);

        window.TurnOn();
    }

    /// <summary>
    /// Turns the window on with instructions for mouse input.
    /// </summary>
    public void TurnOn_Mouse(string buttonTextOverride = null)
    {
        activeManualKeyInput = -1;

        // A null, empty or whitespace-only override falls back to the localized cancel text, so
        // passing "  " shows the default label.
        if (buttonTextOverride == null || buttonTextOverride.IsNullOrEmptyOrWhitespace())
        {
            cancelButtonText.text = L.GetString("cancel");
        }
        else
        {
            cancelButtonText.text = buttonTextOverride;
        }
        
        keyboardImage.enabled = false;
        mouseImage.enabled = true;
        pleasePressText.text = L.GetString("press_hotkey_mouse_please");

        HotkeyUIHolder.SetActive(false);
        HotkeyUI1.ClearText();
        HotkeyUI2.ClearText();
        HotkeyUI3.ClearText();

        setWindowHeight(1100);

        DoneButton.SetActive(false);
        CancelButton.SetActive(true);
        ResetButton.SetActive(false);
        DoneButton.GetComponent<RectTransform>().SetLeft(40f);
        CancelButton.GetComponent<RectTransform>().SetRight(40f);

        window.TurnOn();
    }

    public void CancelClicked()
    {
        // If a web item is waiting for a back/forward key, that recording is finished with
        // KeyCode.None before this window closes.
        if (PlatformHelper.SupportsWebItems)
        {
            WebItemController webController = WebItemController.Instance();
            if (webController != null && webController.CurrentlyRecordingBackForwardKey())
            {
                WebItemController.Instance().FinishKeyRecord(KeyCode.None);
            }
        }

        // A cancel reports Canceled with an empty list rather than null.
        if (recordingMultipleKeys)
        {
            hotkeys.HotkeyIsBeingRecorded(false);
            Debug.Log(LOG_TAG + " Hotkey record result: Canceled.");
            keyRecordDoneCallback?.Invoke(HotkeyRecordResult.Canceled, new List<RestrictedRawKey>());
        }

        activeManualKeyInput = -1;
        
        // Clearing the references ends the session, so a later click cannot reach the same
        // callback and Update stops checking conflicts against this model.
        vtsModel = null;
        recordingForHotkey = null;
        keyRecordDoneCallback = null;

        window.TurnOff();
    }

    public void DoneClicked()
    {
        if (PlatformHelper.SupportsWebItems)
        {
            WebItemController webController = WebItemController.Instance();
            if (webController != null && webController.CurrentlyRecordingBackForwardKey())
            {
                WebItemController.Instance().FinishKeyRecord(KeyCode.None);
            }
        }

        if (recordingMultipleKeys)
        {
            hotkeys.HotkeyIsBeingRecorded(false);

            // Slots are read in order 1 to 3, skipping empty ones and None and dropping repeats,
            // so slots holding A, None and A yield just [A].
            List<RestrictedRawKey> keys = new List<RestrictedRawKey>();
            RestrictedRawKey? value1 = HotkeyUI1.GetKey();
            if (value1 != null && value1.HasValue && value1.Value != RestrictedRawKey.None)
            {
                keys.AddIfNotContained(value1.Value);
            }
            RestrictedRawKey? value2 = HotkeyUI2.GetKey();
            if (value2 != null && value2.HasValue && value2.Value != RestrictedRawKey.None)
            {
                keys.AddIfNotContained(value2.Value);
            }
            RestrictedRawKey? value3 = HotkeyUI3.GetKey();
            if (value3 != null && value3.HasValue && value3.Value != RestrictedRawKey.None)
            {
                keys.AddIfNotContained(value3.Value);
            }

            // The list is passed even when empty, so clearing all slots with Reset and pressing
            // Done reports Done with an empty list.
            keyRecordDoneCallback?.Invoke(HotkeyRecordResult.Done, keys);
        }
        activeManualKeyInput = -1;

        // Cleanup
        vtsModel = null;
        recordingForHotkey = null;
        keyRecordDoneCallback = null;

        window.TurnOff();
    }

    /// <summary>
    /// Empties the three slots without ending the session. Update then fills them again from slot
    /// 1, but keys still held are not re-added until they are released and pressed again.
    /// </summary>
    public void ResetButtonClicked()
    {
        HotkeyUI1.ClearText();
        HotkeyUI2.ClearText();
        HotkeyUI3.ClearText();
    }

    private void Update()
    {
        if (!recordingMultipleKeys)
        {
            return;
        }

        // The picker callback resets this to -1 on every path, which resumes live capture.
        if (activeManualKeyInput != -1)
        {
            // Ignore input if using "add key" button with menu
            return;
        }

        // At most three keys are taken, matching the three slots.
        List<RestrictedRawKey> currentKeys = getCurrentlyHeldKeys(3);
        if (currentKeys == null)
        {
            currentKeys = new List<RestrictedRawKey>();
        }

        // Dropping released keys from the last-frame list lets a key be handled again when it is
        // next pressed. For example, A held for ten frames is processed once, then again after
        // release and re-press.
        List<RestrictedRawKey> keysNoLongerHeld = new List<RestrictedRawKey>();
        foreach (var key in keysCheckedLastFrame)
        {
            if (!currentKeys.Contains(key))
            {
                keysNoLongerHeld.Add(key);
            }
        }
        keysCheckedLastFrame.RemoveAll(x => keysNoLongerHeld.Contains(x));

        if (currentKeys.HasItems())
        {
            // Raycasts all UI under the mouse. If any hit object's tag contains the block tag,
            // ignoring case, new mouse-button presses this frame are not put into slots, so a
            // click on such controls is not recorded as a key.
            bool mouseClickedOnNoRecord = false;
            if (EventSystem.current != null)
            {
                PointerEventData pData = new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition
                };
                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pData, results);

                if (results.Count > 0)
                {
                    foreach (var raycast in results)
                    {
                        if (raycast.gameObject != null && raycast.gameObject.tag != null && raycast.gameObject.tag.Contains(TAG_DO_NOT_RECORD_CLICK, StringComparison.OrdinalIgnoreCase))
                        {
                            mouseClickedOnNoRecord = true;
                            break;
                        }
                    }
                }
            }

            foreach (var key in currentKeys)
            {
                // A key is marked as seen even when it is skipped below. As a result, a mouse
                // button pressed over blocked UI stays ignored until it is released, even if the
                // pointer moves away.
                if (!keysCheckedLastFrame.Contains(key))
                {
                    keysCheckedLastFrame.Add(key);
                    // Keyboard and controller keys pass regardless of the raycast; only the three
                    // mouse buttons are filtered. Accepted keys fill the first free slot. With all
                    // three slots taken a new key is dropped, and a key already in any slot is not
                    // added again.
                    if (!mouseClickedOnNoRecord || (key != RestrictedRawKey.LeftMouseButton && key != RestrictedRawKey.RightMouseButton && key != RestrictedRawKey.MiddleMouseButton))
                    {
                        // If the key isn't already being used
                        if (!HotkeyUI1.HasThisKey(key) && !HotkeyUI2.HasThisKey(key) && !HotkeyUI3.HasThisKey(key))
                        {
                            // Put key in UI element, if there's space
                            if (!HotkeyUI1.HasValidKey())
                            {
                                HotkeyUI1.SetTextFromKey(key);
                            }
                            else if (!HotkeyUI2.HasValidKey())
                            {
                                HotkeyUI2.SetTextFromKey(key);
                            }
                            else if (!HotkeyUI3.HasValidKey())
                            {
                                HotkeyUI3.SetTextFromKey(key);
                            }
                        }
                    }
                }
            }
        }

        // Check for hotkey conflicts
        Hotkey conflict = null;
        // This check runs every frame of a recording session, but only when a model with a hotkey
        // list was given to GetKeyCombo.
        int conflicts = 0;
        if (vtsModel != null && vtsModel.ModelJSON != null && vtsModel.ModelJSON.Hotkeys != null)
        {
            List<RestrictedRawKey> inputKeys = new List<RestrictedRawKey>();
            RestrictedRawKey? value1 = HotkeyUI1.GetKey();
            if (value1 != null && value1.HasValue && value1.Value != RestrictedRawKey.None)
            {
                inputKeys.AddIfNotContained(value1.Value);
            }
            RestrictedRawKey? value2 = HotkeyUI2.GetKey();
            if (value2 != null && value2.HasValue && value2.Value != RestrictedRawKey.None)
            {
                inputKeys.AddIfNotContained(value2.Value);
            }
            RestrictedRawKey? value3 = HotkeyUI3.GetKey();
            if (value3 != null && value3.HasValue && value3.Value != RestrictedRawKey.None)
            {
                inputKeys.AddIfNotContained(value3.Value);
            }

            // Each model hotkey other than the one being edited is compared with the slot keys
            // using its non-None, de-duplicated triggers. An empty key set on either side never
            // counts as a conflict.
            foreach (HotkeyEntry eHotkey in vtsModel.ModelJSON.Hotkeys)
            {
                List<RestrictedRawKey> checkKeys = new List<RestrictedRawKey>();
                Hotkey hotkey = eHotkey.Hotkey;
                if (eHotkey != null)
                {
                    if (recordingForHotkey == null || recordingForHotkey != hotkey)
                    {
                        if (hotkey.Trigger1 != RestrictedRawKey.None)
                        {
                            checkKeys.AddIfNotContained(hotkey.Trigger1);
                        }
                        if (hotkey.Trigger2 != RestrictedRawKey.None)
                        {
                            checkKeys.AddIfNotContained(hotkey.Trigger2);
                        }
                        if (hotkey.Trigger3 != RestrictedRawKey.None)
                        {
                            checkKeys.AddIfNotContained(hotkey.Trigger3);
                        }

                        if (inputKeys.Count > 0 && checkKeys.Count > 0 && inputKeys.EnumListsContainSameElementsIgnoreOrder(checkKeys))
                        {
                            ++conflicts;
                            if (conflict == null)
                            {
                                conflict = hotkey;
                            }
                        }
                    }
                }
            }
        }

        // Only the first conflicting hotkey is named; the others are summarized as a count, so 3
        // conflicts give " (+2)" and 1 gives nothing. A blank name is shown as "-".
        if (conflicts > 0 && conflict != null)
        {
            WarningArea.SetActive(true);
            string conflictName = conflict.HotkeyName == null || conflict.HotkeyName.IsNullOrEmptyOrWhitespace() ? "-" : conflict.HotkeyName.Trim();
            string conflictAction = HotkeyStringHelper.GetLocalizedHotkeyAction(conflict.Action);
            string andMore = conflicts == 1 ? string.Empty : string.Format(" (+{0})", conflicts - 1);
            string warningTxt = string.Format(L.GetString("hotkey_combo_taken_g"), conflictName.GetInQuotes().EmphasisNonBold(), conflictAction.GetInQuotes().EmphasisNonBold()) + andMore.GetWithAlphaModified(0.63f);
            WarningText.text = warningTxt;
        }
        else
        {
            WarningArea.SetActive(false);
            WarningText.text = string.Empty;
        }
    }

    /// <summary>
    /// Starts a recording session. It is rejected with an error log, and without calling the
    /// callback, when the window is already on or doneCallback is null.
    /// </summary>
    public void GetKeyCombo(Action<HotkeyRecordResult, List<RestrictedRawKey>> doneCallback, List<RestrictedRawKey> previousKeys, VTubeStudioModel vtsModelWithHotkeys = null, Hotkey recordingForThisHotkey = null)
    {
        if (window.On || doneCallback == null)
        {
            Debug.LogError(LOG_TAG + " Failed to start recording hotkey. Callback invalid or window already open.");
            return;
        }

        Debug.Log(LOG_TAG + " Starting hotkey recording...");
        // TurnOn resets the shared UI first; everything below overrides it for the three-slot
        // layout.
        TurnOn();
        this.keyRecordDoneCallback = doneCallback;

        pleasePressText.text = L.GetString("hotkey_record_up_to_three");
        keyboardImage.enabled = true;
        mouseImage.enabled = false;

        // If we have a VTS model with hotkeys, we can warn if recording would collide with existing hotkeys
        this.vtsModel = vtsModelWithHotkeys;
        this.recordingForHotkey = recordingForThisHotkey;

        setWindowHeight(1650);

        DoneButton.SetActive(true);
        DoneButton.GetComponent<RectTransform>().SetLeft(640f);
        CancelButton.SetActive(true);
        CancelButton.GetComponent<RectTransform>().SetRight(640f);
        ResetButton.SetActive(true);

        // Forgetting keys from any earlier session makes keys already held now count as new
        // presses in the first Update.
        keysCheckedLastFrame.Clear();

        if (previousKeys == null)
        {
            previousKeys = new List<RestrictedRawKey>();
        }

        HotkeyUIHolder.SetActive(true);
        HotkeyUI1.ClearText();
        HotkeyUI2.ClearText();
        HotkeyUI3.ClearText();

        // Preprogram hotkeys if user opened key recording for hotkey that already has the keys
        foreach (var key in previousKeys)
        {
            // Previous keys prefill the slots in order, skipping None, and anything beyond three
            // is ignored. Unlike live capture, this loop does not check whether a key is already
            // in a slot.
            if (key == RestrictedRawKey.None)
            {
                continue;
            }

            if (!HotkeyUI1.HasValidKey())
            {
                HotkeyUI1.SetTextFromKey(key);
            }
            else if (!HotkeyUI2.HasValidKey())
            {
                HotkeyUI2.SetTextFromKey(key);
            }
            else if (!HotkeyUI3.HasValidKey())
            {
                HotkeyUI3.SetTextFromKey(key);
            }
        }

        // Paired with HotkeyIsBeingRecorded(false) in DoneClicked and CancelClicked.
        hotkeys.HotkeyIsBeingRecorded(true);
        recordingMultipleKeys = true;
    }

    /// <summary>
    /// Returns keyboard keys from the manager first, then fills any remaining room with held
    /// controller keys. A maxKeys at or below zero means 1000; otherwise it goes through
    /// ClampBetween(1, 1000). With maxKeys 3, two pressed keyboard keys and two held controller
    /// buttons, the result is the two keyboard keys plus the first controller button.
    /// </summary>
    private static List<RestrictedRawKey> getCurrentlyHeldKeys(int maxKeys = -1)
    {
        List<RestrictedRawKey> keys = _instance.hotkeys.GetPressedKeys().ToList();
        maxKeys = maxKeys <= 0 ? 1000 : maxKeys.ClampBetween(1, 1000);
        if (keys.Count > maxKeys)
        {
            keys = keys.Take(maxKeys).ToList();
        }

        // If controllers are enabled, add 'held down' buttons as well
        if (PlatformHelper.SupportsControllerInput)
        {
            var controllerPressedKeys = ControllerData.GetPressedKeys();
            int controllerKeysToAdd = maxKeys - keys.Count;
            if (controllerKeysToAdd > 0 && controllerPressedKeys.Count > 0)
            {
                keys.AddRange(controllerPressedKeys.Take(controllerKeysToAdd));
            }
        }

        return keys;
    }

    /// <summary>
    /// Opens the generic list picker for one slot, numbered 0 to 2. It does nothing outside a
    /// recording session or when the picker is not ready.
    /// </summary>
    public void ClickedPencilButton(int clearableHotkeyUINumber)
    {
        ItemSelectionProxy genericItemSelector = ItemSelectionProxy.Instance();
        if (!recordingMultipleKeys || genericItemSelector == null || !genericItemSelector.IsReadyToShow())
        {
            return;
        }

        // Get a list of RestrictedRawKeys to show selectable in the selection window
        List<GenericSelectionItemMetadata<RestrictedRawKey>> genericSelectableKeys = new List<GenericSelectionItemMetadata<RestrictedRawKey>>();
        // Every enum value is offered except the delimiter. Values 208 and above count as
        // controller buttons here and are listed only when controller input is supported.
        foreach (RestrictedRawKey key in Enum.GetValues(typeof(RestrictedRawKey)))
        {
            var genericObj = new GenericSelectionItemMetadata<RestrictedRawKey>();
            genericObj.ItemGenericObject = key;
            genericObj.ItemText = key.ToString();

            // Only show controller buttons if controller input is supported
            bool isControllerButton = (ushort)key >= 208;
            if (!isControllerButton || isControllerButton && PlatformHelper.SupportsControllerInput)
            {
                if (key != RestrictedRawKey.DELIMITER_CONTROLLER_CUTOFF)
                {
                    genericSelectableKeys.Add(genericObj);
                }
            }
        }

        string subtitle = L.GetString("select_hotkey_explanation_text");

        // The slot is remembered only if the picker actually opened, so a failed start leaves live
        // capture running.
        bool startedKeySelection = genericItemSelector.StartGenericListSelection<RestrictedRawKey>(keySelectionDone, genericSelectableKeys, subtitle);
        if (startedKeySelection)
        {
            activeManualKeyInput = clearableHotkeyUINumber;
        }
    }

    /// <summary>
    /// Any failure, a negative ID, a missing item or the delimiter only resets the slot index,
    /// which resumes live capture in Update.
    /// </summary>
    private void keySelectionDone(bool success, int selectedID, GenericSelectionItemMetadata<RestrictedRawKey> selectedItem)
    {
        if (!success || selectedID < 0 || selectedItem == null || selectedItem.ItemGenericObject == RestrictedRawKey.DELIMITER_CONTROLLER_CUTOFF)
        {
            activeManualKeyInput = -1;
            return;
        }

        // The slot index is read before it is reset, since it is cleared on every path out of this
        // method.
        int activeNumber = this.activeManualKeyInput;
        activeManualKeyInput = -1;
        RestrictedRawKey key = selectedItem.ItemGenericObject;

        // Put key in UI element, if there's space
        if (!HotkeyUI1.HasThisKey(key) && !HotkeyUI2.HasThisKey(key) && !HotkeyUI3.HasThisKey(key))
        {
            // The chosen key goes only into the slot that was clicked, and only if that slot is
            // empty and no slot already holds the key; otherwise it is dropped. For example,
            // picking A for slot 1 while slot 0 holds A does nothing. Numbers other than 0 to 2
            // change nothing.
            if (activeNumber == 0)
            {
                if (!HotkeyUI1.HasValidKey())
                {
                    HotkeyUI1.SetTextFromKey(key);
                }
            }
            else if (activeNumber == 1)
            {
                if (!HotkeyUI2.HasValidKey())
                {
                    HotkeyUI2.SetTextFromKey(key);
                }
            }
            else if (activeNumber == 2)
            {
                if (!HotkeyUI3.HasValidKey())
                {
                    HotkeyUI3.SetTextFromKey(key);
                }
            }
        }
    }
}
