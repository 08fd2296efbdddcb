/*
 * Holds the search options for a Steam Workshop query: item type, uploader, base, crediting and
 * item-type filters, sort mode and free text, with SearchText starting empty rather than null.
 * Each static factory returns a fresh instance limited to the current user's own uploads of models
 * or of items, and all other fields keep their defaults.
 */
using System;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;
using Mirror;
using TMPro;

[Serializable]
public class WorkshopFilterSettings
{
    public VTubeStudioSteamWorkshopItemType SearchItemType;
    
    public WorkshopFilter_Uploader UploaderFilter;
    public WorkshopFilter_BaseFilter BaseFilter;
    public WorkshopFilter_Crediting CreditingFilter;
    public WorkshopFilter_ItemType ItemTypeFilter;
    public WorkshopFilter_SortMode SortMode;

    public string SearchText = string.Empty;

    public static WorkshopFilterSettings MyOwnModels()
    {
        WorkshopFilterSettings filter = new WorkshopFilterSettings();
        filter.SearchItemType = VTubeStudioSteamWorkshopItemType.Model;
        filter.UploaderFilter = WorkshopFilter_Uploader.MeOnly;

        return filter;
    }

    public static WorkshopFilterSettings MyOwnItems()
    {
        WorkshopFilterSettings filter = new WorkshopFilterSettings();
        filter.SearchItemType = VTubeStudioSteamWorkshopItemType.Item;
        filter.UploaderFilter = WorkshopFilter_Uploader.MeOnly;

        return filter;
    }
}
