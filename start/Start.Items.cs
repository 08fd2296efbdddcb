#if ITEMS_READY // until the items part compiles in the build (it needs the model, selection-window and collab classes)
// The items part of the start: the item system's managers as the scene holds them, and the item template the
// configuration window copies for each new item (a SceneItem with its web item, buttons and renderer).
using UnityEngine;

public static partial class Program
{
    static partial void StartItems()
    {
        ItemRecycleBin recycleBin = Create<ItemRecycleBin>();
        ItemThumbnailCreator thumbnails = Create<ItemThumbnailCreator>();
        ItemDefaultsController defaults = Create<ItemDefaultsController>();
        GeneralItemSettings generalSettings = Create<GeneralItemSettings>();
        ItemPinSettings pinSettings = Create<ItemPinSettings>();
        ItemSceneWindow sceneWindow = Create<ItemSceneWindow>();
        Live2DItemManager live2DItems = Create<Live2DItemManager>();
        WebItemController webItems = Create<WebItemController>();

        ItemController items = Create<ItemController>();
        items.ItemCamera = new GameObject("Item Camera").AddComponent<Camera>();
        items.Live2DItems = live2DItems;
        items.WebItems = webItems;
        items.ItemThumbnails = thumbnails;

        ItemConfigWindow configWindow = Create<ItemConfigWindow>();
        items.ItemConfig = configWindow;
        GameObject template = new GameObject("Item Template");
        template.transform.SetParent(new GameObject("Items").transform);
        template.AddComponent<SpriteRenderer>();
        template.AddComponent<BoxCollider2D>();
        SceneItem sceneItem = template.AddComponent<SceneItem>();
        sceneItem.Controller = items;
        sceneItem.RecycleBin = recycleBin;
        sceneItem.webItem = template.AddComponent<WebItem>();
        sceneItem.webItem.MainItem = sceneItem;
        sceneItem.webItem.WebItemManager = webItems;
        sceneItem.webItem.WebItemButtons = new GameObject("Web Item Buttons").AddComponent<WebItemButtonContainer>();
        template.SetActive(false);
        configWindow.ItemPrototype = template;

        DiscordReactiveController discord = Create<DiscordReactiveController>();
        discord.WebItemManager = webItems;
        Log("items: folder " + Application.streamingAssetsPath + "/Items");
    }
}
#endif
