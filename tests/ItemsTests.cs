using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Lean.Gui;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ItemsTests
{
    static byte[] Frame(int delayHundredths)
    {
        return new byte[] { 0x21, 0xF9, 4, 0, (byte)delayHundredths, 0, 0, 0, 0x2C, 0, 0, 0, 0, 2, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0 };
    }

    static void WriteGif(string path, params int[] delays)
    {
        using FileStream file = File.Create(path);
        file.Write(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 2, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 });
        foreach (int delay in delays)
        {
            file.Write(Frame(delay));
        }
        file.WriteByte(0x3B);
    }

    [Fact]
    public void AnimatedGif_FramesFollowTheirDelaysAndTheImageIsCachedByPath()
    {
        using TestHost host = TestHost.Boot();
        string gif = host.PathOf("wave.gif");
        WriteGif(gif, 10, 30);

        CachedImageNormalOrAnimated image = CachedImageNormalOrAnimated.CreateOrGetCachedFromFilePath(gif);

        Assert.True(image.valid);
        Assert.True(image.animated);
        Assert.Equal(2, image.mainSprite.texture.width);
        Assert.Same(image.mainSprite, image.GetForTime(0.05f));
        Assert.NotSame(image.mainSprite, image.GetForTime(0.15f));
        Assert.Same(image.mainSprite, image.GetForTime(0.45f));
        Assert.Same(image, CachedImageNormalOrAnimated.CreateOrGetCachedFromFilePath(gif));
        CachedImageNormalOrAnimated.ClearCache();
    }

    [Fact]
    public void MissingOrShortDelayImages_MissingIsInvalidAndNotCached_ShortDelayPlaysAtTenFps()
    {
        using TestHost host = TestHost.Boot();
        string missing = host.PathOf("missing.gif");
        Assert.False(CachedImageNormalOrAnimated.CreateOrGetCachedFromFilePath(missing).valid);
        Assert.False(CachedImageNormalOrAnimated.HasValidInCache(missing));

        string fast = host.PathOf("fast.gif");
        WriteGif(fast, 1, 1);
        CachedImageNormalOrAnimated image = CachedImageNormalOrAnimated.CreateOrGetCachedFromFilePath(fast);
        Assert.Same(image.mainSprite, image.GetForTime(0.09f));
        Assert.NotSame(image.mainSprite, image.GetForTime(0.11f));
        CachedImageNormalOrAnimated.ClearCache();
    }

    static string TestCat([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels", "TestCat");

    static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    // The selection window's rows and a row's title.
    static Transform[] Rows() => ItemSelectionWindow.Instance().ItemListItemContainer.transform.Cast<Transform>().ToArray();

    static string Title(Transform row) => row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Trim();

    // The items circle button opens the item list.
    static Transform[] OpenItemList(TestHost host)
    {
        UnityEngine.Object.FindFirstObjectByType<CircleButtonController>().transform.Find("Items Button").GetComponent<LeanButton>().OnPointerClick(null);
        host.Frames(1);
        return Rows();
    }

    // The item chosen in the item list and ordered from the configuration window.
    static void OrderItem(TestHost host, string name)
    {
        OpenItemList(host);
        ModelsTests.Choose(host, name, 5);
        ItemConfigWindow.Instance().OrderSelectButton.OnPointerClick(null);
        host.Frames(10);
    }

    [Fact]
    public void ItemsFolder_BuildsTheCatalogue_AndItemsAddedToTheSceneAreSavedAndLoadedBackOnRestart()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            string items = Path.Combine(data, "Items");
            Directory.CreateDirectory(Path.Combine(items, "frames"));
            File.WriteAllBytes(Path.Combine(items, "star.png"), new Texture2D(4, 4).EncodeToPNG());
            WriteGif(Path.Combine(items, "wave.gif"), 10, 10);
            File.WriteAllBytes(Path.Combine(items, "frames", "f1.png"), new Texture2D(2, 2).EncodeToPNG());
            File.WriteAllBytes(Path.Combine(items, "frames", "f2.png"), new Texture2D(2, 2).EncodeToPNG());
            CopyFolder(TestCat(), Path.Combine(items, "cat"));
        });
        host.Frames(5);
        ItemController items = ItemController.Instance();

        Assert.Equal(new[] { "cat<size=0%>LIVE2D</size>", "frames", "star", "wave" }, OpenItemList(host).TakeLast(4).Select(Title));
        Assert.Equal(new[] { ItemAssetType.Live2D, ItemAssetType.AnimationFolder, ItemAssetType.Image, ItemAssetType.AnimationGIF }, items.AvailableItems.Select(i => i.AssetType));

        foreach (string name in new[] { "star", "wave", "frames", "cat" })
        {
            OrderItem(host, name);
        }
        Assert.Equal(4, items.ItemCountInScene());
        Assert.Equal("TestCat", items.GetAllItemsInScene()[3].GetVTubeStudioModel().Live2DModel.name);

        using TestHost restarted = host.Restart();
        restarted.Frames(10);

        List<ItemMetadata> back = ItemController.Instance().CurrentItemsInSceneMetadata;
        Assert.Equal(new[] { "star", "wave", "frames", "cat" }, back.Select(i => i.ItemName));
        Assert.Equal(new[] { ItemAssetType.Image, ItemAssetType.AnimationGIF, ItemAssetType.AnimationFolder, ItemAssetType.Live2D }, back.Select(i => i.AssetType));
        Assert.Equal("TestCat", ItemController.Instance().GetAllItemsInScene()[3].GetVTubeStudioModel().Live2DModel.name);
    }

    // The item configuration window reads its FPS in the en-US culture: the tests run with the program's globalization
    // settings (its runtime config, beside them), so they meet the cultures the program meets.
    [Fact]
    public void Globalization_TheTestsRunWithTheProgramsSettings()
    {
        JObject program = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VTS.runtimeconfig.json")));
        JProperty[] settings = ((JObject)program["runtimeOptions"]["configProperties"]).Properties().Where(p => p.Name.StartsWith("System.Globalization.")).ToArray();
        Assert.NotEmpty(settings);
        Assert.All(settings, setting => Assert.Equal(setting.Value.ToString(), AppContext.GetData(setting.Name)?.ToString(), ignoreCase: true));
    }

    static string Members(params string[] ids) =>
        "{\"type\":\"update\",\"state\":{\"isConnected\":true,\"isPremium\":true,\"user\":{\"id\":\"a\",\"name\":\"Ann\",\"avatar\":\"\"},\"members\":["
        + string.Join(",", ids.Select(id => "{\"id\":\"" + id + "\",\"name\":\"" + id + "\",\"url\":\"https://" + DiscordReactiveController.DISCORD_REACTIVE_URL_SIMPLE + "/" + id + "\"}")) + "]}}";

    [Fact]
    public void DiscordReactivePageMessages_AddAWebItemPerVoiceMemberAndRemoveTheOnesWhoLeft()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(5);
        DiscordReactiveController discord = DiscordReactiveController.Instance();
        discord.ReactiveOnToggle.TurnOn();
        host.Frames(5);
        Vuplex.WebView.StandaloneWebView page = (Vuplex.WebView.StandaloneWebView)discord.GetComponentInChildren<Vuplex.WebView.WebViewPrefab>().WebView;

        page.EmitMessage(Members("a", "b"));
        host.Frames(80);
        List<SceneItem> shown = WebItemController.Instance().GetDiscordReactiveWebItems();
        Assert.Equal(new[] { "a", "b" }, shown.Select(i => i.ItemInfo.DiscordReactiveUserID).OrderBy(id => id));
        Assert.Equal("https://" + DiscordReactiveController.DISCORD_REACTIVE_URL_SIMPLE + "/b", shown.Single(i => i.ItemInfo.DiscordReactiveUserID == "b").ItemInfo.WebItemURL);

        page.EmitMessage(Members("a"));
        host.Frames(80);
        Assert.Equal(new[] { "a" }, WebItemController.Instance().GetDiscordReactiveWebItems().Select(i => i.ItemInfo.DiscordReactiveUserID));
    }

    static void WriteStarItem(string data)
    {
        Directory.CreateDirectory(Path.Combine(data, "Items"));
        File.WriteAllBytes(Path.Combine(data, "Items", "star.png"), new Texture2D(4, 4).EncodeToPNG());
    }

    [Fact]
    public void Thumbnails_AreNamedByItemFileAndSize_AndAChangedFileReplacesItsThumbnail()
    {
        using TestHost host = TestHost.Boot(WriteStarItem);
        host.Frames(200);
        ItemThumbnailCreator thumbnails = UnityEngine.Object.FindObjectOfType<ItemThumbnailCreator>();
        string[] Thumbnails() => Directory.GetFiles(IOHelper.GetItemThumbnailFolderPath()).Select(Path.GetFileName).ToArray();
        long size = new FileInfo(host.PathOf("Items", "star.png")).Length;
        Assert.Equal(new[] { "star.png___" + size + ".png" }, Thumbnails());
        Assert.NotNull(thumbnails.GetItemThumbnailCached("star.png"));

        File.WriteAllBytes(host.PathOf("Items", "star.png"), new Texture2D(64, 32).EncodeToPNG());
        thumbnails.RunThumbnailScanIfNotOngoing();
        host.Frames(200);
        Assert.Equal(new[] { "star.png___" + new FileInfo(host.PathOf("Items", "star.png")).Length + ".png" }, Thumbnails());
    }

    // Star and wave in the items folder, and the test cat with key 1 toggling the item scene "Stream A".
    static TestHost BootWithItemsAndModel() => TestHost.Boot(data =>
    {
        WriteStarItem(data);
        WriteGif(Path.Combine(data, "Items", "wave.gif"), 10, 10);
        EffectsTests.CopyTestCat(data, model => model["Hotkeys"] = JArray.FromObject(new[] { EffectsTests.KeyHotkey("scene", "ToggleItemScene", "Stream A", "N1") }));
    });

    [Fact]
    public void ItemScene_TheItemsSavedAsAScene_ComeBackByItsHotkeyAfterRemoveAll_AndAnEmptyNameIsRefused()
    {
        using TestHost host = BootWithItemsAndModel();
        using Plugin plugin = Plugin.Authenticated(host);
        ModelsTests.LoadTestCat(host, plugin);
        OrderItem(host, "star");
        OrderItem(host, "wave");
        ItemSceneWindow scenes = UnityEngine.Object.FindFirstObjectByType<ItemSceneWindow>();
        scenes.ShowItemSceneList();
        host.Frames(1);
        ModelsTests.Choose(host, "item_scene_create_new", 5);
        Assert.Equal(new[] { "star", "wave" }, scenes.ItemListItemContainer.GetComponentsInChildren<SceneItemListUIEntry>().Select(row => row.ItemNameText.text).OrderBy(n => n));

        scenes.SaveClicked();
        Assert.True(scenes.SaveButtonClickBlocker.activeSelf);
        Assert.False(Directory.Exists(IOHelper.GetItemScenesFolderPath()));

        scenes.TextInputSceneName.text = "Stream A";
        scenes.SceneNameEditDone("Stream A");
        Assert.False(scenes.SaveButtonClickBlocker.activeSelf);
        scenes.SaveClicked();
        ItemScene saved = JsonUtility.FromJson<ItemScene>(File.ReadAllText(Path.Combine(IOHelper.GetItemScenesFolderPath(), "Stream A.itemscene.json")));
        Assert.Equal(new[] { "star", "wave" }, saved.Items.Select(i => i.ItemName).OrderBy(n => n));

        OpenItemList(host);
        ModelsTests.Choose(host, "remove_all_items_from_scene", 5);
        host.Frames(150);
        Assert.Equal(0, ItemController.Instance().ItemCountInScene());
        EffectsTests.Press(host, UnityRawInput.RawKey.N1, 20);
        Assert.Equal(new[] { "star", "wave" }, ItemController.Instance().GetAllItemsInScene().Select(i => i.ItemInfo.ItemName).OrderBy(n => n));
    }

    [Fact]
    public void ItemSettings_OpenedByALongClick_KeepWithinModelPinTurnedOnForTheItemAndItsNextCopy()
    {
        using TestHost host = BootWithItemsAndModel();
        using Plugin plugin = Plugin.Authenticated(host);
        ModelsTests.LoadTestCat(host, plugin);
        OrderItem(host, "star");
        ItemController items = ItemController.Instance();
        items.GetFirstItemInList().OpenSettingsForThisItem();
        host.Frames(20);
        MultiSelectionWindow window = MultiSelectionWindow.GetInstance();
        Assert.Equal("wip_feature_name_a", window.ItemListItemContainer.GetComponentsInChildren<MultiSelectionItemSectionDivider>().First().MainTitleText.text);
        window.ItemListItemContainer.GetComponentsInChildren<MultiSelectionItem>().Single(row => row.FirstTextLine.text == "wip_insert_into_model_general_a").OnOffToggle.TurnOn();
        window.transform.Find("OK Button").GetComponent<LeanButton>().OnClick.Invoke();
        host.Frames(20);
        Assert.True(items.GetFirstItemInList().ItemInfo.WithinModelPin_On);

        OpenItemList(host);
        ModelsTests.Choose(host, "remove_all_items_from_scene", 5);
        host.Frames(150);
        OrderItem(host, "star");
        Assert.True(items.GetFirstItemInList().ItemInfo.WithinModelPin_On);
    }

    // Job 24. In the item list the remembered cat is loaded as a Live2D item (its question answered yes); in the Live2D
    // item window that opens, "return to default when not pinned" is switched on and saved into the item's model file.
    [Fact]
    public void Live2DItemWindow_ASettingOfTheModelLoadedAsAnItem_IsSavedInTheItemsModelFile()
    {
        using TestHost host = ModelsTests.BootWithRememberedCat();
        host.Frames(2);
        ItemController.Instance().ShowItemLoadWindow();
        ModelsTests.Choose(host, "load_current_model_as_l2d_item");
        ItemSelectionWindow.Instance().selectionButton.OnPointerClick(null);
        host.Frames(2);
        ModelsTests.Row("return_default_when_not_pinned").OnOffToggle.TurnOn();
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<LeanButton>().OnPointerClick(null);

        Assert.True(ModelDefinitionJSON.FromJson(File.ReadAllText(host.PathOf("Items", "TestCat", "TestCat.vtube.json"))).ItemSettings.OnlyMoveWhenPinned);
    }
}
