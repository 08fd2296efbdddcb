using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuplex.WebView;

/// <summary>
/// Keeps the web items of the scene together: global web view settings, bulk hotkey actions, and the lookups other
/// parts ask for (hovered, Discord reactive, initial URL).
/// </summary>
public class WebItemController : SingletonMonoBehaviour<WebItemController>
{
    private const string DEFAULT_INITIAL_URL = "https://callelin.com/web-items/";
    private const string USER_AGENT_SUFFIX = " VTubeStudioWebItem";

    public bool LogWebMessages = false;

    private static bool webViewSettingsSet = false;
    private WebItem configuredWebItem;
    private string recordingKeyConfigName;

    private void Awake()
    {
        InitializeSingleton();
    }

    public static void SetUserAgentIfNotSetAndClearDataIfRequestedAndSetWebViewFPS()
    {
        if (webViewSettingsSet)
        {
            return;
        }
        webViewSettingsSet = true;
        if (ConfigManager.GetBool(ConfigManager.C_WEBITEM_CLEAR_DATA_ON_RESTART))
        {
            Web.ClearAllData();
        }
        Web.SetUserAgent(Application.productName + "/" + Application.version + USER_AGENT_SUFFIX);
        Web.SetTargetFrameRate(ConfigManager.GetInt(ConfigManager.C_WEBITEM_UPDATE_FPS, 30).ClampBetween(1, 60));
    }

    public static bool DoubleClickLockAllowed()
    {
        return ConfigManager.GetBool(ConfigManager.C_WEBITEM_DOUBLE_CLICK_LOCK_ALLOWED);
    }

    public static string GetWebItemNameForUIDisplay(ItemMetadata item)
    {
        string url = item.WebItemURL;
        if (string.IsNullOrWhiteSpace(url))
        {
            return item.ItemName;
        }
        return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !string.IsNullOrEmpty(uri.Host) ? uri.Host : url;
    }

    public static bool IsWebItemAndUploadingWebItemsToTheSteamWorkshopIsNotAllowed(SceneItem item)
    {
        return item != null && item.ItemInfo != null && item.ItemInfo.IsWeb;
    }

    public string GetInitialURL()
    {
        string url = ConfigManager.GetString(ConfigManager.C_WEBITEM_INITIAL_URL, DEFAULT_INITIAL_URL);
        return string.IsNullOrWhiteSpace(url) ? DEFAULT_INITIAL_URL : url.Trim();
    }

    public bool ShouldLogWebMessages()
    {
        return LogWebMessages || WebItemConstants.DETAILED_LOG;
    }

    private List<SceneItem> getWebItems()
    {
        ItemController items = ItemController.Instance();
        if (items == null || items.GetAllItemsInScene() == null)
        {
            return new List<SceneItem>();
        }
        return items.GetAllItemsInScene().Where(i => i != null && i.ItemInfo != null && i.ItemInfo.IsWeb && i.webItem != null).ToList();
    }

    public List<SceneItem> GetDiscordReactiveWebItems()
    {
        return getWebItems().Where(i => i.ItemInfo.IsDiscordReactiveWebItem).ToList();
    }

    public bool MouseHoveringInteractableWebItem()
    {
        return getWebItems().Any(i => i.webItem.PointerIsOverThisItemAndItemIsInteractable());
    }

    public void OnRenderWebItem()
    {
        getWebItems().ForEach(i => i.webItem.OnRenderWebItem());
    }

    public void ShowWebItemConfigForItem(WebItem webItem)
    {
        configuredWebItem = webItem;
        ItemController.Instance().ItemConfig.ConfigureItem(webItem.MainItem.ItemInfo, false, false);
    }

    public void SyncToggles()
    {
        if (configuredWebItem == null || configuredWebItem.MainItem == null)
        {
            configuredWebItem = null;
        }
    }

    public void StartKeyRecord(bool backward)
    {
        recordingKeyConfigName = backward ? ConfigManager.C_WEBITEM_MOUSE_EXTRA_BACKWARD : ConfigManager.C_WEBITEM_MOUSE_EXTRA_FORWARD;
    }

    public bool CurrentlyRecordingBackForwardKey()
    {
        return recordingKeyConfigName != null;
    }

    public void FinishKeyRecord(KeyCode key)
    {
        if (recordingKeyConfigName != null && key != KeyCode.None)
        {
            ConfigManager.SetString(recordingKeyConfigName, key.ToString());
        }
        recordingKeyConfigName = null;
    }

    public void ExecuteHotkeyAction(WebItemActionType action)
    {
        List<SceneItem> webItems = getWebItems();
        switch (action)
        {
            case WebItemActionType.SpawnNew:
                ItemController.Instance().ItemConfig.ConfigureItem(ItemMetadata.FromURL(GetInitialURL()), true, false);
                break;
            case WebItemActionType.DeleteAll:
                webItems.ForEach(i => i.RemoveItem(false, true));
                break;
            case WebItemActionType.LockUnlockAll:
                bool lockAll = webItems.Any(i => !i.ItemInfo.IsLocked);
                webItems.Where(i => i.ItemInfo.IsLocked != lockAll).ToList().ForEach(i => i.ToggleLock());
                break;
            case WebItemActionType.FindAll:
                webItems.ForEach(i => i.webItem.Highlight(3, Color.white));
                break;
            case WebItemActionType.ReloadAll:
                webItems.ForEach(i => i.webItem.ReloadWebItemPage());
                break;
            case WebItemActionType.ToggleInteractionForAll:
                bool interactable = !webItems.Any(i => i.ItemInfo.WebItemInteractable);
                webItems.ForEach(i => i.webItem.Set_Interactable(interactable));
                break;
            case WebItemActionType.ToggleAudioForAll:
                bool muted = webItems.Any(i => !i.ItemInfo.WebItemMuted);
                webItems.ForEach(i =>
                {
                    i.ItemInfo.WebItemMuted = muted;
                    i.webItem.Set_Mute(muted);
                });
                break;
        }
        SyncToggles();
    }
}
