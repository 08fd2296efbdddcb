/*
 * Keeps the display order of collab participants, lets the user reorder them in a drag list, and
 * tells the model loader when orders may have changed. The static orderedParticipantList and
 * participantOrderDictionary are rebuilt together. The list holds Steam IDs in order, and the
 * dictionary maps each ID to its zero-based position, which GetOrderForParticipant exposes.
 * Joining a session or another client joining rebuilds the order from CollabState.
 * ShowOrderSelector fills a MultiSelectionWindow from the list, ordersChanged rewrites both
 * collections from the dragged result, and windowClosed clears the open request. The custom-order
 * toggle is saved to config and readable through UseCustomOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using CLS = Colors.Color;
using LeanGui = Lean.Gui.LeanToggle;

public class VNetOrderController : VNetSingletonMonoBehaviour<VNetOrderController>
{
    public override void RegisterHandlers() { }
    public override void UnregisterHandlers() { }

    private const float LOW_ALPHA_TEXT = 0.71f;
    private const int NAME_SIZE = 118;

    /// <summary>
    /// Assigned in Start. notifyOrdersMayHaveChanged dereferences it, so that method needs Start to
    /// have run.
    /// </summary>
    private static VNetModelLoader vNetModelLoader = null;

    private MultiSelectionWindow multiSelectionWindow;
    private CollabControlWindow collabControlWindow;
    private CollabState collabState;

    public Texture2D CollabParticipantIcon;
    public LeanGui CustomOrderToggle;
    public LeanButtonData CustomOrderButton;

    /// <summary>
    /// Built once in Start from localized text, dimmed and resized. It stays empty until then.
    /// </summary>
    private static string NOT_YET_JOINED_STRING = string.Empty;
    private static bool useCustomOrder = false;

    private bool showCollabControlWindowWhenDone = false;
    /// <summary>
    /// Non-null exactly while the order window is open. It prevents a second window and gates the
    /// join, leave and Done handling. windowClosed resets it.
    /// </summary>
    private MultiSelectionWindowRequest orderRequest = null;
    private static Dictionary<ulong, int> participantOrderDictionary = new Dictionary<ulong, int>();
    private static List<ulong> orderedParticipantList = new List<ulong>();

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
        collabControlWindow = SingletonMonoBehaviour<CollabControlWindow>.Instance();
        vNetModelLoader = SingletonMonoBehaviour<VNetModelLoader>.Instance();
        collabState = SingletonMonoBehaviour<CollabState>.Instance();

        NOT_YET_JOINED_STRING = StringHelper.SizePercent(StringHelper.GetWithAlphaModified(L.GetString("coll_general_not_joined_2"), LOW_ALPHA_TEXT), 103);
        useCustomOrder = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_USE_CUSTOM_ORDER, false);
        // SetWithoutNotify restores the saved state without firing UseCustomOrderToggled, so
        // startup does not write config or notify the loader.
        CustomOrderToggle.SetWithoutNotify(useCustomOrder);
        CustomOrderButton.SetButtonActive(useCustomOrder);
    }

    public void UseCustomOrderToggled(bool newToggleState)
    {
        useCustomOrder = newToggleState;
        CustomOrderButton.SetButtonActive(useCustomOrder);
        ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_USE_CUSTOM_ORDER, useCustomOrder);
        notifyOrdersMayHaveChanged();
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if(networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();
            // Rebuilds the order from current participants before the loader is told to refresh.
            updateParticipantOrderList();
            notifyOrdersMayHaveChanged();
        }
        else if(networkEvent == NetworkEventType.AClientJoined)
        {
            //Update the order window if it's open.
            if(orderRequest != null)
            {
                // Assumes AClientJoined carries participant join data, which is what
                // NotifyConnected sends.
                ulong steamID = ((NetworkEventData_ParticipantJoinedLeft)networkEventData).SteamID;
                string name = SteamNameDatabase.GetNicknameForSteamIDOrNull(steamID);
                List<DragListEntry> currentList = SingletonMonoBehaviour<DragList>.Instance().GetCurrentListData();
                foreach (DragListEntry entry in currentList)
                {
                    //Don't set the name to null if it's not found, that would cause the icon to jump over when it was going to say...
                    if (entry.GetEntryData().custom_GenericData is ulong entrySteamID && name != null && steamID != 0 && steamID == entrySteamID)
                        entry.EntryTextNonEditable.text = StringHelper.SizePercent(name, NAME_SIZE);
                }
            }

            // Appends the joiner after the existing order. This branch does not notify the loader.
            updateParticipantOrderList();
        }
        else if(networkEvent == NetworkEventType.YouLeftAsClient)
        {
            UnregisterHandlers();
            if (orderRequest != null) 
                multiSelectionWindow.OKClicked();//If the window is visible, pressing OK will just close it.
        }
    }

    public void ShowOrderSelector(bool showCollabControlAfter)
    {
        Debug.Log($"[VNet] Opening collab participant order config.");

        // Stored and the control window hidden before the already-open check, so a second call
        // still updates the flag.
        showCollabControlWindowWhenDone = showCollabControlAfter;
        collabControlWindow.Hide();

        if (orderRequest != null)
        {
            Debug.Log($"[VNet] Cannot show collab participant order config. Config window is already open.");
            return;
        }

        orderRequest = new MultiSelectionWindowRequest();
        orderRequest.AllowedItems = -1;//Allow all (in case we need to swap window types);
        orderRequest.ShowHelp = false;
        orderRequest.ShowColorButton = false;
        orderRequest.InitialColor = CLS.TextInvalid;
        orderRequest.ColorSelectorOnSide = false;
        orderRequest.HasTextInput = false;
        orderRequest.ShowAnimationGraph = false;
        orderRequest.ExplanationString = null;
        orderRequest.HelpString = null;
        orderRequest.SetMainWindowHeightPercent = 10;
        orderRequest.WindowClosedCallback = windowClosed;
        orderRequest.HideMainWindow = true;
        orderRequest.DeactivateSecondaryBackground = true;

        //Configure folder list specific properties.
        orderRequest.DragList_AddDragItemTexture = null;
        orderRequest.DragList_ItemIconTexture = CollabParticipantIcon;
        orderRequest.DragList_AllowAddingItems = false;
        orderRequest.DragList_AllowTextChange = false;
        orderRequest.DragList_AllowColorChange = false;
        orderRequest.DragList_AllowDelete = false;
        orderRequest.DragList_ShowOrder = false;
        orderRequest.DragList_ShowDragIcon = true;
        orderRequest.DragList_DefaultInfoForNewItems = StringHelper.GetInColor(L.GetString("new_folder_add_name"), CLS.TextInvalid);
        orderRequest.DragList_DefaultTextForNewItems = string.Empty;
        orderRequest.DragList_TextCheckFunction = null;
        orderRequest.DragList_AskBeforeDeleteStringFunction = null;
        orderRequest.DragList_AskBeforeDeleteCheckFunction = null;
        orderRequest.DragList_BlockScrolling = true;
        orderRequest.DragList_Show = true;
        orderRequest.DragList_DefaultColorForNewItems = CLS.LightFolderColor;
        orderRequest.DragList_Callback_ListOrdersUpdated = ordersChanged;

        orderRequest.DragList_Bottom_Show = true;
        orderRequest.DragList_Bottom_Text = L.GetString("coll_fixed_order_b");
        orderRequest.DragList_Bottom_DoneButtonCallback = doneButtonClicked;

        // Counts only the entries that are added, so numbers stay contiguous. For example, the IDs
        // A, 0, B become A as "1" and B as "2".
        int loadedItems = 0;
        foreach (ulong participantSteamID in orderedParticipantList)
        {
            bool isConnected = participantSteamID != 0;
            // An ID of 0 gets no name lookup. A nonzero ID with no known nickname falls back to
            // the dimmed not-joined label.
            string name = participantSteamID == 0 ? string.Empty : SteamNameDatabase.GetNicknameForSteamIDOrNull(participantSteamID);

            if (name == null || StringHelper.IsNullOrEmpty(name))
                name = NOT_YET_JOINED_STRING;

            if (isConnected)
            {
                DragListEntryData.CreateAndAdd(StringHelper.SizePercent(name, NAME_SIZE),
                                               getEntryNumberTextForOrder(loadedItems + 1).ToString(),
                                               ColorHelper.GetRandomColor(),
                                               string.Empty,
                                               participantSteamID);
                loadedItems++;
            }
        }

        multiSelectionWindow.ShowForResult(orderRequest);
    }

    private void updateParticipantOrderList()
    {
        // Null participants and ID 0 are dropped first, so no later step sees them.
        List<CollabParticipant> participants = collabState.GetParticipants()
                                                          .Where(x => x != null && x.GetSteamID() != 0)
                                                          .ToList();

        try
        {
            // An empty dictionary counts as a first run: IDs are appended in CollabState order. If
            // there are no participants, the next call is treated as a first run again.
            if (participantOrderDictionary.Count == 0)
            {
                // First run - initialize with default order
                int index = 0;
                foreach (CollabParticipant participant in participants)
                {
                    ulong steamID = participant.GetSteamID();
                    orderedParticipantList.Add(steamID);
                    participantOrderDictionary.Add(steamID, index);
                    index++;
                }
                return;
            }

            // With only one participant left, the order is reset to just that ID at position 0.
            if (participants.Count == 1)
            {
                // There's only us, just reset
                orderedParticipantList.Clear();
                participantOrderDictionary.Clear();
                ulong steamID = participants[0].GetSteamID();

                orderedParticipantList.Add(steamID);
                participantOrderDictionary.Add(steamID, 0);
            }
            else
            {
                // Get existing ordered participants
                List<CollabParticipant> existingOrdered = new List<CollabParticipant>();
                List<CollabParticipant> newParticipants = new List<CollabParticipant>();

                // Splits participants into those already ordered and newcomers. Departed IDs are
                // dropped because only current participants are kept.
                foreach (CollabParticipant participant in participants)
                {
                    ulong steamID = participant.GetSteamID();
                    if (steamID != 0)
                    {
                        if (orderedParticipantList.Contains(steamID))
                            existingOrdered.Add(participant);
                        else
                            newParticipants.Add(participant);
                    }
                }

                // Sort existing participants by their established order
                if (existingOrdered != null && existingOrdered.Count > 0)
                {
                    // Stable relative order comes from the old positions. Example: A:0, B:1, C:2
                    // with participants D, C, A gives A:0, C:1, D:2. An ID missing from the
                    // dictionary throws, and the catch handles it.
                    existingOrdered.Sort((a, b) => participantOrderDictionary[a.GetSteamID()]
                                                    .CompareTo(participantOrderDictionary[b.GetSteamID()]));
                }

                // Rebuild order: existing participants first, then new ones
                orderedParticipantList.Clear();
                participantOrderDictionary.Clear();

                int index = 0;
                foreach (CollabParticipant participant in existingOrdered.Concat(newParticipants))
                {
                    orderedParticipantList.Add(participant.GetSteamID());
                    participantOrderDictionary.Add(participant.GetSteamID(), index);
                    index++;
                }
            }
        }
        catch (Exception e) 
        {
            // Any exception falls back to CollabState order, so callers always end up with some
            // order.
            Debug.LogError($"[VNet] Error during participant order check. Using default order. Error details: {(e == null || e.Message == null ? "NULL" : e.Message)}.");

            //Failsafe. Reset order dictionaries.
            orderedParticipantList.Clear();
            participantOrderDictionary.Clear();

            int index = 0;
            foreach (CollabParticipant participant in participants)
            {
                ulong steamID = participant.GetSteamID();
                orderedParticipantList.Add(steamID);
                participantOrderDictionary.Add(steamID, index);
                index++;
            }
        }
    }

    private void doneButtonClicked()
    {
        if(orderRequest != null)
            multiSelectionWindow.OKClicked();
    }

    /// <summary>
    /// Called with the list in its new dragged order. Both collections are rebuilt from it, and
    /// each entry's number label is refreshed.
    /// </summary>
    private void ordersChanged(List<DragListEntry> newOrderedList)
    {
        orderedParticipantList.Clear();
        participantOrderDictionary.Clear();

        //Remake order lists
        foreach(DragListEntry entry in newOrderedList)
        {
            int itemOrder = entry.GetEntryData().ItemOrder;
            ulong steamID = (ulong)entry.GetEntryData().custom_GenericData;

            entry.InfoText.text = getEntryNumberTextForOrder(itemOrder);

            orderedParticipantList.Add(steamID);
            // ItemOrder is 1-based and the dictionary is 0-based. For example, ItemOrder 2 is
            // stored as 1 and labelled "2".
            participantOrderDictionary.Add(steamID, itemOrder - 1);
        }

        notifyOrdersMayHaveChanged();
    }

    private string getEntryNumberTextForOrder(int itemOrder)
    {
        // Negative orders are clamped to 0. The leading spaces pad the dimmed number inside the
        // info text.
        return $"   {StringHelper.GetWithAlphaModified(MathExtensions.ClampBetween(itemOrder, 0, int.MaxValue).ToString(), LOW_ALPHA_TEXT)}";
    }

    private void windowClosed(MultiSelectionWindowCloseType windowCloseType)
    {
        orderRequest = null;
        // Reopens the control window only if the caller asked for it and the session is still
        // active. The flag is cleared so later closes do not reopen it.
        if (showCollabControlWindowWhenDone && collabState.IsActive())
        {
            showCollabControlWindowWhenDone = false;
            collabControlWindow.Show();
            notifyOrdersMayHaveChanged();
        }
    }

    public static bool UseCustomOrder() { return useCustomOrder; }

    public static int GetOrderForParticipant(ulong steamID)
    {
        // Returns -1 for ID 0 or an ID that is not in the current order, and the stored 0-based
        // position otherwise.
        if (steamID != 0 && participantOrderDictionary.TryGetValue(steamID, out int order))
            return order;
        return -1;
    }

    private void notifyOrdersMayHaveChanged()
    {
        vNetModelLoader.OrdersUpdated();
        Debug.Log($"[VNet] Fixed orders may have changed. Updating model orders.");
    }
}
