/*
 * Shows a model's volume slider and icon, and hides the whole panel when there is no model or the
 * platform has no sound. While the slider is dragged, volumeValue is read from the slider position
 * every frame. Only when the drag ends is the clamped value written to the model and its saved
 * settings, and the config tab told of the change. Assigning a model or changing the volume by
 * hotkey pushes the model's volume back into the slider at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModelVolumeConfig : MonoBehaviour
{
    public const int DEFAULT_VOLUME = 90;
    public const int MAX_VOLUME = 100;
    private const int VOLUME_THRESHOLD_LOW = 33;
    private const int VOLUME_THRESHOLD_MEDIUM = 66;
    public ConfigTab_VTSModel configTab;
    public TextMeshProUGUI textVolume;
    public RectTransform sliderVolume;
    public RectTransform barVolume;
    private bool draggingSliderVolume;
    public int volumeValue = 0;
    public RawImage volumeIcon;
    public Texture textureVolumeMuted;
    public Texture textureVolumeLow;
    public Texture textureVolumeMedium;
    public Texture textureVolumeHigh;
    private CanvasGroup group;

    private VTubeStudioModel vtsModel;

    void Start()
    {
        // The panel starts hidden and non-interactive until UpdateModel receives a model.
        group = gameObject.GetComponent<CanvasGroup>();

        group.alpha = 0f;
        group.interactable = false;
        gameObject.SetActive(false);
    }

    public void VolumeSliderDragStarted()
    {
        if (!PlatformHelper.SupportsSound) return;
        draggingSliderVolume = true;
    }

    public void VolumeSliderDragEnded()
    {
        if (!PlatformHelper.SupportsSound) return;
        draggingSliderVolume = false;
        vtsModel.ModelVolume = volumeValue.ClampInt_0_100();
        vtsModel.ModelJSON.GeneralSettings.ModelVolume = volumeValue.ClampInt_0_100();
        modelConfigChanged();
    }

    void Update()
    {
        if (!PlatformHelper.SupportsSound) return;

        if(draggingSliderVolume)
        {
            sliderVolume.UpdateValueBySliderPos(barVolume, textVolume, ref volumeValue, MAX_VOLUME);
            updateVolumeIcon();
        }
    }

    public void UpdateModel(VTubeStudioModel newModel)
    {
        // The model is stored even on platforms without sound, but there the panel stays hidden.
        vtsModel = newModel;

        if(!PlatformHelper.SupportsSound)
        {
            return;
        }

        if(vtsModel == null)
        {
            group.alpha = 0f;
            group.interactable = false;
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            group.alpha = 1f;
            group.interactable = true;
            StartCoroutine("setUIValuesAccordingToModel");
        }
    }

    private IEnumerator setUIValuesAccordingToModel()
    {
        // Waits until the end of the frame, then checks the model again, because UpdateModel may
        // have cleared it in the meantime.
        yield return new WaitForEndOfFrame();
        if(vtsModel != null)
        {
            sliderVolume.SetValueTo(barVolume, textVolume, ref volumeValue, (int)vtsModel.ModelVolume, MAX_VOLUME);
            updateVolumeIcon();
        }
    }

    private void updateVolumeIcon()
    {
        if(volumeIcon == null)
        {
            return;
        }

        // Icon steps: 0 or below is muted, 1 to 33 is low, 34 to 66 is medium, and anything above
        // 66 is high; a value of 50, for example, shows the medium icon.
        if(volumeValue <= 0) 
        {
            volumeIcon.texture = textureVolumeMuted;
        }
        else if(volumeValue <= VOLUME_THRESHOLD_LOW)
        {
            volumeIcon.texture = textureVolumeLow;
        }
        else if(volumeValue <= VOLUME_THRESHOLD_MEDIUM)
        {
            volumeIcon.texture = textureVolumeMedium;
        }
        else
        {
            volumeIcon.texture = textureVolumeHigh;
        }
    }

    private void modelConfigChanged() //don't have to clamp as it's already getting clamped from slider positions
    {
        configTab.ModelConfigChanged();
    }

    public void UpdatedMainModelSoundFromHotkey()
    {
        if(!PlatformHelper.SupportsSound)
            return;
        if(vtsModel == null)
            return;
        // During a drag the slider position owns volumeValue, so the hotkey update is skipped. The
        // drag's final value is then written to the model when the slider is released.
        if(draggingSliderVolume)
            return;

        volumeValue = vtsModel.ModelVolume.ClampInt_0_100();
        StartCoroutine("setUIValuesAccordingToModel");
        updateVolumeIcon();
    }
}
