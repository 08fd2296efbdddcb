#if MODELS_READY // until the models part compiles in the build
// The models part of the start: the model loader with its camera and animator, the parameter sources the animator
// reads, and the model selection (created last), which loads the last model at its Start when "remember last model"
// is set.
using UnityEngine;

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
        editorLink.Live2DCubismEditorAPIOnToggle.OnOn.AddListener(() => editorLink.Toggled_APIActive(true));
        editorLink.Live2DCubismEditorAPIOnToggle.OnOff.AddListener(() => editorLink.Toggled_APIActive(false));
        editorLink.SendParamToggle.OnOn.AddListener(() => editorLink.Toggled_SendParams(true));
        editorLink.SendParamToggle.OnOff.AddListener(() => editorLink.Toggled_SendParams(false));

        ModelSender sender = Create<ModelSender>();
        loader.modelLoaded.AddListener(sender.ModelLoaded);
        ModelReceiver receiver = Create<ModelReceiver>();
        receiver.ModelLoader = loader;
        loader.modelLoaded.AddListener(receiver.ModelLoaded);

        Log("models folder: " + IOHelper.GetModelFolderPath());
    }

    // Created last of the scene's objects (from StartCoreLate): its Start loads the remembered model, so the objects
    // whose Start readies what a loaded model goes into have started before it. The receiver's reference to it is
    // linked when it comes.
    static void StartModelSelection()
    {
        VTubeStudioModelLoader loader = Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        VTubeStudioModelSelection selection = Create<VTubeStudioModelSelection>();
        selection.vtsModelLoader = loader;
        selection.modelSelectedEvent.AddListener(loader.LoadModel);
        loader.modelLoaded.AddListener(selection.ModelLoaded);
    }
}
#endif
