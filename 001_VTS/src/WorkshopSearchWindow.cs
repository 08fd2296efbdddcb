/*
 * Collects Steam Workshop search criteria from a window of five dropdowns and a text field, then
 * hands them to UploadDownloadSelection. Start hides the window and fills each dropdown from an
 * int-keyed dictionary of localized labels, whose keys are cast straight to the filter enums. Each
 * ClickedSelection_ method reopens one dropdown and writes the pick into the shared
 * currentFilterSettings. The text field handlers keep the text trimmed and the base filter in step
 * with it. ClickedButtonOK finalizes the settings, starts the search and hides the window.
 */
using PlatformTests;
using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using TMPro;
using UnityEngine;

public class WorkshopSearchWindow : MonoBehaviour
{
    public LeanWindow BaseWindow;
    public RectTransform MainWindowPanel;

    public TMP_InputField InputField_TextSearch;

    public DropdownButton Selection_Uploader;
    public DropdownButton Selection_Filter;
    public DropdownButton Selection_Crediting;
    public DropdownButton Selection_SortMode;
    public DropdownButton Selection_ItemType;

    public WorkshopUploadDownloadSelection UploadDownloadSelection;
    public WorkshopSearchCat WorkshopCat;

    private static bool on;

    /// <summary>
    /// Kept across openings of the window, so a later search starts from the previous choices;
    /// Start seeds each dropdown from its current value.
    /// </summary>
    public WorkshopFilterSettings currentFilterSettings = new WorkshopFilterSettings();

    /// <summary>
    /// Keys are cast directly to the matching filter enum, so each key must equal the enum value it
    /// stands for; these dictionaries are filled once in Start and reused every time a list is
    /// opened.
    /// </summary>
    private Dictionary<int, string> filterStrings_Uploader = new Dictionary<int, string>();
    private Dictionary<int, string> filterStrings_BaseFilter = new Dictionary<int, string>();
    private Dictionary<int, string> filterStrings_CreditingFilter = new Dictionary<int, string>();
    private Dictionary<int, string> filterStrings_SortMode = new Dictionary<int, string>();
    private Dictionary<int, string> filterStrings_ItemType = new Dictionary<int, string>();

    // Start is called before the first frame update
    void Start()
    {
        // Runs first so the window is hidden and turned off before the dropdowns are filled.
        initWindow();

        filterStrings_Uploader.Add(0, L.GetString("steam_ws_search_uploader_1"));
        filterStrings_Uploader.Add(1, L.GetString("steam_ws_search_uploader_2"));
        filterStrings_Uploader.Add(2, L.GetString("steam_ws_search_uploader_3"));
        // InitializeWith gets the current enum value as the starting selection and returns a key,
        // which is cast back and stored, so the settings and the button agree from the start.
        currentFilterSettings.UploaderFilter = (WorkshopFilter_Uploader) Selection_Uploader.InitializeWith(filterStrings_Uploader, (int) currentFilterSettings.UploaderFilter);

        filterStrings_BaseFilter.Add(0, L.GetString("steam_ws_search_filter_1"));
        filterStrings_BaseFilter.Add(1, L.GetString("steam_ws_search_filter_2"));
        filterStrings_BaseFilter.Add(2, L.GetString("steam_ws_search_filter_3"));
        filterStrings_BaseFilter.Add(3, L.GetString("steam_ws_search_filter_4"));
        // Key 6 leaves a gap after 3; it is also the key TypingInSearchField selects when text is
        // typed, so both places must use the same value.
        filterStrings_BaseFilter.Add(6, L.GetString("text_search_general"));
        currentFilterSettings.BaseFilter = (WorkshopFilter_BaseFilter) Selection_Filter.InitializeWith(filterStrings_BaseFilter, (int) currentFilterSettings.BaseFilter);

        filterStrings_CreditingFilter.Add(0, L.GetString("steam_ws_search_crediting_1"));
        filterStrings_CreditingFilter.Add(1, L.GetString("steam_ws_search_crediting_2"));
        filterStrings_CreditingFilter.Add(2, L.GetString("steam_ws_search_crediting_3"));
        currentFilterSettings.CreditingFilter = (WorkshopFilter_Crediting) Selection_Crediting.InitializeWith(filterStrings_CreditingFilter, (int) currentFilterSettings.CreditingFilter);

        filterStrings_SortMode.Add(0, L.GetString("steam_ws_search_sort_1"));
        filterStrings_SortMode.Add(1, L.GetString("steam_ws_search_sort_2"));
        filterStrings_SortMode.Add(2, L.GetString("steam_ws_search_sort_3"));
        filterStrings_SortMode.Add(3, L.GetString("steam_ws_search_sort_4"));
        currentFilterSettings.SortMode = (WorkshopFilter_SortMode) Selection_SortMode.InitializeWith(filterStrings_SortMode, (int) currentFilterSettings.SortMode);

        filterStrings_ItemType.Add(0, L.GetString("workshop_item_type_any"));
        filterStrings_ItemType.Add(1, L.GetString("workshop_item_type_animated"));
        filterStrings_ItemType.Add(2, L.GetString("workshop_item_type_non_animated"));
        filterStrings_ItemType.Add(3, L.GetString("workshop_item_type_live2d_item"));
        currentFilterSettings.ItemTypeFilter = (WorkshopFilter_ItemType) Selection_ItemType.InitializeWith(filterStrings_ItemType, (int) currentFilterSettings.ItemTypeFilter);
    }

    private void initWindow()
    {
        // Alpha 0 keeps the panel invisible until BaseWindow turns it on.
        this.GetComponent<CanvasGroup>().alpha = 0;

        disableWindow();
        
        var tf = (RectTransform) this.transform;
        tf.SetLeft(0);
        tf.SetRight(0);
    }

    public void ShowSearchFor(VTubeStudioSteamWorkshopItemType typeToSearchFor)
    {
        currentFilterSettings.SearchItemType = typeToSearchFor;

        // The TypeModel bool is true only when searching for Model items; any other type sets it
        // false.
        WorkshopCat.WorkshopCatAnimator.SetBool("TypeModel", currentFilterSettings.SearchItemType == VTubeStudioSteamWorkshopItemType.Model);

        enableWindow();
    }
    
    public void ClickedSelection_Uploader()
    {
        // A fresh request is built on every click; its callback casts the chosen key to the enum
        // and stores it in the shared settings.
        var request = new DropdownButtonRequest((r) =>
        {
            currentFilterSettings.UploaderFilter = (WorkshopFilter_Uploader) r.CurrentSelectionInt; 
        });

        // All entries are passed each time, so the list shows the same options Start set up.
        filterStrings_Uploader.ToList().ForEach(requestEntry => request.Add(requestEntry.Key, requestEntry.Value));
        
        Selection_Uploader.ShowSelectionList(request);
    }
        
    public void ClickedSelection_Filter()
    {
        var request = new DropdownButtonRequest((r) =>
        {
            currentFilterSettings.BaseFilter = (WorkshopFilter_BaseFilter) r.CurrentSelectionInt;

            // Picking any filter other than text search empties the text field, so ClickedButtonOK
            // does not send leftover text as SearchText.
            if(currentFilterSettings.BaseFilter != WorkshopFilter_BaseFilter.TextSearchFilter)
            {
                InputField_TextSearch.text = string.Empty;
            }
        });

        filterStrings_BaseFilter.ToList().ForEach(requestEntry => request.Add(requestEntry.Key, requestEntry.Value));

        Selection_Filter.ShowSelectionList(request);
    }
    
    public void ClickedSelection_Crediting()
    {
        var request = new DropdownButtonRequest((r) =>
        {
            currentFilterSettings.CreditingFilter = (WorkshopFilter_Crediting) r.CurrentSelectionInt;
        });

        filterStrings_CreditingFilter.ToList().ForEach(requestEntry => request.Add(requestEntry.Key, requestEntry.Value));

        Selection_Crediting.ShowSelectionList(request);
    }
    
    public void ClickedSelection_SortMode()
    {
        var request = new DropdownButtonRequest((r) =>
        {
            currentFilterSettings.SortMode = (WorkshopFilter_SortMode) r.CurrentSelectionInt;
        });

        filterStrings_SortMode.ToList().ForEach(requestEntry => request.Add(requestEntry.Key, requestEntry.Value));

        Selection_SortMode.ShowSelectionList(request);
    }
    
    public void ClickedSelection_ItemType()
    {
        var request = new DropdownButtonRequest((r) =>
        {
            currentFilterSettings.ItemTypeFilter = (WorkshopFilter_ItemType) r.CurrentSelectionInt;
        });

        filterStrings_ItemType.ToList().ForEach(requestEntry => request.Add(requestEntry.Key, requestEntry.Value));

        Selection_ItemType.ShowSelectionList(request);
    }
    
    // Automatically called by the InputField OnEndEdit and OnValueChange event
    public void SearchTypingFinished(string finalText)
    {
        // Blank input such as "   " becomes "", other input is trimmed, e.g. "  cat " becomes
        // "cat"; SetTextWithoutNotify writes the field without firing its events again.
        if (finalText == null || StringHelper.IsNullOrEmptyOrWhitespace(finalText))
        {
            InputField_TextSearch.SetTextWithoutNotify("");
        }
        else
        {
            InputField_TextSearch.SetTextWithoutNotify(finalText.Trim());
        }
    }
    
    // Automatically called by the InputField OnEndEdit and OnValueChange event
    public void TypingInSearchField(string typedText)
    {
        // Any non-blank text switches the Filter dropdown to key 6. Blank text returns to key 0
        // only when text search is the active filter, so a filter picked by hand survives clearing
        // the field.
        if (typedText != null && !StringHelper.IsNullOrEmptyOrWhitespace(typedText.Trim()))
        {
            currentFilterSettings.BaseFilter = (WorkshopFilter_BaseFilter) Selection_Filter.InitializeWith(filterStrings_BaseFilter, 6);
        }
        else
        {
            if (currentFilterSettings.BaseFilter == WorkshopFilter_BaseFilter.TextSearchFilter)
            {
                currentFilterSettings.BaseFilter = (WorkshopFilter_BaseFilter) Selection_Filter.InitializeWith(filterStrings_BaseFilter, 0);
            }
        }
    }

    public void ClickedButtonOK()
    {
        var inputFieldNotNull = InputField_TextSearch.text.Trim();
        // Stored as SearchText whatever the base filter is.
        currentFilterSettings.SearchText = inputFieldNotNull;
        
        // A text search with blank text falls back to Any, e.g. typing only spaces and pressing OK
        // searches without a text filter.
        if (currentFilterSettings.BaseFilter == WorkshopFilter_BaseFilter.TextSearchFilter &&
            StringHelper.IsNullOrEmptyOrWhitespace(inputFieldNotNull))
        {
            currentFilterSettings.BaseFilter = WorkshopFilter_BaseFilter.Any;
        }
        
        // Runs after the settings are final; the window is hidden only after the search has been
        // requested.
        UploadDownloadSelection.ExecuteSearchNow(currentFilterSettings);

        disableWindow();
    }

    public void ClickedButtonCancel()
    {
        // Hides this window before handing control back to UploadDownloadSelection; unlike OK, no
        // search runs and the edited settings remain for the next opening.
        disableWindow();
        UploadDownloadSelection.SteamWorkshopButtonClicked();
    }

    private void enableWindow()
    {
        // The flag is static, so it is shared by every instance of this window.
        on = true;
        BaseWindow.TurnOn();
        
        // The cat is activated before it is shown; disableWindow only deactivates it.
        WorkshopCat.ActivateCat();
        WorkshopCat.ShowCat();
    }

    private void disableWindow()
    {
        on = false;
        BaseWindow.TurnOff();
        WorkshopCat.DeactivateCat();
    }
}
