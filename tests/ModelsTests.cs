#if MODELS_READY // until the models part compiles in the build
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.Physics;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

[Collection("engine")]
public class ModelsTests
{
    private const string TestCatID = "testcat0001";

    private static TestHost BootWithModels()
    {
        return TestHost.Boot(data => CopyFolder(Path.Combine(DataFolder(), "Live2DModels"), Path.Combine(data, "Live2DModels")));
    }

    private static string DataFolder([CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "Data", "Models");
    }

    private static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    private static VTubeStudioModel LoadTestCat(TestHost host)
    {
        host.Frames(1);
        ModelLoadRequestResult result = VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(TestCatID, ModelLoadPositionType.LoadInCenterDefault);
        Assert.Equal(ModelLoadRequestResult.LoadingStarted, result);
        host.Frames(1);
        return VTubeStudioModelLoader.GetMainModel();
    }

    // The test cat, remembered as the last model: it loads at start (after `more` has added to the data folder).
    internal static TestHost BootWithRememberedCat(Action<string> more = null)
    {
        return TestHost.Boot(data =>
        {
            CopyFolder(Path.Combine(DataFolder(), "Live2DModels"), Path.Combine(data, "Live2DModels"));
            TrackersTests.Settings(null, (ConfigManager.C_LAST_MODEL_PATH, Path.Combine(data, "Live2DModels", "TestCat", "TestCat.vtube.json")))(data);
            more?.Invoke(data);
        });
    }

    // The selection window's row whose title starts with this clicked, then its Select button (and the frames what it
    // opens takes).
    internal static void Choose(TestHost host, string title, int framesAfter = 1)
    {
        host.Frames(1);
        ItemSelectionWindow list = ItemSelectionWindow.Instance();
        list.ItemListItemContainer.transform.Cast<Transform>().Single(row => row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Trim().StartsWith(title)).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        list.selectionButton.OnPointerClick(null);
        host.Frames(framesAfter);
    }

    // The multi-selection window's shown row with this first line.
    internal static MultiSelectionItem Row(string firstLine)
    {
        return MultiSelectionWindow.GetInstance().ItemListItemContainer.GetComponentsInChildren<MultiSelectionItem>().First(row => row.GetData().FirstLine == firstLine);
    }

    internal static ModelDefinitionJSON SavedCat(TestHost host)
    {
        return ModelDefinitionJSON.FromJson(File.ReadAllText(host.PathOf("Live2DModels", "TestCat", "TestCat.vtube.json")));
    }

    // The test cat loaded as a plugin asks for it (ModelLoadRequest).
    internal static VTubeStudioModel LoadTestCat(TestHost host, Plugin plugin)
    {
        Assert.Equal(TestCatID, (string)plugin.Request("ModelLoadRequest", new { modelID = TestCatID })["data"]["modelID"]);
        Plugin.Pump(host, () => VTubeStudioModelLoader.GetMainModel() != null);
        return VTubeStudioModelLoader.GetMainModel();
    }

    [Fact]
    public void LoadModel_ByID_BuildsModelFromItsFilesAndSavesItsJson()
    {
        using TestHost host = BootWithModels();
        using Plugin plugin = Plugin.Authenticated(host);
        VTubeStudioModel model = LoadTestCat(host, plugin);

        Assert.NotNull(model);
        Assert.Equal("TestCat", model.ModelJSON.Name);
        Assert.Equal(new[] { "ParamAngleX", "ParamEyeLOpen", "ParamHairFront", "ParamHairBack" }, model.Live2DModel.Parameters.Select(p => p.Id));
        CubismParameter angle = model.NamedParams["ParamAngleX"];
        Assert.Equal((-30f, 30f, 0f), (angle.MinimumValue, angle.MaximumValue, angle.DefaultValue));
        Assert.Equal(new[] { "ArtMeshFace", "ArtMeshHair" }, model.Live2DModel.Drawables.Select(d => d.Id));
        Assert.Contains("closed_eyes.exp3.json", model.Expressions.Keys);
        Assert.Contains("wave.motion3.json", model.Animations.Keys);
        Assert.True(model.ValidPhysicsFile);
        Assert.Equal(new[] { "ParamHairFront", "ParamHairBack" }, model.PhysicsOutputParameters.Select(p => p.Id));

        ModelDefinitionJSON saved = ModelDefinitionJSON.FromJson(File.ReadAllText(host.PathOf("Live2DModels", "TestCat", "TestCat.vtube.json")));
        Assert.Equal(TestCatID, saved.ModelID);
        Assert.Equal(1, saved.ModelSaveMetadata.TotalSaveCount);

        host.Frames(500);
        Assert.Contains("TestCat.vtube.json", File.ReadAllText(host.PathOf("Config", ModelHistoryTracker.HISTORY_FILENAME)));
    }

    [Fact]
    public void LoadModel_UnknownOrBrokenModel_LeavesNoMainModel()
    {
        using TestHost host = BootWithModels();
        host.Frames(1);
        VTubeStudioModelLoader loader = VTubeStudioModelLoader.Instance();

        Assert.Equal(ModelLoadRequestResult.LoadingFailedBecauseModelNotFound, loader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("nosuchmodel", ModelLoadPositionType.LoadInCenterDefault));
        Assert.Equal(ModelUnloadRequestResult.UnloadingFailedBecauseNoModelLoaded, loader.UnloadModelIfPossibleAtThisMoment());
        Assert.True(VTubeStudioModelLoader.CheckModelIDValid(TestCatID));
        Assert.False(VTubeStudioModelLoader.CheckModelIDValid("../x"));

        File.WriteAllText(host.PathOf("Live2DModels", "NoTex", "NoTex.vtube.json"), "{\"Name\":\"NoTex\",\"ModelID\":\"notex1\",\"FileReferences\":{\"Model\":\"NoTex.model3.json\"}}");
        Assert.Equal(ModelLoadRequestResult.LoadingStarted, loader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("NoTex.vtube.json", ModelLoadPositionType.LoadInCenterDefault));
        Assert.Null(VTubeStudioModelLoader.GetMainModel());
    }

    [Fact]
    public void Live2DModelLoader_MissingTextureFolder_ReportsMissingFilesAndFolder()
    {
        using TestHost host = BootWithModels();
        Live2DModelLoadResult result = Live2DModelLoader.LoadCubismModelFromModel3Json(host.PathOf("Live2DModels", "NoTex", "NoTex.model3.json"), null);

        Assert.Equal(Live2DModelLoadResult.Live2DModelLoadResultState.Failed_RequiredFileNotFound, result.result);
        Assert.Equal(new[] { "NoTex.2048" }, result.missingFolders);
        Assert.Equal(new[] { "NoTex.2048/texture_00.png", "NoTex.2048/texture_01.png" }, result.missingFiles);
    }

    [Fact]
    public void Start_WithRememberSet_LoadsTheLastModel()
    {
        using TestHost host = BootWithModels();
        ConfigManager.SetBool(ConfigManager.C_REMEMBER_SCENE_SETUP, true);
        ConfigManager.SetString(ConfigManager.C_LAST_MODEL_PATH, host.PathOf("Live2DModels", "TestCat", "TestCat.vtube.json"));
        using TestHost again = host.Restart();
        var log = new List<string>();
        Application.logMessageReceived += (text, stack, type) => log.Add(text);
        again.Frames(2);

        Assert.NotNull(VTubeStudioModelLoader.GetMainModel());
        Assert.Equal(TestCatID, VTubeStudioModelLoader.GetMainModel().ModelJSON.ModelID);
        Assert.Contains(log, line => line.Contains("Auto-loading last model"));
    }

    // Job 12. The model selection bar opened as its button opens it, and the test cat's entry clicked: the cat loads, and
    // loads again at the next start. A model folder added while the app runs, with no settings file yet, is in the bar.
    [Fact]
    public void ModelSelectionBar_ChosenModelLoads_AndLoadsAgainAtTheNextStart()
    {
        using TestHost host = BootWithModels();
        host.Frames(1);
        string newModel = host.PathOf("Live2DModels", "NewCat");
        CopyFolder(host.PathOf("Live2DModels", "TestCat"), newModel);
        File.Delete(Path.Combine(newModel, "TestCat.vtube.json"));
        File.Move(Path.Combine(newModel, "TestCat.model3.json"), Path.Combine(newModel, "NewCat.model3.json"));
        VTubeStudioModelSelection selection = UnityEngine.Object.FindFirstObjectByType<VTubeStudioModelSelection>();
        selection.ToggleModelSelectionBar();
        host.Frames(20); // the bar's show animation
        Assert.Contains(selection.GetComponentsInChildren<VTubeStudioModelSelectionEntry>(), entry => entry.ModelName == "NewCat");
        VTubeStudioModelSelectionEntry cat = selection.GetComponentsInChildren<VTubeStudioModelSelectionEntry>().Single(entry => entry.ModelName == "TestCat");
        cat.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(TestCatID, VTubeStudioModelLoader.GetMainModel()?.ModelJSON.ModelID);

        using TestHost again = host.Restart();
        again.Frames(2);
        Assert.Equal(TestCatID, VTubeStudioModelLoader.GetMainModel()?.ModelJSON.ModelID);
    }

    // Job 12. In the model tab the idle animation button opens the list of the remembered cat's animations; "wave" is
    // chosen and kept in the model's file.
    [Fact]
    public void ModelTab_IdleAnimationChosenFromTheList_IsSavedInTheModelFile()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<ModelMetaDataItem>().ClickedAnimationSelectionButton(false);
        Choose(host, "wave");

        Assert.Equal("wave.motion3.json", SavedCat(host).FileReferences.IdleAnimation);
    }

    // The mouse as the engine reads it: the left button held while the touch library drags the model's transform object
    // (moved here in its place), or a wheel step, with Ctrl held when given.
    private static void Drag(TestHost host, Vector3 to)
    {
        Input.SetKey(KeyCode.Mouse0, true);
        UnityEngine.Object.FindFirstObjectByType<TransformController>().transform.localPosition = to;
        host.Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        host.Frames(1);
    }

    private static void Wheel(TestHost host, bool ctrl)
    {
        Input.SetKey(KeyCode.LeftControl, ctrl);
        Input.mouseScrollDelta = new Vector2(0, 1);
        host.Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        host.Frames(60); // the wheel's smoothing settles
        Input.SetKey(KeyCode.LeftControl, false);
    }

    // Job 8. The remembered cat, once it has slid in, is dragged to (1, 0.3), scaled by a wheel step and turned by
    // Ctrl+wheel; locked with the lock button, neither moves it.
    [Fact]
    public void Model_FollowsADragTheWheelAndCtrlWheel_AndTheLockStopsThem()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(200);
        Transform model = VTubeStudioModelLoader.GetMainModel().transform;
        Drag(host, new Vector3(1, 0.3f, 0));
        Wheel(host, false);
        Wheel(host, true);
        (Vector3 position, float scale, float angle) moved = (model.position, model.lossyScale.x, model.eulerAngles.z);

        Assert.Equal((1f, 0.3f), ((float)Math.Round(moved.position.x, 3), (float)Math.Round(moved.position.y, 3)));
        Assert.InRange(moved.scale, 1.03f, 1.2f);
        Assert.InRange(moved.angle, 2f, 6f);

        UnityEngine.Object.FindFirstObjectByType<TransformController>().ToggleTransformAllowed();
        Drag(host, new Vector3(-1, 0, 0));
        Wheel(host, false);
        Wheel(host, true);
        Assert.Equal(moved, (model.position, model.lossyScale.x, model.eulerAngles.z));
    }

    // Job 8. The remembered cat dragged to (1, 0.3) keeps that position in its model file after quit, and comes back
    // there at the next start.
    [Fact]
    public void Model_DraggedPosition_IsSavedAtQuit_AndTheModelLoadsThereAtTheNextStart()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(200);
        Drag(host, new Vector3(1, 0.3f, 0));
        host.Frames(60); // the position is taken into the model once a second

        using TestHost again = host.Restart();
        Vector3 saved = SavedCat(again).SavedModelPosition.Position;
        Assert.Equal((1f, 0.3f), ((float)Math.Round(saved.x, 3), (float)Math.Round(saved.y, 3)));
        again.Frames(200);
        Vector3 position = VTubeStudioModelLoader.GetMainModel().transform.position;
        Assert.Equal((1f, 0.3f), ((float)Math.Round(position.x, 3), (float)Math.Round(position.y, 3)));
    }

    // Job 14. The expression button opens the editor's list and "new" is chosen; in the new expression's list
    // ParamEyeLOpen is switched on and set to 0.3, and hidden in the list from its parameter editor widget. An empty
    // name keeps Save blocked; with "smile" Save writes smile.exp3.json with that parameter (0.3 as an offset from its
    // default 1); the model's file keeps the parameter hidden.
    [Fact]
    public void ExpressionEditor_ParameterSetInANewExpression_IsSavedUnderItsName_AndAnEmptyNameIsRefused()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        ExpressionEditorWindow editor = UnityEngine.Object.FindFirstObjectByType<ExpressionEditorWindow>();
        editor.ShowExpressionConfigForMainModel();
        Choose(host, "expr_selection_new");
        ExpressionParamView EyeRow() => editor.Scroller.GetComponentsInChildren<ExpressionParamView>().Single(row => row.ParameterName.text == "Eye L Open");
        EyeRow().CellButton_Clicked();
        EyeRow().SetValueFromTextField("0.3");
        EyeRow().Clicked_EditButton(); // the row's edit button opens the parameter editor widget, where it is hidden
        UnityEngine.Object.FindFirstObjectByType<ParamEditorWidget>().Toggled_HiddenToggle(true);

        editor.ExpressionNameInputText.text = "";
        editor.ExpressionNameChanged("");
        Assert.True(editor.SaveButtonClickBlocker.activeSelf);
        editor.ExpressionNameInputText.text = "smile";
        editor.ExpressionNameChanged("smile");
        Assert.False(editor.SaveButtonClickBlocker.activeSelf);
        editor.SaveClicked();

        JToken saved = Assert.Single(JObject.Parse(File.ReadAllText(host.PathOf("Live2DModels", "TestCat", "smile.exp3.json")))["Parameters"]);
        Assert.Equal("ParamEyeLOpen", (string)saved["Id"]);
        Assert.Equal(-0.7f, (float)saved["Value"], 3);
        Assert.True(SavedCat(host).UserCustomization.UserParamInfo.Single(param => param.ID == "ParamEyeLOpen").HideInList);
    }

    // Job 12. The model tab's ArtMesh button opens the list of what to do; ArtMesh groups, then a new group, are chosen.
    // The group is named "Face" and ArtMeshFace is clicked in the ArtMesh list beside the window; OK saves the group
    // with it in the model's file.
    [Fact]
    public void ArtMeshGroup_MadeFromTheModelTab_IsSavedWithTheClickedArtMesh()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<ArtMeshDataAdder>().ShowArtMeshDataAdderActionList();
        Choose(host, "artm_grp_set_up_groups");
        Choose(host, "artm_grp_add_new_group");
        MultiSelectionWindow window = MultiSelectionWindow.GetInstance();
        window.ItemListItemContainer.GetComponentsInChildren<MultiSelectionItem>().Single(row => row.FirstTextLine.text == "artm_grp_group_name").SetFreeTextInput("Face");
        host.Frames(2);
        UnityEngine.Object.FindObjectsByType<LongListSimpleTextCell_View>(FindObjectsSortMode.None).Single(cell => cell.TextA.text.EndsWith("ArtMeshFace")).ItemClicked();
        window.transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();

        ArtMeshGroup saved = Assert.Single(SavedCat(host).ArtMeshDetails.ModelArtMeshGroups);
        Assert.Equal("Face", saved.Name);
        Assert.Equal(new[] { "ArtMeshFace" }, saved.Entries);
    }

    // Job 12. The model tab's folder button: "add or modify folders" opens the folder list, where a folder is added,
    // named "Head" and given red in the colour window (its OK), and OK keeps it. The parameter row's folder button then
    // puts the row in "Head": the model's file has the red folder with the row in it.
    [Fact]
    public void ModelTab_ParameterFolderMadeWithTheFolderButton_HoldsTheParameterRowAndIsSaved()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        ConfigTab_VTSModel tab = UnityEngine.Object.FindFirstObjectByType<ConfigTab_VTSModel>();
        tab.FolderFilter.FolderButtonClicked();
        Choose(host, "<color=#FF00AA>folder_g_add");
        DragList.Instance().AddItemButtonClicked();
        DragListEntry head = DragList.Instance().GetCurrentListData().Single();
        head.NameTextEditChanged("Head");
        MultiSelectionWindow.GetInstance().ColorButtonClickedInItem(head);
        GenericColorSelectionWindow.GetInstance().ColorPicker.color = Color.red;
        host.Frames(1);
        GenericColorSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
        host.Frames(2);
        tab.FolderButtonClickedForItem(tab.VTSConfigListContainer.GetComponentsInChildren<ModelConfigItem>().Single());
        Choose(host, "<size=102%>Head");

        ModelDefinitionJSON saved = SavedCat(host);
        Assert.Equal(("Head", Color.red), (Assert.Single(saved.FolderInfo.ConfigItemFolders).Name, saved.FolderInfo.ConfigItemFolders[0].Color));
        Assert.Equal("Head", Assert.Single(saved.ParameterSettings).Folder);
    }

    // Job 12. The cat's parameter row sits in folder "A" of two, "A" and "B"; in the folder list "A" is renamed "B" and
    // "B" renamed "C", and OK keeps it: the row follows its own folder to "B" and is not carried on into "C".
    [Fact]
    public void ModelTab_FoldersRenamedInTurn_EachRowFollowsOnlyItsOwnFolder()
    {
        using TestHost host = BootWithRememberedCat(data =>
        {
            string file = Path.Combine(data, "Live2DModels", "TestCat", "TestCat.vtube.json");
            JObject json = JObject.Parse(File.ReadAllText(file));
            json["FolderInfo"] = JObject.FromObject(new { HotkeyFolders = new object[0], ConfigItemFolders = new[] { new { Name = "A", FileCount = 1 }, new { Name = "B", FileCount = 0 } } });
            json["ParameterSettings"][0]["Folder"] = "A";
            File.WriteAllText(file, json.ToString());
        });
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<ConfigTab_VTSModel>().FolderFilter.FolderButtonClicked();
        Choose(host, "<color=#FF00AA>folder_g_add");
        DragListEntry Entry(string name) => DragList.Instance().GetCurrentListData().Single(entry => entry.GetCurrentText() == name);
        DragListEntry a = Entry("A"), b = Entry("B");
        a.NameTextEditChanged("B");
        b.NameTextEditChanged("C");
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
        host.Frames(2);

        ModelDefinitionJSON saved = SavedCat(host);
        Assert.Equal(new[] { "B", "C" }, saved.FolderInfo.ConfigItemFolders.Select(folder => folder.Name));
        Assert.Equal("B", Assert.Single(saved.ParameterSettings).Folder);
    }

    // Job 12. The model tab's auto setup, answered No, keeps the cat's mapping; answered Yes, it makes one for each of the
    // cat's default parameters in its place, saved in its file.
    [Fact]
    public void ModelTab_AutoSetup_YesReplacesTheMappingsWithOneForEachDefaultParameter()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        AutoSetup autoSetup = UnityEngine.Object.FindFirstObjectByType<AutoSetup>();
        autoSetup.AutoSetupClicked("generic");
        host.Frames(1);
        ItemSelectionWindow.Instance().cancelButton.OnPointerClick(null);
        Assert.Equal(new[] { "FaceAngleX" }, VTubeStudioModelLoader.GetMainModel().ModelJSON.ParameterSettings.Select(p => p.Input));

        autoSetup.AutoSetupClicked("generic");
        host.Frames(1);
        ItemSelectionWindow.Instance().selectionButton.OnPointerClick(null);
        host.Frames(1);
        Assert.Equal(new[] { "ParamAngleX", "ParamEyeLOpen" }, SavedCat(host).ParameterSettings.Select(p => p.OutputLive2D));
    }

    // Job 27. The ArtMesh action list's VNet parameter interpolation row opens the list of the cat's parameters; the eye
    // switched off there and OK save it as excluded from collab smoothing.
    [Fact]
    public void VNetInterpolation_ParameterSwitchedOffFromTheArtMeshList_IsSavedAsExcluded()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<ArtMeshDataAdder>().ShowArtMeshDataAdderActionList();
        Choose(host, "vnet_custom_param_interpolate_m");
        Row("Eye L Open").OnOffToggle.TurnOff();
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnPointerClick(null);

        Assert.Equal(new[] { "ParamEyeLOpen" }, SavedCat(host).ParameterCustomization.ParametersExcludedFromVNetSmoothing);
    }

    // Job 16. The model tab's physics panel shows the remembered cat's FPS option (the fourth, the app's rate); its
    // 60 FPS option (the second) is clicked, and in the movement panel the X slider's handle is dragged to three
    // quarters of its bar: both reach the cat and its file.
    [Fact]
    public void ModelTab_PhysicsFpsOptionAndMovementMultiplier_AreAppliedAndSaved()
    {
        using TestHost host = BootWithRememberedCat();
        host.Frames(2);
        VTubeStudioModel model = VTubeStudioModelLoader.GetMainModel();
        VTubeStudioPhysicsConfig physics = UnityEngine.Object.FindFirstObjectByType<VTubeStudioPhysicsConfig>();
        Assert.True(physics.PhysicsFPSOptionSelectionGroup.GetComponentsInChildren<Lean.Gui.LeanToggle>()[3].On);
        physics.SetPhysicsFPS(1);
        ModelMovementConfig movement = UnityEngine.Object.FindFirstObjectByType<ModelMovementConfig>();
        movement.MovementSliderDragStarted("X");
        movement.sliderX.anchoredPosition = new Vector2(95f, 0f);
        host.Frames(1);
        movement.MovementSliderDragEnded("X");

        Assert.Equal(VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_60, model.GetComponentInChildren<CubismPhysicsController>().GetPhysicsFPSSetting());
        Assert.Equal(new Vector3Int(15, 8, 11), model.PositionMovementMultiplier);
        ModelDefinitionJSON saved = SavedCat(host);
        Assert.Equal(1, saved.PhysicsSettings.Live2DPhysicsFPS);
        Assert.Equal(15, saved.ModelPositionMovement.X);
    }

    // Job 16. The remembered cat, saved with physics off and a wind of 50, has its physics switched on in the physics panel
    // and a slider drag ended there: the wind is still 50, on the cat and in its file.
    [Fact]
    public void ModelTab_WindSavedWhilePhysicsWasOff_IsKeptWhenPhysicsIsSwitchedOn()
    {
        using TestHost host = BootWithRememberedCat(data =>
        {
            string file = Path.Combine(data, "Live2DModels", "TestCat", "TestCat.vtube.json");
            JObject json = JObject.Parse(File.ReadAllText(file));
            (json["PhysicsSettings"]["Use"], json["PhysicsSettings"]["WindStrength"]) = (false, 50);
            File.WriteAllText(file, json.ToString());
        });
        host.Frames(2);
        VTubeStudioPhysicsConfig physics = UnityEngine.Object.FindFirstObjectByType<VTubeStudioPhysicsConfig>();
        physics.SetUsePhysics(true);
        physics.PhysicsSliderDragStarted("PhysicsStrength");
        host.Frames(1);
        physics.PhysicsSliderDragEnded("PhysicsStrength");

        Assert.Equal(50, VTubeStudioModelLoader.GetMainModel().WindStrength);
        Assert.Equal(50, SavedCat(host).PhysicsSettings.WindStrength);
    }

    // Job 12. A second model, OtherCat (the cat's files with a physics strength of 77), is chosen in the copy window of
    // the remembered cat; its physics row is switched on and the copy confirmed: the cat is saved and reloaded with it.
    [Fact]
    public void ModelSetupCopy_OtherModelsPhysicsSettings_AreCopiedOntoTheLoadedModel()
    {
        using TestHost host = BootWithRememberedCat(data =>
        {
            CopyFolder(Path.Combine(DataFolder(), "Live2DModels", "TestCat"), Path.Combine(data, "Live2DModels", "OtherCat"));
            string other = Path.Combine(data, "Live2DModels", "OtherCat");
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(other, "TestCat.vtube.json")));
            (json["Name"], json["ModelID"], json["PhysicsSettings"]["PhysicsStrength"]) = ("OtherCat", "othercat0001", 77);
            File.Delete(Path.Combine(other, "TestCat.vtube.json"));
            File.WriteAllText(Path.Combine(other, "OtherCat.vtube.json"), json.ToString());
        });
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<ModelSetupCopy>().AutoSetupCopyFromModelClicked();
        Choose(host, "<size=104%>OtherCat");
        Row("copy_setup_x_physics_wind").OnOffToggle.TurnOn();
        MultiSelectionWindow.GetInstance().transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnPointerClick(null);
        ItemSelectionWindow.Instance().selectionButton.OnPointerClick(null);
        host.Frames(30);

        Assert.Equal(77, SavedCat(host).PhysicsSettings.PhysicsStrength);
        Assert.Equal(77, VTubeStudioModelLoader.GetMainModel().ModelJSON.PhysicsSettings.PhysicsStrength);
    }

    [Fact]
    public void FaceTracking_ApiInjectedAngleDrivesParameter_AndGoesBackToDefaultPoseWhenSetSo()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            CopyFolder(Path.Combine(DataFolder(), "Live2DModels"), Path.Combine(data, "Live2DModels"));
            Directory.CreateDirectory(Path.Combine(data, "Config"));
            File.WriteAllText(Path.Combine(data, "Config", "vts_config.json"), "{\"IntData\":{\"" + ConfigManager.C_TRACKING_LOST_BEHAVIOUR + "\":1}}");
        });
        using Plugin plugin = Plugin.Authenticated(host);
        VTubeStudioModel model = LoadTestCat(host, plugin);

        for (int i = 0; i < 10; i++)
        {
            Assert.Equal("InjectParameterDataResponse", (string)plugin.Request("InjectParameterDataRequest", new { faceFound = true, parameterValues = new[] { new { id = "FaceAngleX", value = 15 } } })["messageType"]);
            host.Frames(10);
        }
        Assert.InRange(model.NamedParams["ParamAngleX"].Value, 14.5f, 15.5f);

        host.Frames(150);
        Assert.InRange(model.NamedParams["ParamAngleX"].Value, -0.5f, 0.5f);
    }

    [Fact]
    public void Expression_AddOnDefaultOne_GoesToZeroAndBackWhenRemoved()
    {
        using TestHost host = BootWithModels();
        using Plugin plugin = Plugin.Authenticated(host);
        VTubeStudioModel model = LoadTestCat(host, plugin);

        Assert.Equal("ExpressionActivationResponse", (string)plugin.Request("ExpressionActivationRequest", new { expressionFile = "closed_eyes.exp3.json", active = true })["messageType"]);
        host.Frames(100);
        Assert.InRange(model.NamedParams["ParamEyeLOpen"].Value, -0.01f, 0.05f);

        Assert.Equal("ExpressionActivationResponse", (string)plugin.Request("ExpressionActivationRequest", new { expressionFile = "closed_eyes.exp3.json", active = false })["messageType"]);
        host.Frames(100);
        Assert.InRange(model.NamedParams["ParamEyeLOpen"].Value, 0.95f, 1.01f);
    }

    // Job 15. The remembered test cat with key 1 playing its wave; the recorder's length slider at its left end (2 s) and
    // unchanged parameters left out. The record button starts a recording after its countdown, the key plays the wave
    // into it, and the animation creator it opens saves it under the typed name.
    [Fact]
    public void Animation_PlaysByHotkeyWithItsEventsInOrder_AndARecordingOfItIsSavedAsAMotion3File()
    {
        using TestHost host = TestHost.Boot(data => TrackersTests.Settings(Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { HotkeyID = "wave", Action = "TriggerAnimation", File = "wave.motion3.json", IsGlobal = true, IsActive = true,
            Triggers = new { Trigger1 = "N1", Trigger2 = "", Trigger3 = "", ScreenButton = -1 } } }),
            (ConfigManager.C_REMEMBER_SCENE_SETUP, true), (ConfigManager.C_LAST_MODEL_PATH, Path.Combine(data, "Live2DModels", "TestCat", "TestCat.vtube.json")),
            (ConfigManager.C_TIMER_SECONDS_WHEN_RECORDING_LIVE2D, 0), (ConfigManager.C_SAVE_UNCHANGED_PARAMS_WHEN_RECORDING_LIVE2D, false))(data));
        host.Frames(2);
        VTubeStudioModel model = VTubeStudioModelLoader.GetMainModel();
        Live2DAnimation wave = model.Animations["wave.motion3.json"];
        Assert.Equal(new[] { (Live2DAnimation.ANIM_START_EVENT, 0f), ("hit", 0.5f), (Live2DAnimation.ANIM_END_EVENT, 1f) }, wave.events.Select(e => (e.EventData, e.EventTime)));
        Assert.Equal(1f, wave.clip.length, 3);

        AnimationRecorder recorder = UnityEngine.Object.FindFirstObjectByType<AnimationRecorder>();
        recorder.transform.Find("Record Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
        Plugin.Pump(host, () => recorder.statusText.text.Contains("[REC]"));
        UnityRawInput.RawKeyInput.SetKeyState(UnityRawInput.RawKey.N1, true);
        host.Frames(2);
        UnityRawInput.RawKeyInput.SetKeyState(UnityRawInput.RawKey.N1, false);
        float highest = float.MinValue;
        for (int i = 0; i < 60; i++)
        {
            host.Frames(1);
            highest = Mathf.Max(highest, model.NamedParams["ParamAngleX"].Value);
        }
        Assert.InRange(highest, 20f, 30f);

        MultiSelectionWindow creator = MultiSelectionWindow.GetInstance();
        Plugin.Pump(host, () => creator.BaseWindow.On);
        creator.NameEntryField.text = "rec";
        Plugin.Pump(host, () => creator.AnimationWindow.GraphArea.AnimationLines.Points.Length > 0); // the recorded curve is fitted and drawn
        creator.transform.Find("OK Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();

        CubismMotion3Json motion = CubismMotion3Json.LoadFrom(File.ReadAllText(Path.Combine(model.AnimationFolderPath, "rec.motion3.json")));
        Assert.Equal("ParamAngleX", Assert.Single(motion.Curves).Id);
        AnimationCurve curve = CubismMotion3Json.ToAnimationCurve(motion.Curves[0].Segments);
        Assert.Equal(2f, motion.Meta.Duration, 2); // the recording's length
        Assert.InRange(curve.Evaluate(0.5f), 25f, 30f); // the wave's peak, half a second after the key
        Assert.Contains("rec.motion3.json", model.Animations.Keys);
    }

    [Fact]
    public void PhysicsCustomization_FromModelJson_IsClampedPerGroup()
    {
        using TestHost host = BootWithModels();
        VTubeStudioModel model = LoadTestCat(host);
        CubismPhysicsSubRig[] subRigs = model.GetComponent<CubismPhysicsController>().Rig.SubRigs;

        Assert.Equal(new[] { "Hair Front", "Hair Back" }, subRigs.Select(s => s.SubRig_Name));
        Assert.Equal(2f, subRigs.Single(s => s.SubRig_ID == "PhysicsSetting1").Customization_PhysicsStrength);
        Assert.Equal(1f, subRigs.Single(s => s.SubRig_ID == "PhysicsSetting2").Customization_PhysicsStrength);
    }

    private class EditorStandIn : WebSocketBehavior
    {
        public static readonly System.Collections.Concurrent.ConcurrentQueue<string> Received = new System.Collections.Concurrent.ConcurrentQueue<string>();

        protected override void OnMessage(MessageEventArgs e)
        {
            Received.Enqueue(e.Data);
            Newtonsoft.Json.Linq.JObject request = Newtonsoft.Json.Linq.JObject.Parse(e.Data);
            string method = (string)request["Method"];
            object data = method switch
            {
                "RegisterPlugin" => new { Token = "token-1234567890" },
                "GetCurrentModelUID" => new { ModelUID = "editor-model-0001" },
                "GetEditMode" => new { EditMode = "Physics" },
                _ => (object)new { Accepted = true }
            };
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "Response", RequestId = (string)request["RequestId"], Method = method, Data = data }));
        }
    }

    [Fact]
    public void EditorLink_AuthenticatesAndSendsParameterValues()
    {
        int port = 22100 + Environment.ProcessId % 500;
        WebSocketServer editor = new WebSocketServer(System.Net.IPAddress.Loopback, port);
        editor.AddWebSocketService<EditorStandIn>("/");
        editor.Start();
        try
        {
            // The editor link left on last time, sending parameters, at the editor stand-in's port.
            using TestHost host = TestHost.Boot(data =>
            {
                CopyFolder(Path.Combine(DataFolder(), "Live2DModels"), Path.Combine(data, "Live2DModels"));
                TrackersTests.Settings(null, (ConfigManager.C_LIVE2D_API_ON, true), (ConfigManager.C_LIVE2D_API_SEND_PARAMS, true), (ConfigManager.C_LIVE2D_API_PORT, port))(data);
            });
            VTubeStudioModel model = LoadTestCat(host);
            model.NamedParams["ParamAngleX"].Value = 12f;

            for (int i = 0; i < 300 && !EditorStandIn.Received.Any(m => m.Contains("SetParameterValues")); i++)
            {
                host.Frames(1);
                System.Threading.Thread.Sleep(5);
            }

            Assert.Contains(EditorStandIn.Received, m => m.Contains("\"RegisterPlugin\""));
            Assert.Equal("token-1234567890", ConfigManager.GetString(ConfigManager.C_LIVE2D_API_TOKEN, ""));
            string sent = EditorStandIn.Received.First(m => m.Contains("SetParameterValues"));
            Assert.Contains("editor-model-0001", sent);
            Assert.Contains("\"ParamAngleX\"", sent);
        }
        finally
        {
            editor.Stop();
        }
    }

    // Job 34. The test plays the phone app: connected to the tracking server it sends face data (so the sender sees a
    // phone on WiFi), then hands the packets it gets to the receiver of the phone's own start, as the app's network
    // client does (on desktop that client removes itself).
    [Fact]
    public void ModelSender_SendsTheLoadedModelToThePhone_WhoseReceiverWritesItsFilesOnceConfirmed()
    {
        List<VTubeStudioNetworkMessage> packets = new List<VTubeStudioNetworkMessage>();
        Dictionary<string, byte[]> Files(string folder) =>
            Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => Path.GetRelativePath(folder, f), File.ReadAllBytes);
        Dictionary<string, byte[]> sent;
        using (TestHost desktop = BootWithModels())
        {
            // A texture big enough to go in several packets.
            File.WriteAllBytes(desktop.PathOf("Live2DModels", "TestCat", "TestCat.1024", "texture_01.png"), new byte[25000].Select((_, i) => (byte)i).ToArray());
            LoadTestCat(desktop);
            VTubeStudioNetworkServer server = UnityEngine.Object.FindFirstObjectByType<VTubeStudioNetworkServer>();
            server.StartServerToggle.TurnOn();
            TelepathyVTS.Client phone = new TelepathyVTS.Client();
            phone.Connect("127.0.0.1", server.GetActualPort());
            byte[] face = System.Text.Encoding.UTF8.GetBytes(VTubeStudioNetworkMessage.JSONSerialize(new VTubeStudioNetworkMessage
            {
                Type = VTubeStudioNetworkMessage.MessageType.FaceTrackingUpdate, found = true, Data = new List<NetworkFaceTrackingParamDTO>()
            }));
            void FramesUntil(Func<bool> done)
            {
                for (int i = 0; i < 1000 && !done(); i++)
                {
                    phone.Send(face);
                    desktop.Frames(1);
                    System.Threading.Thread.Sleep(2);
                    while (phone.GetNextMessage(out TelepathyVTS.Message message))
                    {
                        if (message.eventType == TelepathyVTS.EventType.Data)
                        {
                            packets.Add(VTubeStudioNetworkMessage.JSONDeserialize(System.Text.Encoding.UTF8.GetString(message.data)));
                        }
                    }
                }
            }
            ModelSender sender = UnityEngine.Object.FindFirstObjectByType<ModelSender>();
            FramesUntil(() => sender.networkRelay.IsReceivingWiFiDataFromRealSmartphone());
            sender.sendButton.GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
            ItemSelectionWindow.Instance().selectionButton.OnClick.Invoke();
            FramesUntil(() => packets.Any(p => p.ModelData.Final));
            phone.Disconnect();
            server.StartServerToggle.TurnOff();
            sent = Files(desktop.PathOf("Live2DModels", "TestCat"));
        }

        using TestHost phoneApp = TestHost.Boot();
        phoneApp.Frames(1);
        ModelReceiver receiver = UnityEngine.Object.FindFirstObjectByType<ModelReceiver>();
        // Handed over last first: the receiver puts packets that come in any order back in order.
        foreach (VTubeStudioNetworkMessage packet in packets.AsEnumerable().Reverse())
        {
            receiver.ReceivedModelMessage(packet);
        }
        Assert.False(Directory.Exists(phoneApp.PathOf("Live2DModels", "TestCat")));
        ItemSelectionWindow.Instance().selectionButton.OnClick.Invoke();

        Assert.Equal(10, sent.Count); // the model's files and the pinned-items file its load writes
        Assert.Equal(sent, Files(phoneApp.PathOf("Live2DModels", "TestCat")));
    }
}
#endif
