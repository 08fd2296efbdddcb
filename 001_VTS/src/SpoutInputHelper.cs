/*
 * Lets the user pick one Spout2 sender from a selection window and reports the choice through
 * three callbacks supplied by the caller. StartSpoutSelection stores the callbacks, builds a
 * request listing the valid sender names, and shows it. The window then reports back through
 * MultiSelectWindowEvent, which records each clicked name and, on Select or Cancel, invokes the
 * matching callback and clears the request state. The static helpers filter raw sender names, drop
 * the application's own senders, and return nothing when not on Windows.
 */
using System.Collections.Generic;
using Klak.Spout;
using UnityEngine;

public class SpoutInputHelper : SingletonMonoBehaviour<SpoutInputHelper>, IMultiSelectionWindowResultReceiver {
    private const string LOG_TAG = "[Spout2 Input Selection]";
    
    /// <summary>
    /// Request currently on screen; MultiSelectWindowEvent ignores events while it is null or when
    /// the event ID is not one of its items.
    /// </summary>
    private MultiSelectionWindowRequest spoutInputSelectionRequest;
    /// <summary>
    /// Name from the most recent item click; cleared at each start and by clean, and handed to the
    /// selected callback when the user confirms.
    /// </summary>
    private string selectedSourceName;
    private System.Action<string> currentSelectedSourceAction;
    private System.Action currentCanceledAction;
    private System.Action<string> currentClickedSourceAction;
    
    private void Awake() {
        InitializeSingleton(this);
    }

    private void Start() {
    }

    public void StartSpoutSelection(System.Action<string> selectedSourceAction, System.Action canceledAction, System.Action<string> clickedSourceAction) {
        Debug.Log($"{LOG_TAG} Opening Spout2 selection window.");

        currentSelectedSourceAction = selectedSourceAction;
        currentCanceledAction = canceledAction;
        currentClickedSourceAction = clickedSourceAction;

        // The callbacks are stored before this check, so on this early return the previous request
        // is disposed and no window opens.
        if (selectedSourceAction == null || canceledAction == null || clickedSourceAction == null) {
            clean();
            Debug.LogError($"{LOG_TAG} Invalid callback.");
            return;
        }

        selectedSourceName = null;


        // Passing false leaves out the application's own senders, the names matched by
        // IsVTSSpoutSource.
        List<string> sourceNames = GetAllSpoutSources(false);
        Debug.Log($"{LOG_TAG} Number of sources: {sourceNames.Count}");

        spoutInputSelectionRequest = new MultiSelectionWindowRequest();
        spoutInputSelectionRequest.AllowedItems = -1;
        spoutInputSelectionRequest.ShowHelp = true;
        spoutInputSelectionRequest.ShowFreezeModelButton = false;
        spoutInputSelectionRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        spoutInputSelectionRequest.ExplanationString = L.GetString("spout2_inp_a", null);
        spoutInputSelectionRequest.HelpString = L.GetString("spout2_inp_help", null);
        spoutInputSelectionRequest.HideCancelButton = false;
        // The window's OK check accepts only when exactly one item is on; for example, two items
        // on returns false and zero items on returns false.
        spoutInputSelectionRequest.OkCheckFunction = MakeSureExactlyOneIsOn;

        foreach (string sourceName in sourceNames) {
            if (!SourceNameValid(sourceName)) {
                continue;
            }

            // The sender name goes both into the visible first line and into GenericData, which
            // the click handler reads back as the selected name.
            spoutInputSelectionRequest.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                .SetIconType(MultiSelectionRequestUIIconType.Unmasked)
                .SetSelfDownloadingIconURL(SelfDownloadingImagePreloadDatabaseEntryID.Spout2Icon.ToString())
                .SetFirstLine(sourceName)
                .SetGenericData(sourceName);

        }

        MultiSelectionWindow.GetInstance().ShowForResult(spoutInputSelectionRequest);
    }

    private bool MakeSureExactlyOneIsOn(string textFieldText, int allItemCount, int onItemCount) {
        return onItemCount == 1;
    }

    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction) {
        // Events for another request, or arriving after no request is set, return here without
        // effect.
        if (spoutInputSelectionRequest == null || !spoutInputSelectionRequest.TryGetData(id, out MultiSelectionItemData data)) {
            return;
        }

        switch (interaction.InteractionType) {
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                Debug.Log($"{LOG_TAG} User pressed \"Select\". Closing Spout2 selection window. Selected source: \"{selectedSourceName}\".");
                // Passes whatever name the last click recorded; clean then resets it to null.
                currentSelectedSourceAction?.Invoke(selectedSourceName);
                clean();
                break;
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                Debug.Log($"{LOG_TAG} User pressed cancel. Closing Spout2 selection window.");
                currentCanceledAction?.Invoke();
                clean();
                break;
            case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
                // A click only records and reports the name. The choice takes effect only when the
                // window finishes with success.
                selectedSourceName = (string) data.GenericData;
                Debug.Log($"{LOG_TAG} User has clicked on a source: \"{selectedSourceName}\".");
                currentClickedSourceAction?.Invoke(selectedSourceName);
                break;
        }
    }

    /// <summary>
    /// Accepts non-blank names of 1 to 1024 characters. For example, "   " fails the whitespace
    /// test and a 1025-character name fails the upper bound.
    /// </summary>
    public static bool SourceNameValid(string sourceName) {
        // Note: Spout2 doesn't specify any limit on how long the source name can be. I'm using 1024 because of how Windows does things. 257 is also an option (because windows), but even generous names are below 100.

        return sourceName != null && !sourceName.IsNullOrEmptyOrWhitespace() && sourceName.Length >= 1 && sourceName.Length <= 1024;
    }

    /// <summary>
    /// Case-insensitive prefix test, so the prefix written in lowercase also matches.
    /// </summary>
    public static bool IsVTSSpoutSource(string sourceName) {
        return sourceName != null && sourceName.StartsWith("VTubeStudioSpout", System.StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Disposes the request and clears the clicked name. The stored callbacks stay in place until
    /// the next start replaces them.
    /// </summary>
    private void clean() {
        spoutInputSelectionRequest?.Dispose();
        selectedSourceName = null;
    }

    // Spout2 is fully supported on Windows so far.
    public static bool Spout2InputAvailable() {
        return PlatformHelper.IsWindows;
    }

    /// <summary>
    /// Returns an empty list when not on Windows. Otherwise it runs SpoutManager's names through
    /// SourceNameValid and, unless asked to keep them, IsVTSSpoutSource, keeping SpoutManager's
    /// order.
    /// </summary>
    public static List<string> GetAllSpoutSources(bool includeVTubeStudioSpoutSources = false) {
        List<string> sources = new List<string>();

        if (!Spout2InputAvailable()) {
            return sources;
        }

        foreach (string sourceName in SpoutManager.GetSourceNames()) {
            // Filter invalid source names
            if (!SourceNameValid(sourceName)) {
                continue;
            }

            if (!includeVTubeStudioSpoutSources && IsVTSSpoutSource(sourceName)) {
                continue;
            }

            sources.Add(sourceName);
        }

        return sources;
    }
}
