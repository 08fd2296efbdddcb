// The effects part of the start: visual effects with their holder and providers, backgrounds, the colour overlay,
// sounds and the audio sender, the video outputs and the screenshot window, as the scene holds them.
using System;
using System.Linq;
using AlmostEngine.Screenshot;
using UnityEngine;

public static partial class Program
{
    static partial void StartEffects()
    {
        Create<PostProcessingController>();
        Create<EffectProviderController>();
        GameObject effectHolder = new GameObject("Effects");
        foreach (Type effect in typeof(EffectControllerMonoBehaviour).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(EffectControllerMonoBehaviour)) && typeof(IConfigurableEntity).IsAssignableFrom(t))
            .OrderBy(t => t.Name))
        {
            effectHolder.AddComponent(effect);
        }
        GameObject effectsObject = new GameObject(nameof(PostProcessingEffects));
        effectsObject.SetActive(false);
        effectsObject.AddComponent<PostProcessingEffects>().EffectHolder = effectHolder;
        effectsObject.SetActive(true);
        Log("started PostProcessingEffects with " + effectHolder.GetComponents<EffectControllerMonoBehaviour>().Length + " effects");
        Create<PostProcessingUICard>();

        GameObject backgroundPrefab = new GameObject("Background Prefab");
        backgroundPrefab.AddComponent<RectTransform>();
        backgroundPrefab.AddComponent<CanvasGroup>();
        GameObject backgroundImage = new GameObject("Image");
        backgroundImage.AddComponent<RectTransform>();
        backgroundImage.AddComponent<UnityEngine.UI.RawImage>();
        backgroundImage.transform.SetParent(backgroundPrefab.transform);
        System.IO.Directory.CreateDirectory(IOHelper.GetBackgroundFolderPath());
        Create<BackgroundLoader>().BackgroundPrefab = backgroundPrefab;
        Create<ScreenColorOverlay>();

        Create<VolumeController>();
        Create<SoundDatabase>();
        Create<SoundPlaybackManager>();
        Create<ModelParameterSoundManager>();
        Create<VBANSender>();

        GameObject ndiObject = new GameObject("NDI Sender");
        ndiObject.AddComponent<Klak.Ndi.NdiSender>();
        ndiObject.AddComponent<Klak.Ndi.Old.NdiSender>();
        GameObject webcamObject = new GameObject(nameof(VirtualWebcam));
        webcamObject.SetActive(false);
        webcamObject.AddComponent<VirtualWebcam>().UseVirtualWebcam = true;
        webcamObject.SetActive(true);
        Log("started VirtualWebcam");

        ScreenshotManager screenshots = Create<ScreenshotManager>();
        screenshots.m_Config.m_Cameras.Add(new ScreenshotCamera { m_Camera = new GameObject("Live2D Camera").AddComponent<Camera>() });
        screenshots.m_Config.m_Cameras.Add(new ScreenshotCamera { m_Camera = new GameObject("Background Camera").AddComponent<Camera>() });
        screenshots.m_Config.m_Resolutions.Add(new ScreenshotResolution());
        screenshots.m_Config.m_DestinationFolder = System.IO.Path.Combine(Application.persistentDataPath, "Screenshots");
        GameObject screenshotWindow = new GameObject(nameof(ScreenshotConfigWindow));
        screenshotWindow.AddComponent<RectTransform>();
        screenshotWindow.AddComponent<CanvasGroup>();
        screenshotWindow.AddComponent<ScreenshotConfigWindow>().ScreenshotController = screenshots;
        Log("started ScreenshotConfigWindow");
        Log("effects: folder " + IOHelper.GetPostProcessingFolderPath() + ", backgrounds " + IOHelper.GetBackgroundFolderPath());
    }
}
