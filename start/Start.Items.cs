#if ITEMS_READY // until the items part compiles in the build (it needs the model, selection-window and collab classes)
// The items part of the start: the item system's managers as the scene holds them, and the item template the
// configuration window copies for each new item (a SceneItem with its web item, buttons and renderer). The model
// loader's events keep the items pinned to each model; Discord reactive's on/off toggle is joined to its log-in.
// The items circle button opens the item list, whose choice goes to the item controller; the configuration window
// (its FPS field with the text it writes) spawns the chosen item by its order button and closes.
using UnityEngine;

public static partial class Program
{
    static partial void StartItems()
    {
        Create<TextureCache>();
        Create<AsyncHelper>();
        ItemRecycleBin recycleBin = Create<ItemRecycleBin>();
        Create<WebpConvert>();
        ItemThumbnailCreator thumbnails = Create<ItemThumbnailCreator>();
        thumbnails.SquareFitShaderMaterial = new Material(Shader.Find("Square Fit"));
        ItemDefaultsController defaults = Create<ItemDefaultsController>();
        GeneralItemSettings generalSettings = Create<GeneralItemSettings>();
        ItemPinSettings pinSettings = Create<ItemPinSettings>();
        Create<ArtMeshLongListWidget>(); // the art mesh list the item settings window closes with it
        ItemSceneWindow sceneWindow = CreateWindow<ItemSceneWindow>();
        sceneWindow.NewItemSceneTexture = new Texture2D(8, 8);
        // The parts its scene form reads around them: the delete button two levels inside its area, the name field in
        // its area (a RectTransform) on its background (an Image), and the row template's parts as its children, the
        // FPS text on its badge. Its choices (create new or a scene) come back from the selection window.
        sceneWindow.DeleteSceneButton.transform.SetParent(HotkeysUiChild<RectTransform>(HotkeysUiChild<RectTransform>(sceneWindow.transform, "Delete Area").transform, "Delete Button Holder").transform);
        sceneWindow.TextInputSceneName.transform.SetParent(HotkeysUiChild<RectTransform>(HotkeysUiChild<UnityEngine.UI.Image>(sceneWindow.transform, "Scene Name Background").transform, "Scene Name Area").transform);
        sceneWindow.ItemListItemContainer.AddComponent<RectTransform>();
        HotkeysUiPrefabParts(sceneWindow.ItemTemplate, nameof(SceneItemListUIEntry.ItemSceneConfigWindow));
        sceneWindow.ItemTemplate.ItemFPSText.transform.SetParent(HotkeysUiChild<RectTransform>(sceneWindow.ItemTemplate.transform, "FPS Badge").transform);
        Live2DItemManager live2DItems = Create<Live2DItemManager>();
        new GameObject("SceneObjects"); // where Live2D items put their models
        WebItemController webItems = Create<WebItemController>();

        ItemController items = Create<ItemController>();
        items.ItemCamera = new GameObject("Item Camera").AddComponent<Camera>();
        items.Live2DItems = live2DItems;
        items.WebItems = webItems;
        items.ItemThumbnails = thumbnails;
        items.RemoveAllItemsFromSceneTexture = items.Texture_loadModelAsLive2DItem = items.Texture_generalItemSettings =
            items.Texture_configLoadedItems = items.Texture_newWebItem = new Texture2D(8, 8);

        // The smoothing slider counts in hundredths, as the item list shows the smoothing.
        ItemConfigWindow configWindow = CreateWithSlider<ItemConfigWindow>(100, (window, slider) =>
        {
            window.ItemSmoothingSlider = slider;
            slider.SliderValueChangedEvent.AddListener(window.ItemSmoothingValueChanged);
        });
        items.ItemConfig = configWindow;
        configWindow.FPSInputField.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        configWindow.OrderSelectButton.OnClick.AddListener(configWindow.SpawnItemButtonClicked);
        configWindow.OrderSelectButton.OnClick.AddListener(configWindow.DisableWindow);
        items.ItemSelector.itemSelected.AddListener(items.OnItemSelectionEventOver);
        HotkeysUiCircleButton(Object.FindFirstObjectByType<CircleButtonController>(), "Items Button", items.ShowItemLoadWindow);
        items.ItemChanged.AddListener(configWindow.ItemAdded);
        items.ItemChanged.AddListener(defaults.SceneItemChanged);
        items.ItemChanged.AddListener(recycleBin.ItemAdded);
        VTubeStudioModelLoader loader = Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        loader.modelLoadStarted.AddListener(items.ModelLoadStarted);
        loader.modelLoaded.AddListener(items.ModelLoaded);
        // The item's base (moved, flipped as a whole) holds a transform that holds the SceneItem and the Live2D holders.
        Transform itemsHolder = new GameObject("Items").transform;
        GameObject template = new GameObject("Item Template");
        template.transform.SetParent(itemsHolder);
        GameObject middle = new GameObject("Item Transform");
        middle.transform.SetParent(template.transform);
        GameObject itemObject = new GameObject("Item");
        itemObject.transform.SetParent(middle.transform);
        itemObject.AddComponent<Animator>();
        itemObject.AddComponent<SpriteRenderer>();
        ItemMovementTracker movement = itemObject.AddComponent<ItemMovementTracker>();
        movement.ItemBaseTransform = template.transform;
        movement.ItemSpriteTransform_OnlyAnimatesWhenFadeInOut = itemObject.transform;
        GameObject flipHolder = new GameObject("Live2D Flip Holder");
        flipHolder.transform.SetParent(middle.transform);
        GameObject modelHolder = new GameObject("Live2D Model Holder");
        modelHolder.transform.SetParent(flipHolder.transform);
        modelHolder.AddComponent<Animator>();
        GameObject webObject = new GameObject("Web Item");
        webObject.transform.SetParent(itemObject.transform);
        SceneItem sceneItem = itemObject.AddComponent<SceneItem>();
        sceneItem.Controller = items;
        sceneItem.RecycleBin = recycleBin;
        sceneItem.ItemContainer = itemsHolder;
        sceneItem.MovementTracker = movement;
        // The model's move/scale/rotate object, under the scene's name that pinned items look it up by.
        sceneItem.ModelTransformController = Object.FindFirstObjectByType<TransformController>();
        sceneItem.ModelTransformController.name = "ModelScaleTranslateRotate";
        sceneItem.Live2DModelFlipHolder = flipHolder;
        sceneItem.Live2DModelHolder = modelHolder;
        sceneItem.GestureTransformer = template.AddComponent<TouchScript.Behaviors.Transformer>();
        sceneItem.webItem = webObject.AddComponent<WebItem>();
        sceneItem.webItem.MainItem = sceneItem;
        sceneItem.webItem.WebItemManager = webItems;
        GameObject buttons = new GameObject("Web Item Buttons");
        buttons.transform.SetParent(webObject.transform);
        sceneItem.webItem.WebItemButtons = buttons.AddComponent<WebItemButtonContainer>();
        template.SetActive(false);
        configWindow.ItemPrototype = template;

        DiscordReactiveController discord = Create<DiscordReactiveController>();
        discord.WebItemManager = webItems;
        JoinToggle(discord.ReactiveOnToggle, discord.Toggled_LogIn);
        discord.UserImage.gameObject.AddComponent<SelfDownloadingImage>();
        ItemsSelectionWindows(items);
        Log("items: folder " + Application.streamingAssetsPath + "/Items");
    }

    // The selection window's front for lists of scene items, files and other choices (the window, the item controller
    // and the thumbnails are the scene's), and the Live2D item window, which hears the item changes.
    static void ItemsSelectionWindows(ItemController items)
    {
        Create<ItemSelectionProxy>();
        items.ItemChanged.AddListener(Create<Live2DItemConfiguration>().ItemLoadedUnloaded);
    }
}
#endif
