#if MODELS_READY // until the models part compiles in the build
// The models part of the start: the model loader with its camera and animator, the parameter sources the animator
// reads, the animation recorder with its record button, toggles and length slider and the animation creator it hands
// a recording to (their curve fitter draws in the multi-selection window's animation graph, linked at the first frame),
// and the model selection (created last), which loads the last model at its Start when "remember last model" is set,
// with its bar's entry prefabs and the UI camera its entries look for. The loader's model event reaches the other
// parts' listeners (the model and hotkeys tabs, the expression editor, ...) after their own joins, and at the first
// frame the item selection window's answer reaches each object that asks it for a choice.
using System.Linq;
using System.Reflection;
using Lean.Gui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Program
{
    static partial void StartModels()
    {
        Create<SpecialParameters>();
        Create<AnimationWindowLive2DParameterOverride>();
        Create<ModelHistoryTracker>();
        Create<ParameterSoundTriggerSetup>();
        ModelBackupManager backups = Create<ModelBackupManager>();
        Live2DModelAnimator animator = Create<Live2DModelAnimator>();

        VTubeStudioModelLoader loader = Create<VTubeStudioModelLoader>();
        loader.Live2DCamera = new GameObject("Live2D Camera").AddComponent<Camera>();
        loader.Live2DCamera.orthographic = true;
        loader.Live2DCamera.transform.position = new Vector3(0, 0, -10);
        loader.ModelAnimator = animator;
        loader.modelLoaded.AddListener(backups.ModelLoaded);
        loader.modelSaved.AddListener(backups.ModelConfigModified);

        PhysicsCustomization physicsCustomization = Create<PhysicsCustomization>();
        physicsCustomization.ModelLoader = loader;
        loader.modelLoaded.AddListener(physicsCustomization.ModelLoaded);

        Live2DEditorAPIController editorLink = Create<Live2DEditorAPIController>();
        editorLink.SmallVTubeStudioLogo = new Texture2D(8, 8);
        JoinToggle(editorLink.Live2DCubismEditorAPIOnToggle, editorLink.Toggled_APIActive);
        JoinToggle(editorLink.SendParamToggle, editorLink.Toggled_SendParams);

        ModelSender sender = Create<ModelSender>();
        loader.modelLoaded.AddListener(sender.ModelLoaded);
        ModelReceiver receiver = Create<ModelReceiver>();
        receiver.ModelLoader = loader;
        loader.modelLoaded.AddListener(receiver.ModelLoaded);

        Motion3Creator creator = Create<Motion3Creator>();
        creator.ModelLoader = loader;
        loader.modelLoaded.AddListener(creator.ModelLoaded);
        AnimationRecorder recorder = Create<AnimationRecorder>();
        LeanButton recordButton = new GameObject("Record Button").AddComponent<LeanButton>();
        recordButton.transform.SetParent(recorder.transform);
        recordButton.OnClick.AddListener(recorder.ToggleRecord);
        JoinToggle(recorder.savePhysicsToggle, recorder.SavePhysicsParameters);
        JoinToggle(recorder.includeUnchangedToggle, recorder.IncludeUnchangedParameters);
        recorder.animationTimeSlider.SliderRangeType = SliderType.StartingFromZero;
        recorder.animationTimeSlider.UseSliderDraggingEvent = true;
        recorder.animationTimeSlider.SliderValueChangedEvent.AddListener(recorder.ChangedAnimationTime);
        loader.modelLoadStarted.AddListener(recorder.ModelLoadStarted);
        loader.modelLoaded.AddListener(recorder.ModelLoaded);

        Log("models folder: " + IOHelper.GetModelFolderPath());
    }

    // The multi-selection window's animation preview, which the animation creator shows: the curve fitter works while
    // its graph (made by the hotkeys/UI part at the first frame) is shown, and its panel sits beside the window on the
    // canvas.
    static void ModelsSceneJoin()
    {
        MultiSelectionWindow window = MultiSelectionWindow.GetInstance();
        AnimationPreviewWindow preview = window.AnimationWindow;
        Object.FindFirstObjectByType<Motion3Creator>().Fitter.GraphArea = preview.GraphArea;
        preview.MultiSelectionWindowTransform = (RectTransform)window.transform;
        preview.MainTransform = preview.AnimationGraphWindow.AddComponent<RectTransform>();
        preview.MainTransform.SetParent(window.transform);
        preview.FrontCanvas = new GameObject("Canvas").AddComponent<RectTransform>();

        // The item selection window's answer, to each object that asks it for a choice (the config rows hear it through
        // their tab; the yes/no prompt, the item controller and the phone model sender and receiver are joined by their
        // parts).
        ItemSelectionWindow.ItemSelectedEvent itemSelected = ItemSelectionWindow.Instance().itemSelected;
        System.Type[] answeredElsewhere = { typeof(ModelConfigItem), typeof(HotkeyConfigItem), typeof(YesNo), typeof(ItemController), typeof(ModelSender), typeof(ModelReceiver) };
        foreach (MonoBehaviour receiver in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            MethodInfo over = receiver.GetType().GetMethod(nameof(YesNo.OnItemSelectionEventOver), new[] { typeof(string), typeof(bool), typeof(int), typeof(string) });
            if (over != null && !over.IsStatic && !answeredElsewhere.Contains(receiver.GetType()))
            {
                itemSelected.AddListener((UnityAction<string, bool, int, string>)over.CreateDelegate(typeof(UnityAction<string, bool, int, string>), receiver));
            }
        }
    }

    // A model selection bar entry's prefab (an asset: active itself under an inactive holder): its animator, the button
    // with the model's icon, the name (with-text prefab) and the loaded-model marker with its own animator.
    static GameObject ModelSelectionEntryPrefab(Transform holder, bool withText)
    {
        GameObject entry = HotkeysUiChild<Animator>(holder, withText ? "ModelSelectionPrefabWithText" : "ModelSelectionPrefab").gameObject;
        HotkeysUiChild<Button>(entry.transform, "Button");
        HotkeysUiChild<RawImage>(entry.transform, "Icon");
        if (withText)
        {
            HotkeysUiChild<TMPro.TextMeshProUGUI>(entry.transform, "Name");
        }
        HotkeysUiChild<Animator>(entry.transform, "Loaded Model Marker");
        return entry;
    }

    // Created last of the scene's objects (from StartCoreLate): its Start loads the remembered model, so the objects
    // whose Start readies what a loaded model goes into have started before it. The receiver's reference to it is
    // linked when it comes.
    static void StartModelSelection()
    {
        VTubeStudioModelLoader loader = Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        VTubeStudioModelSelection selection = Create<VTubeStudioModelSelection>();
        selection.vtsModelLoader = loader;
        new GameObject("UI Front Camera").AddComponent<Camera>();
        GameObject prefabs = new GameObject("Model Selection Prefabs");
        prefabs.SetActive(false);
        selection.ModelSelectionPrefabWithText = ModelSelectionEntryPrefab(prefabs.transform, true);
        selection.ModelSelectionPrefab = ModelSelectionEntryPrefab(prefabs.transform, false);
        selection.modelSelectedEvent.AddListener(loader.LoadModel);
        loader.modelLoaded.AddListener(selection.ModelLoaded);
        // The other objects the scene joins to the loaded model, after the hotkey manager (the hotkeys tab lists the
        // hotkeys it has read).
        foreach (System.Type listener in new[] { typeof(ConfigTab_VTSModel), typeof(ModelMetaDataItem), typeof(ConfigTab_Hotkeys), typeof(ExpressionEditorWindow), typeof(ModelVolumeConfig),
            typeof(TransformController), typeof(AnimationWindowLive2DParameterOverride), typeof(MessageHandler_Recolor), typeof(WorkshopCreditingManager), typeof(WorkshopUploadDownloadSelection),
            typeof(VTubeStudioPhysicsConfig), typeof(ModelMovementConfig), typeof(ModelSetupCopy), typeof(ArtMeshDataAdder), typeof(UIFolderCreator),
            typeof(AutoSetup), typeof(Live2DExplode), typeof(VNetInterpolationCustomization) })
        {
            Listen(loader.modelLoaded, Object.FindFirstObjectByType(listener, FindObjectsInactive.Include), "ModelLoaded", "UpdateModel"); // some are still asleep (the blanks the scene fill made)
        }
        foreach (UIFolderFilter folderFilter in Object.FindObjectsByType<UIFolderFilter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            loader.modelLoaded.AddListener(folderFilter.ModelLoaded); // each tab's own
        }
        // The model slides out while the next one loads and in once it has loaded; a model loaded at start then comes
        // back at its saved position.
        TransformController transformController = Object.FindFirstObjectByType<TransformController>();
        loader.modelLoadStarted.AddListener(model => transformController.MoveModelOut());
        loader.modelLoaded.AddListener(model => transformController.MoveModelIn());
        AtFirstFrame(nameof(ModelsSceneJoin), ModelsSceneJoin);
    }
}
#endif
