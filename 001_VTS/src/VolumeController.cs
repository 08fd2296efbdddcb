/*
 * Keeps volume and mute state for the PlayInVTS and SendToOBS outputs, loads it from ConfigManager
 * in Awake, and passes every change to VTSAudioCapture. Each setter stores its value and calls
 * audioChanged. audioChanged recomputes the effective volumes, which are 0 when muted, and
 * schedules a save one second later. Each new change restarts that delay, so a slider drag ends in
 * a single write. Start pushes the loaded state once without saving.
 */
using UnityEngine;

public class VolumeController : MonoBehaviour
{
    /// <summary>
    /// Fallbacks used when ConfigManager has no stored value. Volumes are fractions from 0 to 1.
    /// </summary>
    public const float DEFAULT_VOLUME_VTS = 0.71f;
    public const bool DEFAULT_MUTED_VTS = false;
    public const float DEFAULT_VOLUME_OBS = 0.71f;
    public const bool DEFAULT_MUTED_OBS = false;

    public float CurrentPercentVolumeVTS;
    /// <summary>
    /// Effective volume: 0 while muted, otherwise the set volume. Recomputed in audioChanged.
    /// </summary>
    public float CurrentPercentVolumeVTS_IncludingMute;
    public bool IsMutedVTS;

    public float CurrentPercentVolumeOBS;
    public float CurrentPercentVolumeOBS_IncludingMute;
    public bool IsMutedOBS;

    void Awake()
    {
        if(!PlatformHelper.SupportsSound)
        {
            return;
        }

        // Loading in Awake puts the values in place before the Start methods of scene objects,
        // which read them.
        loadVolumeSettings();
    }

    void Start()
    {
        if(!PlatformHelper.SupportsSound)
        {
            return;
        }

        // Passes the loaded state on without saving it back.
        audioChanged(false);
    }

    public void SetMuted_PlayInVTS(bool audioMuted)
    {
        IsMutedVTS = audioMuted;
        audioChanged(true);
    }

    public void SetVolume_PlayInVTS(float volumePercent)
    {
        // Clamped to 0..1, so 1.2 is stored as 1.
        CurrentPercentVolumeVTS = Mathf.Clamp01(volumePercent);
        audioChanged(true);
    }

    public bool GetMuted_PlayInVTS()
    {
        return IsMutedVTS;
    }

    public float GetVolume_PlayInVTS()
    {
        return CurrentPercentVolumeVTS;
    }

    public void SetMuted_SendToOBS(bool audioMuted)
    {
        IsMutedOBS = audioMuted;
        audioChanged(true);
    }

    public void SetVolume_SendToOBS(float volumePercent)
    {
        CurrentPercentVolumeOBS = Mathf.Clamp01(volumePercent);
        audioChanged(true);
    }

    public bool GetMuted_SendToOBS()
    {
        return IsMutedOBS;
    }

    public float GetVolume_SendToOBS()
    {
        return CurrentPercentVolumeOBS;
    }

    public bool NoSound()
    {
        // True only when both effective volumes are at or below 0.00001, for example with VTS
        // muted and OBS at 0.
        return (CurrentPercentVolumeVTS_IncludingMute <= 0.00001f) && (CurrentPercentVolumeOBS_IncludingMute <= 0.00001f);
    }

    private void audioChanged(bool save)
    {
        CurrentPercentVolumeVTS_IncludingMute = IsMutedVTS ? 0.0f : CurrentPercentVolumeVTS;
        CurrentPercentVolumeOBS_IncludingMute = IsMutedOBS ? 0.0f : CurrentPercentVolumeOBS;

        // VTSAudioCapture receives the mute flag and the set volume separately, not the combined
        // effective value.
        VTSAudioCapture.Instance.ChangedAutioSettings_PlayInVTS(IsMutedVTS, CurrentPercentVolumeVTS);
        VTSAudioCapture.Instance.ChangedAutioSettings_SendToOBS(IsMutedOBS, CurrentPercentVolumeOBS);

        if (save)
        {
            // Cancel-then-invoke restarts the delay: changes at 0.0 s and 0.5 s lead to one save
            // at 1.5 s.
            if (IsInvoking("saveVolumeSettings"))
            {
                CancelInvoke("saveVolumeSettings");
            }
            Invoke("saveVolumeSettings", 1.0f);
        }
    }

    private void loadVolumeSettings()
    {
        CurrentPercentVolumeVTS = Mathf.Clamp01(ConfigManager.GetFloat(ConfigManager.C_AUDIO_VOLUME_VTS, DEFAULT_VOLUME_VTS));
        IsMutedVTS = ConfigManager.GetBool(ConfigManager.C_AUDIO_MUTED_VTS, DEFAULT_MUTED_VTS);

        CurrentPercentVolumeOBS = Mathf.Clamp01(ConfigManager.GetFloat(ConfigManager.C_AUDIO_VOLUME_OBS, DEFAULT_VOLUME_OBS));
        IsMutedOBS = ConfigManager.GetBool(ConfigManager.C_AUDIO_MUTED_OBS, DEFAULT_MUTED_OBS);
    }

    private void saveVolumeSettings()
    {
        ConfigManager.SetFloat(ConfigManager.C_AUDIO_VOLUME_VTS, CurrentPercentVolumeVTS.Clamp01());
        ConfigManager.SetBool(ConfigManager.C_AUDIO_MUTED_VTS, IsMutedVTS);

        ConfigManager.SetFloat(ConfigManager.C_AUDIO_VOLUME_OBS, CurrentPercentVolumeOBS.Clamp01());
        ConfigManager.SetBool(ConfigManager.C_AUDIO_MUTED_OBS, IsMutedOBS);
    }
}
