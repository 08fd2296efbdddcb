#if HOTKEYS_READY // until the hotkeys/UI part compiles in the build
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Lean.Gui;
using Rewired;
using UnityEngine;
using UnityRawInput;
using Xunit;

[Collection("engine")]
public class HotkeysUiTests
{
    private const string TestCatID = "testcat0001";

    private static string ModelsData([CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels", "TestCat");
    }

    // The models part's test cat, with one hotkey saved in its model file: key 1 toggles closed_eyes.
    private static TestHost BootWithHotkeyCat()
    {
        return TestHost.Boot(data =>
        {
            string folder = Path.Combine(data, "Live2DModels", "TestCat");
            Directory.CreateDirectory(Path.Combine(folder, "TestCat.1024"));
            foreach (string file in Directory.GetFiles(ModelsData(), "*", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(folder, Path.GetRelativePath(ModelsData(), file)));
            }
            string modelFile = Path.Combine(folder, "TestCat.vtube.json");
            JObject model = JObject.Parse(File.ReadAllText(modelFile));
            model["Hotkeys"] = JArray.FromObject(new[]
            {
                new { HotkeyID = "hk-eyes", Name = "Eyes", Action = "ToggleExpression", File = "closed_eyes.exp3.json", IsGlobal = true, IsActive = true, Triggers = new { Trigger1 = "N1", Trigger2 = "", Trigger3 = "", ScreenButton = -1 } }
            });
            File.WriteAllText(modelFile, model.ToString());
        });
    }

    private static List<(HotkeyEntry entry, HotkeyManager.HotkeyEventExecutionResult result)> RecordResults(HotkeyManager hotkeys)
    {
        var results = new List<(HotkeyEntry, HotkeyManager.HotkeyEventExecutionResult)>();
        hotkeys.hotkeyExecutionResultEvent.AddListener((apiEvent, entry, result, fromApi) => results.Add((entry, result)));
        return results;
    }

    private static void Key(TestHost host, RawKey key, bool down)
    {
        RawKeyInput.SetKeyState(key, down);
        host.Frames(2);
    }

    [Fact]
    public void Job17_KeyBoundToExpressionHotkey_TogglesTheExpression()
    {
        using TestHost host = BootWithHotkeyCat();
        host.Frames(1);
        Assert.Equal(ModelLoadRequestResult.LoadingStarted, VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(TestCatID, ModelLoadPositionType.LoadInCenterDefault));
        host.Frames(2);
        HotkeyManager hotkeys = UnityEngine.Object.FindFirstObjectByType<HotkeyManager>();
        var results = RecordResults(hotkeys);

        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        host.Frames(50);

        Assert.Contains(results, r => r.entry.HotkeyID == "hk-eyes" && r.result == HotkeyManager.HotkeyEventExecutionResult.OK);
        Assert.True(VTubeStudioModelLoader.GetMainModel().NamedParams["ParamEyeLOpen"].Value < 0.5f);

        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        host.Frames(50);
        Assert.True(VTubeStudioModelLoader.GetMainModel().NamedParams["ParamEyeLOpen"].Value > 0.5f);
    }

    // Job 17. Key 1 has toggled closed_eyes, then the cat is loaded again: key 1 now runs the reloaded cat's hotkey
    // once, and the entry of the cat before the reload is gone.
    [Fact]
    public void Job17_AfterTheModelIsLoadedAgain_TheKeyRunsItsHotkeyOnce()
    {
        using TestHost host = BootWithHotkeyCat();
        host.Frames(1);
        VTubeStudioModelLoader loader = VTubeStudioModelLoader.Instance();
        Assert.Equal(ModelLoadRequestResult.LoadingStarted, loader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(TestCatID, ModelLoadPositionType.LoadInCenterDefault));
        host.Frames(2);
        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        host.Frames(50);

        Assert.Equal(ModelLoadRequestResult.LoadingStarted, loader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(TestCatID, ModelLoadPositionType.LoadInCenterDefault));
        host.Frames(50);
        var results = RecordResults(UnityEngine.Object.FindFirstObjectByType<HotkeyManager>());
        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        host.Frames(50);

        Assert.Single(results, r => r.entry.HotkeyID == "hk-eyes");
    }

    // Job 17. In the hotkeys tab a new hotkey of the remembered cat gets its action and expression from the lists and
    // key 1 from the record window (pressed on the keyboard stand-in, then Done): the model file keeps it, and key 1
    // then switches closed_eyes on.
    [Fact]
    public void HotkeysTab_NewExpressionHotkeyWithARecordedKey_IsSavedAndTheKeyTogglesTheExpression()
    {
        using TestHost host = ModelsTests.BootWithRememberedCat();
        host.Frames(2);
        ConfigTab_Hotkeys tab = UnityEngine.Object.FindFirstObjectByType<ConfigTab_Hotkeys>();
        tab.AddItem();
        HotkeyConfigItem row = tab.HotkeyConfigListContainer.GetComponentsInChildren<HotkeyConfigItem>().Single();
        row.HotkeyTypeButtonClicked();
        ModelsTests.Choose(host, "change_expression");
        row.HotkeyAnimationButtonClicked();
        ModelsTests.Choose(host, "closed_eyes");
        row.RecordKeyComboButtonClicked();
        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        RecordHotkeyWindow.Instance().DoneClicked();
        host.Frames(20); // keys go to the recorder until a moment after Done

        HotkeyEntry saved = Assert.Single(ModelsTests.SavedCat(host).Hotkeys);
        Assert.Equal(("ToggleExpression", "closed_eyes.exp3.json", "N1"), (saved.Action, saved.File, saved.Triggers.Trigger1));
        Key(host, RawKey.N1, true);
        Key(host, RawKey.N1, false);
        host.Frames(50);
        Assert.True(VTubeStudioModelLoader.GetMainModel().NamedParams["ParamEyeLOpen"].Value < 0.5f);
    }

    // Job 17. The remembered cat with a hotkey on on-screen button 1 that toggles closed_eyes, and on-screen hotkeys
    // switched on in the hotkeys tab: button 2, which no hotkey has, runs nothing; button 1 closes the eyes.
    [Fact]
    public void OnScreenButton_OfAnExpressionHotkey_TogglesIt_AndAButtonNoHotkeyHasDoesNothing()
    {
        using TestHost host = TestHost.Boot(data => TrackersTests.Settings(Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { HotkeyID = "hk-eyes", Name = "Eyes", Action = "ToggleExpression", File = "closed_eyes.exp3.json", IsGlobal = true, IsActive = true,
            Triggers = new { Trigger1 = "", Trigger2 = "", Trigger3 = "", ScreenButton = 1 } } }), (ConfigManager.C_LAST_MODEL_PATH, Path.Combine(data, "Live2DModels", "TestCat", "TestCat.vtube.json")))(data));
        host.Frames(2);
        ConfigTab_Hotkeys tab = UnityEngine.Object.FindFirstObjectByType<ConfigTab_Hotkeys>();
        tab.UseOnScreenHotkeysToggled(true);
        var results = RecordResults(UnityEngine.Object.FindFirstObjectByType<HotkeyManager>());
        LeanButton Button(int id) => tab.OnScreenButtonHotkeyCanvasGroup.transform.Find("On-Screen Button " + id).GetComponent<LeanButton>();

        Button(2).OnPointerClick(null);
        host.Frames(50);
        Assert.Empty(results);
        Assert.True(VTubeStudioModelLoader.GetMainModel().NamedParams["ParamEyeLOpen"].Value > 0.5f);

        Button(1).OnPointerClick(null);
        host.Frames(50);
        Assert.Contains(results, r => r.entry.HotkeyID == "hk-eyes" && r.result == HotkeyManager.HotkeyEventExecutionResult.OK);
        Assert.True(VTubeStudioModelLoader.GetMainModel().NamedParams["ParamEyeLOpen"].Value < 0.5f);
    }

    [Fact]
    public void Keys_OnlyTheKeyboardRangeIsHeld_AndKeyUpReleasesIt()
    {
        using TestHost host = BootWithHotkeyCat();
        host.Frames(1);
        VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(TestCatID, ModelLoadPositionType.LoadInCenterDefault);
        host.Frames(2);
        HotkeyManager hotkeys = UnityEngine.Object.FindFirstObjectByType<HotkeyManager>();

        Key(host, RawKey.N1, true);
        Assert.Contains(RestrictedRawKey.N1, hotkeys.GetPressedKeys());
        Key(host, RawKey.N1, false);
        Assert.DoesNotContain(RestrictedRawKey.N1, hotkeys.GetPressedKeys());

        hotkeys.HandleKeyDown_macOSBackground(RawKey.ControllerCross);
        Assert.DoesNotContain(RestrictedRawKey.ControllerCross, hotkeys.GetPressedKeys());
    }

    [Fact]
    public void HotkeyFromSavedEntry_UnknownKeyOrActionFallsBack()
    {
        Hotkey hotkey = HotkeyManager.CreateHotkeyFromHotkeyEntryJSON(new HotkeyEntry
        {
            HotkeyID = "x",
            Action = "NoSuchAction",
            Triggers = new Triggers { Trigger1 = "NoSuchKey", Trigger2 = "LeftShift", ScreenButton = 3 }
        });

        Assert.Equal(HotkeyAction.Unset, hotkey.Action);
        Assert.Equal(RestrictedRawKey.None, hotkey.Trigger1);
        Assert.Equal(RestrictedRawKey.LeftShift, hotkey.Trigger2);
        Assert.Equal(3, hotkey.ScreenButtonID);
    }

    // A controller plugged into the controller library's stand-in, listed once the selection manager has started it.
    private static Joystick PlugInPad(TestHost host)
    {
        Joystick pad = new Joystick(0, "Test Pad", Guid.NewGuid());
        ReInput.controllers.Connect(pad);
        host.Frames(150);
        return pad;
    }

    // Job 23. The pad's left stick at 0.5 and the mouse at ¾,¼ of its region become their parameters; the controller's
    // text widget opens from its button and shows the stick.
    [Fact]
    public void Job23_ControllerStickAndMousePosition_BecomeTheirParameters_AndTheTextWidgetShowsThem()
    {
        using TestHost host = TestHost.Boot(TrackersTests.Settings(null, (ConfigManager.C_MOUSE_X_MAX, 1000), (ConfigManager.C_MOUSE_Y_MAX, 800)));
        Joystick pad = PlugInPad(host);
        pad.SetActionValue(ControllerAction.Action_LeftStickX, 0.5f);

        Input.mousePosition = new Vector3(750, Screen.height - 200, 0);
        host.Frames(5);

        SpecialParameters parameters = UnityEngine.Object.FindFirstObjectByType<SpecialParameters>();
        Assert.True(parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickLeftX, out float stick));
        Assert.Equal(0.5f, stick, 3);
        Assert.True(parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionX, out float x));
        Assert.True(parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionY, out float y));
        Assert.Equal((0.5f, 0.5f), ((float) Math.Round(x, 3), (float) Math.Round(y, 3)));

        ControllerParamCalculator.Instance().ShowParametersClicked(); // the controller card's button for its parameters
        host.Frames(3);
        SimpleTextWidget_Controller shown = UnityEngine.Object.FindFirstObjectByType<SimpleTextWidget_Controller>();
        Assert.EndsWith("0.50", shown.Section_Sticks.Text_ValueDouble1_1.text);
    }

    [Fact]
    public void Job23_ControllerWidget_SetupMapsThePadAndSavesIt_ResetClearsIt()
    {
        using TestHost host = TestHost.Boot();
        Joystick pad = PlugInPad(host);
        ControllerWidgetLoader.Instance().ToggleOpen(); // the settings card's controller input button
        host.Frames(2);
        Assert.True(ControllerWidgetLoader.Instance().IsControllerWidgetOpen());
        ControllerWidget widget = UnityEngine.Object.FindFirstObjectByType<ControllerWidget>();
        TMPro.TMP_Dropdown dropdown = widget.ControllerSelectionDropdown.MainDropdown;
        Assert.False(widget.SetupButton.interactable); // "any controller" is chosen by default
        dropdown.value = dropdown.options.FindIndex(option => option.text.Contains("Test Pad"));
        Assert.True(widget.SetupButton.interactable);

        ItemSelectionWindow yesNo = ItemSelectionWindow.Instance();
        widget.ClickedStartControllerSetup();
        yesNo.selectionButton.OnPointerClick(null); // yes to the question
        widget.ClickedSkipSetupStep(); // the first wait for released buttons skipped: the cross step comes next
        foreach (string element in new[] { "Button 3", "Axis 0" }) // the first two steps (cross, circle) answered on the pad
        {
            host.Frames(20);
            pad.SetActionValue(element, 1f);
            host.Frames(2);
            pad.SetActionValue(element, 0f);
        }
        string saved = host.PathOf("Config", ControllerSetup.CONTROLLER_SETUP_FILE_NAME);
        for (int i = 0; i < 200 && !File.Exists(saved); i++) // the others skipped
        {
            host.Frames(2);
            widget.ClickedSkipSetupStep();
        }
        JArray Mapped() => (JArray)JObject.Parse(File.ReadAllText(saved))["MainPlayer"][pad.deviceInstanceGuid + "/Default/Default"];
        Assert.Equal(new[] { "ButtonX=Button 3", "ButtonCircle=Axis 0" }, Mapped().Select(map => map["action"] + "=" + map["element"]));

        widget.ResetSetupClicked();
        yesNo.selectionButton.OnPointerClick(null); // yes to the question
        Assert.Empty(Mapped());
    }

    [Fact]
    public void Mouse_OutsideTheRegionIsClampedToItsEdge()
    {
        using TestHost host = TestHost.Boot(TrackersTests.Settings(null, (ConfigManager.C_MOUSE_X_MIN, 100), (ConfigManager.C_MOUSE_X_MAX, 300), (ConfigManager.C_MOUSE_Y_MAX, 100)));
        host.Frames(3); // an idle mouse at the screen's lower left corner: left of and below the region
        SpecialParameters parameters = UnityEngine.Object.FindFirstObjectByType<SpecialParameters>();
        parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionX, out float x);
        parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionY, out float y);
        Assert.Equal((-1f, -1f), (x, y));

        Input.mousePosition = new Vector3(5000, Screen.height - 50, 0);
        host.Frames(3);
        parameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionX, out x);
        Assert.Equal(1f, x, 3);
    }

    [Fact]
    public void Job36_SettingsWindowTabsAndDialogs_WorkThroughTheirButtons()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(2);
        ConfigWindowController settings = UnityEngine.Object.FindFirstObjectByType<ConfigWindowController>();
        ConfigWindowTab[] tabs = UnityEngine.Object.FindObjectsByType<ConfigWindowTab>(FindObjectsSortMode.None);
        UnityEngine.Object.FindFirstObjectByType<CircleButtonController>().AllCircleButtons[0].GetComponent<LeanButton>().OnPointerClick(null);
        Assert.True(ConfigWindowController.IsConfigWindowVisible());
        for (int id = 3; id >= 0; id--)
        {
            settings.ConfigWindowSwitch.State = id;
            Assert.Equal(new[] { id }, tabs.Where(tab => tab.IsSelected()).Select(tab => tab.WindowID));
        }
        ConfigTab_General general = tabs.OfType<ConfigTab_General>().Single(); // on the desktop, only the desktop's network item
        Assert.True(general.NetworkClientListItem != null && general.NetworkServerListItem == null);
        Input.SetKey(KeyCode.Escape, true);
        host.Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Assert.False(ConfigWindowController.IsConfigWindowVisible());
        Assert.DoesNotContain(tabs, tab => tab.IsSelected());

        var answers = new List<YesNoResult>();
        ItemSelectionWindow window = ItemSelectionWindow.Instance();
        Assert.True(YesNo.Instance().Ask(answers.Add, "Delete it?"));
        Assert.False(YesNo.Instance().Ask(answers.Add, "Again?"));
        window.selectionButton.OnPointerClick(null);
        Assert.True(YesNo.Instance().Ask(answers.Add, "And this?"));
        window.cancelButton.OnPointerClick(null);

        Assert.Equal(new[] { YesNoResult.Yes, YesNoResult.No }, answers);
        Assert.False(window.IsOpen());

        var closed = new List<MultiSelectionWindowCloseType>();
        MultiSelectionWindow multiSelection = MultiSelectionWindow.GetInstance();
        var request = new MultiSelectionWindowRequest { AllowedItems = -1, WindowClosedCallback = closed.Add };
        MultiSelectionItemData eyes = request.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetFirstLine("Eyes");
        Assert.True(multiSelection.ShowForResult(request));
        eyes.UIEntryItem.OnOffToggle.TurnOn();
        multiSelection.transform.Find("OK Button").GetComponent<LeanButton>().OnPointerClick(null);
        host.Frames(12);
        Assert.True(multiSelection.ShowForResult(new MultiSelectionWindowRequest { AllowedItems = -1, WindowClosedCallback = closed.Add }));
        multiSelection.CancelButton.OnPointerClick(null);
        Assert.Equal(new[] { MultiSelectionWindowCloseType.ClosedOK, MultiSelectionWindowCloseType.ClosedCancel }, closed);
        Assert.True(eyes.CurrentlyOn);

        var imageAnswers = new List<YesNoResult>();
        foreach (string button in new[] { "OK Button", "Cancel Button" })
        {
            var ask = new YesNoImageRequest { MainText = "Load this image?", ResultCallback = result => imageAnswers.Add(result.Result) };
            ask.CopyAndPrepareTextures(new Texture2D(8, 8));
            Assert.True(ImageYesNo.Instance().Ask(ask));
            host.Frames(1);
            ask.UIEntry.transform.Find(button).GetComponent<LeanButton>().OnPointerClick(null);
        }
        host.Frames(20);
        Assert.Equal(new[] { YesNoResult.Yes, YesNoResult.No }, imageAnswers);
    }
}
#endif
