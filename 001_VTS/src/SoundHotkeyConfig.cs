using System.Collections.Generic;
using System.IO;

/// <summary>
/// Sound of hotkeys: plays a random file of the hotkey's sound slot when the hotkey runs, stops the hotkey's
/// sounds when it switches off (if set to) or when its model goes, and holds the hotkey whose sound
/// settings are being edited.
/// </summary>
public class SoundHotkeyConfig : SingletonMonoBehaviour<SoundHotkeyConfig>
{
    private static bool configWindowOpen;

    private HotkeyEntry configHotkey;

    private void Awake()
    {
        InitializeSingleton();
    }

    private void OnDisable()
    {
        configWindowOpen = false;
    }

    public static bool SoundConfigWindowOpen()
    {
        return configWindowOpen;
    }

    public void ShowSoundConfigForHotkey(VTubeStudioModel vtsModel, HotkeyEntry hotkeyEntry)
    {
        configHotkey = hotkeyEntry;
        if (configHotkey.SoundConfig == null)
        {
            configHotkey.SoundConfig = new HotkeySoundSettings();
        }
        gameObject.SetActive(true);
        configWindowOpen = true;
    }

    public void HotkeyExecuted(VTubeStudioModel model, HotkeyEntry hotkeyEntry, bool playingToggleOn)
    {
        HotkeySoundSettings settings = hotkeyEntry.SoundConfig;
        if (settings == null || !settings.SoundActive || settings.SoundSlots == null || settings.SoundSlots.Count == 0)
        {
            return;
        }

        int slotNumber = playingToggleOn ? 1 : 0;
        HotkeySoundSlot slot = settings.SoundSlots.Find(s => s.Slot == slotNumber) ?? settings.SoundSlots[0];
        List<SoundFile> files = slot.Sounds.FindAll(s => s != null && !StringHelper.IsNullOrEmptyOrWhitespace(s.FileName));
        string folder = SoundConstants.GetSoundFileBasePathForModel(model);
        if (files.Count == 0 || folder == null)
        {
            SoundConstants.WarnNoSoundFilesFound();
            return;
        }

        SoundFile file = files[RandomHelper.RandomIntInclusive(0, files.Count - 1)];
        float volume = slot.Volume.RandomWithinRange() / 100f * MathExtensions.Clamp01(file.Volume);
        float pitch = MathExtensions.ClampBetween(slot.Pitch.RandomWithinRange() * file.Pitch, 0.1f, 9f) * (slot.Reverse ? -1f : 1f);
        bool isItem = model != null && model.IsItem();
        SingletonMonoBehaviour<SoundPlaybackManager>.Instance().PlaySoundOnce(
            hotkeyEntry.SoundSourceUUID,
            Path.Combine(folder, file.FileName),
            slot.Delay.RandomWithinRange(),
            volume,
            pitch,
            slot.Pan.RandomWithinRange(),
            SoundPlaybackType.FromHotkey,
            isItem ? SoundPlaybackStarter.Item : SoundPlaybackStarter.Model,
            isItem ? model.GetItemInfo().VNetItemID : -1);
    }

    public void HotkeyDeactivated(VTubeStudioModel model, HotkeyEntry hotkeyEntry)
    {
        if (hotkeyEntry.SoundConfig != null && hotkeyEntry.SoundConfig.StopWhenInactive)
        {
            SingletonMonoBehaviour<SoundPlaybackManager>.Instance().StopSoundsFromSource(hotkeyEntry.SoundSourceUUID, hotkeyEntry.SoundConfig.StopFadeOutSeconds);
        }
    }

    public void ModelUnloadedStopActiveHotkeySounds(List<HotkeyEntry> hotkeyEntries)
    {
        foreach (HotkeyEntry hotkeyEntry in hotkeyEntries)
        {
            float fadeOut = hotkeyEntry.SoundConfig == null ? -1f : hotkeyEntry.SoundConfig.StopFadeOutSeconds;
            SingletonMonoBehaviour<SoundPlaybackManager>.Instance().StopSoundsFromSource(hotkeyEntry.SoundSourceUUID, fadeOut);
        }
    }
}
