#if EFFECTS_READY // until the effects part compiles in the build (its files need the config, selection-window and model classes of other parts)
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lean.Gui;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityRawInput;
using Xunit;

[Collection("engine")]
public class EffectsTests
{
    static ConfigItemList EffectConfig(string id)
    {
        return SingletonMonoBehaviour<PostProcessingController>.Instance().API_GetEffectState().GetConfigItemListByID(id);
    }

    static BaseConfigItem_Float VignetteStrength()
    {
        return (BaseConfigItem_Float)EffectConfig("vignette").ConfigItems.First();
    }

    // The models part's test cat, with its model file changed by `edit`.
    internal static string CopyTestCat(string data, System.Action<JObject> edit)
    {
        string folder = Path.Combine(data, "Live2DModels", "TestCat");
        Directory.CreateDirectory(Path.Combine(folder, "TestCat.1024"));
        foreach (string file in Directory.GetFiles(TestCat(), "*", SearchOption.AllDirectories))
        {
            File.Copy(file, Path.Combine(folder, Path.GetRelativePath(TestCat(), file)));
        }
        JObject model = JObject.Parse(File.ReadAllText(Path.Combine(folder, "TestCat.vtube.json")));
        edit(model);
        File.WriteAllText(Path.Combine(folder, "TestCat.vtube.json"), model.ToString());
        return folder;
    }

    internal static object KeyHotkey(string id, string action, string file, string key) =>
        new { HotkeyID = id, Name = id, Action = action, File = file, IsGlobal = true, IsActive = true, Triggers = new { Trigger1 = key, Trigger2 = "", Trigger3 = "", ScreenButton = -1 } };

    static string Preset(string strength, string vignette) => Newtonsoft.Json.JsonConvert.SerializeObject(new
    {
        ConfigLists = new[] { new { ID = "post_processing", Configs = new JObject { ["post_processing-strength"] = strength } }, new { ID = "vignette", Configs = new JObject { ["vignette-strength"] = vignette } },
            new { ID = "color_grading", Configs = new JObject { ["color_grading-strength"] = vignette, ["color_grading-saturation"] = "50" } } }
    });

    // The test cat with keys 1 and 2 loading the effect presets "Bright" (saved on) and "Dark" (saved off), key 3
    // taking a screenshot and key 4 changing the background to "B"; loaded once the effects card has set up its start
    // state. The backgrounds folder holds a.png and b.jpg.
    static TestHost BootWithEffectHotkeys()
    {
        TestHost host = TestHost.Boot(data =>
        {
            CopyTestCat(data, model => model["Hotkeys"] = JArray.FromObject(new[]
            {
                KeyHotkey("bright", "LoadEffectPreset", "Bright", "N1"), KeyHotkey("dark", "LoadEffectPreset", "Dark", "N2"), KeyHotkey("shot", "TakeScreenshot", "", "N3"),
                KeyHotkey("bg", "ChangeBackground", "B", "N4")
            }));
            Directory.CreateDirectory(Path.Combine(data, "Backgrounds"));
            File.WriteAllBytes(Path.Combine(data, "Backgrounds", "a.png"), new Texture2D(2, 2).EncodeToPNG());
            File.WriteAllBytes(Path.Combine(data, "Backgrounds", "b.jpg"), new Texture2D(2, 2).EncodeToPNG());
            Directory.CreateDirectory(Path.Combine(data, "Effects"));
            File.WriteAllText(Path.Combine(data, "Effects", "Bright.effects.json"), Preset("1", "0.6"));
            File.WriteAllText(Path.Combine(data, "Effects", "Dark.effects.json"), Preset("0", "0.8"));
        });
        host.Frames(200);
        VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("testcat0001", ModelLoadPositionType.LoadInCenterDefault);
        host.Frames(2);
        return host;
    }

    internal static void Press(TestHost host, RawKey key, int framesAfter)
    {
        RawKeyInput.SetKeyState(key, true);
        host.Frames(2);
        RawKeyInput.SetKeyState(key, false);
        host.Frames(framesAfter);
    }

    [Fact]
    public void Effects_APresetHotkeyFadesItIn_APresetSavedOffIsUndone_AndTheLastStateIsLoadedAfterARestart()
    {
        using TestHost host = BootWithEffectHotkeys();
        VignetteEffect vignette = Object.FindFirstObjectByType<VignetteEffect>();
        ColorGrading grading = Object.FindFirstObjectByType<UPPS>().PostProcessingVolume.profile.GetSetting<ColorGrading>();
        Press(host, RawKey.N1, 150);
        Assert.Equal(1f, PostProcessingEffects.GetCurrentStrength());
        Assert.Equal(0.6f, VignetteStrength().Target, 3);
        Assert.True(vignette.enabled && grading.enabled.value); // both effects (27th and 10th of the update loop) applied
        Assert.Equal(0.6f * 3, vignette.VignetteMaterial.GetVector("_Vignette_Settings").x, 3);
        Assert.Equal(0.6f * 50, grading.saturation.value, 3);

        Press(host, RawKey.N2, 150);
        Assert.Equal(0f, PostProcessingEffects.GetCurrentStrength());
        Assert.Equal(0f, VignetteStrength().Target);
        Assert.False(vignette.enabled || grading.enabled.value);
        Assert.Equal(0f, grading.saturation.value);

        Press(host, RawKey.N1, 150);
        using TestHost again = host.Restart();
        again.Frames(200);
        Assert.Equal(0.6f, VignetteStrength().Target, 3);
    }

    [Fact]
    public void EffectsWindow_VignetteChosenWithAStrengthTypedInItsRow_ReachesTheEffect()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(200);
        PostProcessingUICard card = Object.FindFirstObjectByType<PostProcessingUICard>();
        card.PostProcessingToggled(true);
        card.SelectPostProcessingEffectsButtonClicked();
        host.Frames(1);
        ModelsTests.Choose(host, "eff_vignette_a", 5);
        host.Frames(20);

        MultiSelectionWindow.GetInstance().ItemListItemContainer.GetComponentsInChildren<MultiSelectionItem>().Single(row => row.FirstTextLine.text == VignetteStrength().Name).SetValueFromTextField("0.5");
        host.Frames(150);
        VignetteEffect vignette = Object.FindFirstObjectByType<VignetteEffect>();
        Assert.True(vignette.enabled);
        Assert.Equal(0.5f * 3, vignette.VignetteMaterial.GetVector("_Vignette_Settings").x, 3);
    }

    [Fact]
    public void Screenshot_TakenByHotkey_IsSavedAsPngByThePreviewWindowsSaveButton()
    {
        using TestHost host = BootWithEffectHotkeys();
        Press(host, RawKey.N3, 200);
        Assert.True(ScreenshotPreviewWindow.IsOpen());

        Object.FindFirstObjectByType<ScreenshotPreviewWindow>().transform.Find("Save Button").GetComponent<LeanButton>().OnClick.Invoke();
        Texture2D saved = new Texture2D(2, 2);
        Assert.True(saved.LoadImage(File.ReadAllBytes(Assert.Single(Directory.GetFiles(host.PathOf("Persistent", "Screenshots"), "*.png")))));
        Assert.Equal((1920, 1080), (saved.width, saved.height));
    }

    [Fact]
    public void Backgrounds_OneIsSelectedByItsHotkeyAndRememberedForTheNextStart()
    {
        using TestHost host = BootWithEffectHotkeys();
        BackgroundLoader loader = Object.FindFirstObjectByType<BackgroundLoader>();
        Assert.Equal(new[] { "a", "b" }, loader.GetAllBackgrounds().Take(2).Select(b => b.BackgroundName));

        Press(host, RawKey.N4, 2);
        Assert.Equal("b", ConfigManager.GetString(ConfigManager.C_LAST_BACKGROUND_NAME));
        Assert.False(loader.TryToLoadBackgroundWithName("c"));

        using TestHost again = host.Restart();
        again.Frames(2);
        Assert.Equal("b", ConfigManager.GetString(ConfigManager.C_LAST_BACKGROUND_NAME));
    }

    // Job 31. The colour background chosen in the background list (after the start's quiet time) opens its colour picker;
    // another background closes it.
    [Fact]
    public void Backgrounds_TheColourBackgroundChosenInTheListOpensItsPicker()
    {
        using TestHost host = BootWithEffectHotkeys();
        host.Frames(420); // past 12.2 s
        BackgroundLoader loader = Object.FindFirstObjectByType<BackgroundLoader>();
        ColorPickerBackground picker = Object.FindFirstObjectByType<TransformController>().colorPickerBackground;
        loader.StartBackgroundSelection();
        ModelsTests.Choose(host, "ColorPicker");
        Assert.True(picker.IsColorPickerShown());

        loader.StartBackgroundSelection();
        ModelsTests.Choose(host, "a");
        Assert.False(picker.IsColorPickerShown());
    }

    // Job 30. With experimental effects allowed, a plugin turns on the model glitch's liquify: the cat's drawables move.
    [Fact]
    public void ModelGlitch_TurnedOnByAPlugin_MovesTheModelsDrawables()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            CopyTestCat(data, model => { });
            TrackersTests.Settings(null, (ConfigManager.C_GENERAL_VFX_USE_EXPERIMENTAL, true))(data);
        });
        host.Frames(300);
        using Plugin plugin = Plugin.Authenticated(host);
        Transform face = ModelsTests.LoadTestCat(host, plugin).Live2DModel.Drawables[0].transform;
        host.Frames(10);
        Assert.Equal(Vector3.zero, face.localPosition);

        Assert.Equal("PostProcessingUpdateResponse", (string)plugin.Request("PostProcessingUpdateRequest", new { postProcessingOn = true, setPostProcessingValues = true, usingRestrictedEffects = true,
            postProcessingValues = new[] { new { configID = "model_glitch-strength_liquify", configValue = "1" } } })["messageType"]);
        host.Frames(100);
        Assert.NotEqual(Vector3.zero, face.localPosition);
    }

    [Fact]
    public void Vban_CapturedAudioIsSentAsVbanPacketsToTheLocalPort()
    {
        using UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Client.ReceiveTimeout = 3000;
        int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
        using TestHost host = TestHost.Boot(TrackersTests.Settings(null, (ConfigManager.C_AUDIO_VBAN_DEST_PORT, port)));
        for (int i = 0; i < 100 && listener.Available == 0; i++) // the audio thread's blocks reach the capture along the clock
        {
            host.Frames(1);
            System.Threading.Thread.Sleep(2);
        }
        IPEndPoint from = null;
        byte[] packet = listener.Receive(ref from);

        Assert.Equal("VBAN", System.Text.Encoding.ASCII.GetString(packet, 0, 4));
        Assert.Equal("VTubeStudio", System.Text.Encoding.ASCII.GetString(packet, 8, 16).TrimEnd('\0'));
        Assert.Equal(28 + 256 * 2, packet.Length);
    }

    [Fact]
    public void Ndi_ValidSettingsAreAppliedAfterTheStartCooldown_BadSizesAreRejected()
    {
        using TestHost host = TestHost.Boot();
        VirtualWebcam webcam = Object.FindFirstObjectByType<VirtualWebcam>();
        NDISettings early = webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, 1280, 720, false, false, false), false);
        Assert.True(early.CooldownNotOverYet);

        host.Frames(500);
        NDISettings applied = webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, 1280, 720, false, false, false), false);
        Assert.True(applied.WasSetSuccessfully);
        Assert.Equal(1280, Object.FindFirstObjectByType<Klak.Ndi.Old.NdiSender>().targetWidth);
        Assert.Equal(720, ConfigManager.GetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_Y));

        host.Frames(200);
        Assert.True(webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, 1000, 720, false, false, false), false).InvalidResolution);
        Assert.True(webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, 8208, 720, false, false, false), false).InvalidResolution);
        Assert.True(webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, -1, 720, false, false, false), false).InvalidResolution);
        Assert.True(webcam.RequestNDISettingsFromAPI(new NDISettings(false, false, true, -1, -1, false, false, false), false).WasSetSuccessfully);
    }
    // Job 30. The effects card's general settings button opens their window; experimental effects are switched on there
    // and the window closed: the setting is kept for the next start.
    [Fact]
    public void GeneralEffectSettings_OpenFromTheCard_AndTheirSettingIsKept()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(2);
        SingletonMonoBehaviour<PostProcessingUICard>.Instance().Clicked_GeneralConfig();
        Assert.True(GeneralPostProcessingConfig.GeneralPostProcessingWindowShown());
        ModelsTests.Row("eff_general_experimental_a").OnOffToggle.TurnOn();
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<LeanButton>().OnPointerClick(null);
        Assert.False(GeneralPostProcessingConfig.GeneralPostProcessingWindowShown());

        using TestHost again = host.Restart();
        again.Frames(2);
        Assert.True(GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS);
    }

    static string TestCat([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels", "TestCat");

    // Job 32. A sound trigger made in the ArtMesh action list's sound-trigger editor on ParamAngleX, with the model
    // folder's sound file and a left-to-right threshold of 10, is saved; the face turned to 15 crosses it.
    [Fact]
    public void ParameterSound_CrossingItsThresholdRequestsItsSound()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            string folder = CopyTestCat(data, model => { });
            // one second of silence, 16-bit mono 44.1 kHz
            File.WriteAllBytes(Path.Combine(folder, "Pop.wav"), new byte[] { 82, 73, 70, 70, 44, 1, 0, 0, 87, 65, 86, 69, 102, 109, 116, 32, 16, 0, 0, 0, 1, 0, 1, 0, 68, 172, 0, 0, 136, 88, 1, 0, 2, 0, 16, 0, 100, 97, 116, 97 }
                .Concat(System.BitConverter.GetBytes(88200)).Concat(new byte[88200]).ToArray());
        });
        host.Frames(300);
        using Plugin plugin = Plugin.Authenticated(host);
        ModelsTests.LoadTestCat(host, plugin);
        host.Frames(1);

        Object.FindFirstObjectByType<ArtMeshDataAdder>().ShowArtMeshDataAdderActionList();
        ModelsTests.Choose(host, "sfx_conf_param_sound_trigger");
        ModelsTests.Choose(host, "sfx_new_param_sound_trigger");
        // The parameter and the sound file, each picked in its row's list and saved there.
        void Pick(string row, string cell)
        {
            ModelsTests.Row(row).GenericButtonClickedInItem();
            host.Frames(2);
            LongListWidget list = Object.FindFirstObjectByType<LongListWidget>();
            list.GetComponentsInChildren<LongListSimpleTextCell_View>().First(view => view.TextA.text.Contains(cell)).ItemClicked();
            list.SaveClicked();
            host.Frames(2);
        }
        Pick("g_live_parameter", "Angle X");
        Pick("sfx_sound_files", "Pop");
        MultiSelectionItem leftToRight = MultiSelectionWindow.GetInstance().ItemListItemContainer.GetComponentsInChildren<MultiSelectionItem>().First(row => row.GetData().FirstLine.Contains("→"));
        leftToRight.OnOffToggle.TurnOn();
        leftToRight.SetValueFromTextField("10");
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<LeanButton>().OnPointerClick(null);
        host.Frames(2);
        ParameterSoundTrigger saved = Assert.Single(ModelsTests.SavedCat(host).ParameterCustomization.SoundTriggers);
        Assert.Equal(("ParamAngleX", true, "Pop.wav"), (saved.ParameterName, saved.ValuePassLeftToRightTriggerOn, Assert.Single(saved.Sounds).FileName));
        Assert.Equal(10f, saved.ValuePassLeftToRightTrigger, 1); // the row's slider step on -30..30
        Assert.Null(Object.FindFirstObjectByType<PlayingSound>());

        // The face turned to 15 (the test cat's ParamAngleX follows FaceAngleX) crosses the trigger's 10.
        for (int i = 0; i < 40 && Object.FindFirstObjectByType<PlayingSound>() == null; i++) // the file loads off the main thread
        {
            plugin.Request("InjectParameterDataRequest", new { faceFound = true, parameterValues = new[] { new { id = "FaceAngleX", value = 15 } } });
            host.Frames(1);
            System.Threading.Thread.Sleep(5);
        }
        AudioSource played = Object.FindFirstObjectByType<PlayingSound>().GetComponent<AudioSource>();
        Assert.Equal("Pop", played.clip.name);
        Assert.Equal(0.8f * 0.9f, played.volume, 3);
        Assert.Equal(1, SingletonMonoBehaviour<SoundPlaybackManager>.Instance().CurrentlyPlayingSoundCount);
    }
}
#endif
