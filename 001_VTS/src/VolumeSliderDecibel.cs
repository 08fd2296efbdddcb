/*
 * Connects one volume slider, mute button and on/off toggle to the VolumeController channel chosen
 * by SliderType, and shows the volume as a percentage and in decibels. Input from the slider,
 * toggle or button goes to VolumeController first. soundConfigUpdated then reads mute and volume
 * back from the controller and redraws the icon, colors, toggle and both texts, so the display
 * reflects the controller's stored values.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VolumeSliderDecibel : MonoBehaviour
{
    /// <summary>
    /// Slider position from 0 to 1. Start overwrites it with the controller's stored volume.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float silderValZeroOne = 1.0f;

    public VolumeType SliderType = VolumeType.VolumeVTS;
    
    /// <summary>
    /// Local copy of the mute flag, overwritten from the controller on each redraw.
    /// </summary>
    private bool isMuted = false;

    public VolumeController VolumeManager = null;

    public Slider VolumeSlider = null;
    public TextMeshProUGUI DecibelVolumeText = null;
    public TextMeshProUGUI PercentVolumeText = null;

    public Lean.Gui.LeanToggle SoundOnOffToggle = null;

    public Button MuteButton = null;
    public Texture2D MuteTexture_Unmuted = null;
    public Texture2D MuteTexture_Muted = null;
    public RawImage MuteButtonImage = null;

    public Color UnmutedColor;
    public Color MutedColor;

    public Color BarUnmutedColor;
    public Color BarMutedColor;
    public List<Image> SliderBarImages = null;

    const float DECIBEL_STRING_PERCENT_CUTOFF_ZERO = -95.89f;
    const float DECIBEL_STRING_PERCENT_CUTOFF_VERY_SMALL = -94.43f;

    const string MINUS_INFINITY_STRING = "-inf";
    const string DECIBEL_SUFFIX_STRING = "dB";
    const string SPACE_STRING = " ";

    /// <summary>
    /// Decibel values at or below this are shown as "-inf dB", including the negative infinity a
    /// volume of 0 produces.
    /// </summary>
    const float MINUS_INFINITY_CUTOFF_DECIBEL = -95.9f;

    /// <summary>
    /// Keeps "." as the decimal separator in the dB text whatever the user's locale.
    /// </summary>
    private static readonly CultureInfo invariantCulture = CultureInfo.InvariantCulture;


    const float LOG_OFFSET_DECIBEL = 6f;
    const float LOG_RANGE_VAL = -2.0086002f;
    const float LOG_OFFSET_VAL = -0.7781513f;

    /// <summary>
    /// Largest horizontal shift of the percent text, reached at either end of the slider.
    /// </summary>
    [Range(-20.0f, 20.0f)]
    public float PercentTextMovement = 1.0f;

    void Awake()
    {

    }

    void Start()
    {
        if(!PlatformHelper.SupportsSound)
        {
            return;
        }

        // Reset so that a SliderType other than the two handled ones shows volume 0.
        silderValZeroOne = 0.0f;

        if (SliderType == VolumeType.VolumeVTS)
        {
            silderValZeroOne = VolumeManager.GetVolume_PlayInVTS();
        }
        else if (SliderType == VolumeType.VolumeSendToOBS)
        {
            silderValZeroOne = VolumeManager.GetVolume_SendToOBS();
        }

        if(VolumeSlider != null)
        {
            // SetValueWithoutNotify avoids firing VolumeSliderMoved, which would schedule a save
            // in VolumeController for a value just loaded.
            VolumeSlider.SetValueWithoutNotify(silderValZeroOne);
        }

        soundConfigUpdated();
    }

    private static float percentToDecibel(float volumePercent01)
    {
        float v = volumePercent01.Clamp01();
        // 0.5 gives about -6.02 dB and 0.71 about -2.97 dB. A volume of 0 gives negative infinity.
        return 20.0f * Mathf.Log10(v);
    }

    public void VolumeSliderMoved(float newVal)
    {
        silderValZeroOne = newVal;

        if (SliderType == VolumeType.VolumeVTS)
        {
            VolumeManager.SetVolume_PlayInVTS(silderValZeroOne);
        }
        else if (SliderType == VolumeType.VolumeSendToOBS)
        {
            VolumeManager.SetVolume_SendToOBS(silderValZeroOne);
        }

        soundConfigUpdated();
    }

    public void ToggleToggled_Mute(bool notMuted)
    {
        // The toggle is on when sound is on, so its value is inverted into isMuted.
        isMuted = !notMuted;

        if (SliderType == VolumeType.VolumeVTS)
        {
            VolumeManager.SetMuted_PlayInVTS(isMuted);
        }
        else if (SliderType == VolumeType.VolumeSendToOBS)
        {
            VolumeManager.SetMuted_SendToOBS(isMuted);
        }

        soundConfigUpdated();
    }

    public void MuteButtonClicked()
    {
        // Flips the local flag, which matches the controller because every redraw re-reads it.
        isMuted = !isMuted;

        if (SliderType == VolumeType.VolumeVTS)
        {
            VolumeManager.SetMuted_PlayInVTS(isMuted);
        }
        else if (SliderType == VolumeType.VolumeSendToOBS)
        {
            VolumeManager.SetMuted_SendToOBS(isMuted);
        }

        soundConfigUpdated();
    }


    private void soundConfigUpdated()
    {
        if (SliderType == VolumeType.VolumeVTS)
        {
            isMuted = VolumeManager.GetMuted_PlayInVTS();
        }
        else if(SliderType == VolumeType.VolumeSendToOBS)
        {
            isMuted = VolumeManager.GetMuted_SendToOBS();
        }

        float assertedPercentVolume = 0.0f;
        if (SliderType == VolumeType.VolumeVTS)
        {
            assertedPercentVolume = VolumeManager.GetVolume_PlayInVTS();
        }
        else if (SliderType == VolumeType.VolumeSendToOBS)
        {
            assertedPercentVolume = VolumeManager.GetVolume_SendToOBS();
        }

        // These references, and the texts and toggle below, are used without null checks, so they
        // must be assigned.
        MuteButtonImage.texture = isMuted ? MuteTexture_Muted : MuteTexture_Unmuted;
        MuteButtonImage.color = isMuted ? MutedColor : UnmutedColor;

        if ((SliderBarImages != null) && (SliderBarImages.Count > 0))
        {
            foreach(Image img in SliderBarImages)
            {
                img.color = isMuted ? BarMutedColor : BarUnmutedColor;
            }
        }

        // Set without notification so that ToggleToggled_Mute is not triggered again.
        SoundOnOffToggle.SetWithoutNotify(!isMuted);

        // Truncates rather than rounds, so 0.716 shows "71%".
        PercentVolumeText.text = ((int)(assertedPercentVolume * 100)).ToString() + "%";

        // Slider 0..1 becomes -1..+1. At slider 1 with PercentTextMovement 1, the left margin is 1
        // and the right margin -1, shifting the text right.
        float leftRightMovement = ((silderValZeroOne - 0.5f) * 2) ;
        PercentVolumeText.margin = new Vector4(PercentTextMovement * leftRightMovement,
                                                0, -PercentTextMovement * leftRightMovement, 0);

        // Uses the controller's volume and ignores mute, so a muted channel still shows its set dB
        // value.
        float decibel = percentToDecibel(assertedPercentVolume);

        if(decibel <= MINUS_INFINITY_CUTOFF_DECIBEL)
        {
            DecibelVolumeText.text = MINUS_INFINITY_STRING + SPACE_STRING + DECIBEL_SUFFIX_STRING;
        }
        else
        {
            DecibelVolumeText.text = decibel.ToString("F1", invariantCulture) + SPACE_STRING + DECIBEL_SUFFIX_STRING;
        }
    }
}
