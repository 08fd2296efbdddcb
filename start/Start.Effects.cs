// The effects part of the start: the effects card, visual effects with their holder, particle systems and providers,
// backgrounds (the colour background opening the model transform's colour picker), the colour overlay, sounds and the
// audio sender, the video outputs with their NDI toggles, and the screenshot windows with the preview's Save button,
// as the scene holds them.
// The post-processing stack (UPPS) and the background grabber come before the effects, UPPS with its volume's profile
// holding the effect settings they drive; the background shifter's base is a UI object (it moves its RectTransform).
// The card comes first, so at quit it saves the effect state while the effects still exist. The API's effect
// update executor starts once the effects have started (its Start builds its table from them).
using System;
using System.Linq;
using System.Reflection;
using AlmostEngine.Screenshot;
using Lean.Gui;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static partial class Program
{
    // A particle system of an effect: its own object with the engine's particle system and renderer (with a material).
    static VTSParticleSystem CreateParticles(string name)
    {
        GameObject particles = new GameObject(name);
        particles.SetActive(false);
        particles.AddComponent<ParticleSystem>();
        particles.AddComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Particles/Standard Unlit"));
        VTSParticleSystem system = particles.AddComponent<VTSParticleSystem>();
        system.CustomParticleMaterial1 = new Material(Shader.Find("Particles/Additive"));
        system.CustomParticleMaterial2 = new Material(Shader.Find("Particles/Alpha Blended"));
        particles.SetActive(true);
        return system;
    }

    static partial void StartEffects()
    {
        Create<PostProcessingUICard>();
        Create<PostProcessingController>();
        GameObject stackObject = new GameObject(nameof(UPPS));
        stackObject.SetActive(false);
        UPPS stack = stackObject.AddComponent<UPPS>();
        stack.PostProcessingVolume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
        foreach (Type setting in new[] { typeof(ColorGrading), typeof(Invert), typeof(Grain), typeof(ChromaticAberration), typeof(Sharpen), typeof(Recolor) })
        {
            stack.PostProcessingVolume.sharedProfile.AddSettings(setting);
        }
        stackObject.SetActive(true);
        Log("started UPPS");
        Create<BackgroundGrabber>();
        Create<BackgroundShift>().ShiftBaseObject.AddComponent<RectTransform>();
        Create<EffectProviderController>();
        GameObject effectHolder = new GameObject("Effects");
        foreach (Type effect in typeof(EffectControllerMonoBehaviour).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(EffectControllerMonoBehaviour)) && typeof(IConfigurableEntity).IsAssignableFrom(t))
            .OrderBy(t => t == typeof(Effect_ModelGlitch)).ThenBy(t => t.Name)) // the experimental effect last: the effects list leaves it out and counts rows from the top
        {
            Component component = effectHolder.AddComponent(effect);
            foreach (FieldInfo field in effect.GetFields().Where(f => f.FieldType == typeof(VTSParticleSystem)))
            {
                field.SetValue(component, CreateParticles(field.Name));
            }
        }
        GameObject effectsObject = new GameObject(nameof(PostProcessingEffects));
        effectsObject.SetActive(false);
        effectsObject.AddComponent<PostProcessingEffects>().EffectHolder = effectHolder;
        effectsObject.SetActive(true);
        Log("started PostProcessingEffects with " + effectHolder.GetComponents<EffectControllerMonoBehaviour>().Length + " effects");
        Create<GeneralPostProcessingConfig>(); // the effects' general settings window, with the model glitch effect it updates
        Behaviour updateExecutor = UnityEngine.Object.FindFirstObjectByType<Executor_PostProcessingUpdateRequest>();
        updateExecutor.enabled = false;
        AtFirstFrame("EffectsSceneJoin", () => updateExecutor.enabled = true);

        GameObject backgroundPrefab = new GameObject("Background Prefab");
        backgroundPrefab.AddComponent<RectTransform>();
        backgroundPrefab.AddComponent<CanvasGroup>();
        GameObject backgroundImage = new GameObject("Image");
        backgroundImage.AddComponent<RectTransform>();
        backgroundImage.AddComponent<UnityEngine.UI.RawImage>();
        backgroundImage.transform.SetParent(backgroundPrefab.transform);
        System.IO.Directory.CreateDirectory(IOHelper.GetBackgroundFolderPath());
        // The scene's own background beside the files: the colour picker (the one left shown when no file is chosen).
        GameObject colorPicker = new GameObject("ColorPicker");
        colorPicker.AddComponent<RectTransform>();
        colorPicker.AddComponent<CanvasGroup>();
        AnimatedBackground colorBackground = colorPicker.AddComponent<AnimatedBackground>();
        colorBackground.BackgroundName = "ColorPicker";
        ColorPickerBackground pickerPanel = UnityEngine.Object.FindFirstObjectByType<TransformController>().colorPickerBackground;
        colorBackground.BackgroundSelected.AddListener(pickerPanel.BackgroundSelected);
        colorBackground.BackgroundDeselected.AddListener(pickerPanel.BackgroundDeselected);
        Create<BackgroundLoader>().BackgroundPrefab = backgroundPrefab;
        Create<ScreenColorOverlay>();

        Create<VolumeController>();
        Create<SoundDatabase>();
        Create<SoundPlaybackManager>();
        Create<VBANSender>();

        GameObject ndiObject = new GameObject("NDI Sender");
        ndiObject.AddComponent<Klak.Ndi.NdiSender>();
        ndiObject.AddComponent<Klak.Ndi.Old.NdiSender>();
        GameObject webcamObject = new GameObject(nameof(VirtualWebcam));
        webcamObject.SetActive(false);
        VirtualWebcam webcam = webcamObject.AddComponent<VirtualWebcam>();
        webcam.UseVirtualWebcam = true;
        JoinToggle(webcam.NDIToggle, webcam.ToggleActivateNDI);
        JoinToggle(webcam.NDI5Toggle, webcam.ToggleUseNDI5);
        JoinToggle(webcam.NDIResolutionToggle, webcam.UseManualNDIRes);
        webcamObject.SetActive(true);
        Log("started VirtualWebcam");

        ScreenshotManager screenshots = Create<ScreenshotManager>();
        screenshots.m_Config.m_Cameras.Add(new ScreenshotCamera { m_Camera = new GameObject("Live2D Camera").AddComponent<Camera>() });
        screenshots.m_Config.m_Cameras.Add(new ScreenshotCamera { m_Camera = new GameObject("Background Camera").AddComponent<Camera>() });
        screenshots.m_Config.m_Resolutions.Add(new ScreenshotResolution());
        screenshots.m_Config.m_DestinationFolder = System.IO.Path.Combine(Application.persistentDataPath, "Screenshots");
        ScreenshotPreviewWindow preview = CreateWindow<ScreenshotPreviewWindow>();
        preview.ScreenshotController = screenshots;
        GameObject saveButton = new GameObject("Save Button");
        saveButton.transform.SetParent(preview.transform);
        saveButton.AddComponent<LeanButton>().OnClick.AddListener(preview.OnSaveCallback);
        GameObject screenshotWindow = new GameObject(nameof(ScreenshotConfigWindow));
        screenshotWindow.AddComponent<RectTransform>();
        screenshotWindow.AddComponent<CanvasGroup>();
        screenshotWindow.AddComponent<ScreenshotConfigWindow>().ScreenshotController = screenshots;
        Log("started ScreenshotConfigWindow");
        Log("effects: folder " + IOHelper.GetPostProcessingFolderPath() + ", backgrounds " + IOHelper.GetBackgroundFolderPath());
    }
}
