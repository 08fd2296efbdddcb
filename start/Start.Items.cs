#if ITEMS_READY // until the items part compiles in the build (it needs the model, selection-window and collab classes)
// The items part of the start: the item system's managers as the scene holds them, and the item template the
// configuration window copies for each new item (a SceneItem with its web item, buttons and renderer).
using UnityEngine;

public static partial class Program
{
    static partial void StartItems()
    {
        Create<TextureCache>();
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
        GameObject item = new GameObject("Item"); // SceneItem sits two levels below the item's base (its flip holder between)
        item.transform.SetParent(new GameObject("Item Flip").transform);
        item.transform.parent.SetParent(template.transform);
        item.AddComponent<SpriteRenderer>();
        item.AddComponent<BoxCollider2D>();
        item.AddComponent<Animator>();
        SceneItem sceneItem = item.AddComponent<SceneItem>();
        sceneItem.Controller = items;
        sceneItem.RecycleBin = recycleBin;
        sceneItem.Live2DModelHolder = new GameObject("Live2D Model Holder");
        sceneItem.Live2DModelHolder.transform.SetParent(item.transform.parent);
        sceneItem.Live2DModelHolder.AddComponent<Animator>();
        sceneItem.webItem = new GameObject("Web Item").AddComponent<WebItem>(); // its own object: a non-web item destroys it
        sceneItem.webItem.transform.SetParent(item.transform);
        sceneItem.webItem.MainItem = sceneItem;
        sceneItem.webItem.WebItemManager = webItems;
        sceneItem.webItem.WebItemButtons = new GameObject("Web Item Buttons").AddComponent<WebItemButtonContainer>();
        sceneItem.webItem.WebItemButtons.transform.SetParent(template.transform);
        template.SetActive(false);
        configWindow.ItemPrototype = template;

        DiscordReactiveController discord = Create<DiscordReactiveController>();
        discord.WebItemManager = webItems;
        Log("items: folder " + Application.streamingAssetsPath + "/Items");
    }
}
#endif
