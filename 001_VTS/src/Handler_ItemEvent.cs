/*
 * Sends item events (added, removed, pinned or unpinned, locked or unlocked, clicked) to
 * subscribed plugin sessions. SubscriptionUpdate normalizes the config's two filter lists and
 * rejects oversized ones, so that trigger can match against stored lowercase values. Each public
 * entry point maps its arguments onto an ItemEventType and calls trigger. trigger skips items with
 * no identity, filters each session by instance ID or file name, adds the item's screen position
 * computed through cam and dispatches the messages.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Handler_ItemEvent : APIEventSingletonMonoBehaviour<Handler_ItemEvent, Config_ItemEvent, ItemEvent>
{
    private const APIEvent handledEventType = APIEvent.ItemEvent;
    private const bool hasConfig = true;

    public Camera cam;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.ItemEvent, hasConfig);
        return true;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe)
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        Config_ItemEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == default)
        {
            return jsonConfigError(subscriptionRequest);
        }

        // Lists missing from the JSON become empty, so the Count checks and loops below never see
        // null.
        config.itemInstanceIDs = config.itemInstanceIDs ?? new List<string>();
        config.itemFileNames = config.itemFileNames ?? new List<string>();

        if (config.itemInstanceIDs.Count > 0 || config.itemFileNames.Count > 0)
        {
            // Each list may hold at most 1000 entries and each entry at most 100 characters: 1000
            // entries pass, while 1001 entries or a 101-character entry reject the whole request.
            if (config.itemInstanceIDs.Count > 1000 || config.itemFileNames.Count > 1000)
            {
                return jsonConfigError(subscriptionRequest);
            }

            for (int i = 0; i < config.itemInstanceIDs.Count; i++)
            {
                string itemInstanceID = config.itemInstanceIDs[i];
                if (itemInstanceID == default)
                {
                    // A null entry becomes an empty string before TrimAndLower runs on it.
                    config.itemInstanceIDs[i] = string.Empty;
                }
                else if (itemInstanceID != default && itemInstanceID.Length > 100)
                {
                    return jsonConfigError(subscriptionRequest);
                }

                config.itemInstanceIDs[i] = StringHelper.TrimAndLower(config.itemInstanceIDs[i]);
            }

            for (int i = 0; i < config.itemFileNames.Count; i++)
            {
                string itemFileName = config.itemFileNames[i];
                if (itemFileName == default)
                {
                    config.itemFileNames[i] = string.Empty;
                }
                else if (itemFileName != default && itemFileName.Length > 100)
                {
                    return jsonConfigError(subscriptionRequest);
                }

                // File names are lowercased but not trimmed, unlike instance IDs.
                config.itemFileNames[i] = config.itemFileNames[i].ToLowerInvariant();
            }
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_ItemEvent result);
    }

    public void ItemChangeEvent(SceneItem item, ItemController.ItemAction action)
    {
        // Add and remove events are suppressed on smartphones; the other item events are not.
        if (PlatformHelper.IsSmartphone) return;
        trigger(item, action == ItemController.ItemAction.Added ? ItemEventType.Added : ItemEventType.Removed);
    }

    public void ItemPinnedUnpinned(SceneItem item, bool itemIsCurrentlyOnModel)
    {
        trigger(item, itemIsCurrentlyOnModel ? ItemEventType.DroppedPinned : ItemEventType.DroppedUnpinned);
    }

    public void ItemLockedUnlocked(SceneItem item, bool itemLocked)
    {
        trigger(item, itemLocked ? ItemEventType.Locked : ItemEventType.Unlocked);
    }

    public void ItemClicked(SceneItem item)
    {
        trigger(item, ItemEventType.Clicked);
    }

    private void trigger(SceneItem item, ItemEventType eventType)
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // Items with no info or no instance UUID, and items for which IsAnyVNet is true, never
        // produce events.
        if (item == default || item.ItemInfo == default || item.ItemInfo.ItemInstanceUUID == default || item.IsAnyVNet())
        {
            return;
        }

        List<APIBaseMessage<ItemEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_ItemEvent> kvpair in subscribedSessions)
        {
            APIBaseMessage<ItemEvent> response = GetBasicResponse<ItemEvent>(kvpair.Key);
            response.data = new ItemEvent();
            response.data.itemEventType = eventType.ToString();
            response.data.itemInstanceID = item.ItemInfo.ItemInstanceUUID;
            response.data.itemFileName = item.ItemInfo.ItemFileName;
            response.data.itemPosition = new Vector2(0, 0);

            Config_ItemEvent config = kvpair.Value;
            // Filtering applies only when at least one list is non-empty, and an item passes if
            // either list matches.
            if (config != default && ((config.itemInstanceIDs != default && config.itemInstanceIDs.Count > 0) ||
                                      (config.itemFileNames != default && config.itemFileNames.Count > 0)))
            {
                if (!checkFilter(config.itemInstanceIDs, config.itemFileNames, item.ItemInfo.ItemInstanceUUID, item.ItemInfo.ItemFileName))
                {
                    continue;
                }
            }

            Transform t = item.transform;
            // The world position is used with z set to 0. Viewport coordinates run 0 to 1 across
            // the view and are mapped to -1 to 1; for example, x 0.75 gives (0.75 - 0.5) * 2 =
            // 0.5, and the centre gives 0.
            Vector3 p = cam.WorldToViewportPoint(new Vector3(t.position.x, t.position.y, 0));
            p.x = (p.x - 0.5f) * 2;
            p.y = (p.y - 0.5f) * 2;
            response.data.itemPosition.x = p.x;
            response.data.itemPosition.y = p.y;

            responses.Add(response);
        }

        Dispatch(responses);
    }

    private static bool checkFilter(List<string> itemInstanceIDs, List<string> itemFileNames, string itemInstanceUUID, string itemFileName)
    {
        // The UUID is trimmed and lowercased to match the form SubscriptionUpdate stored.
        if (itemInstanceIDs != default && itemInstanceUUID != default && itemInstanceIDs.Contains(StringHelper.TrimAndLower(itemInstanceUUID)))
        {
            return true;
        }

        // The file-name test runs only if the instance ID did not match.
        if (itemFileNames != default && itemFileName != default && StringHelper.StringContainsAnyStringInList(itemFileNames, itemFileName, false))
        {
            return true;
        }

        return false;
    }
}
