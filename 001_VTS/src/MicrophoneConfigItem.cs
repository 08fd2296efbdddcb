/*
 * Controls microphone lipsync. It chooses the active lipsync provider from config, restores the
 * last microphone, and drives the boost and cutoff sliders. Start schedules staged delayed calls:
 * saved slider values at 3 s, turning the mic toggle on at 3.7 s, and allowing hotkeys at 5.35 s.
 * It also starts a repeating microphone restart. VTSMicInput starts and stops capture here and
 * sends every audio block to GotAudioData, which forwards it only to the provider matching the
 * current lipsync type. Slider positions are kept as integers and turned into static gains that
 * other code reads.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using TMPro;
using UnityEngine;

public class MicrophoneConfigItem : MonoBehaviour
{
   public const string LOG_TAG = "[AudioLipsync]";

   public Lipsync_OcculusVR LipSyncManager_OcculusVR;
   public Lipsync_uLipSync LipSyncManager_uLipSync;
   /// <summary>
   /// Static, so the list built by the most recent Start is the one every instance sees.
   /// </summary>
   private static List<LipsyncProvider> lipsyncProviders;

   public AudioSource LoopbackAudio;
   public VTSMicInput MicInput;

   public TextMeshProUGUI micNameText;
   public LeanToggle micOnOffToggle;
   public ItemSelectionWindow itemSelectionWindow;

   /// <summary>
   /// These three gains are static and shared by all instances. They are set both by slider drags
   /// and by SetSavedConfigValues.
   /// </summary>
   public static float VolumeOffset;
   public static float VolumeGain;
   public static float FrequencyGain;

   public GameObject micResetButtonClickBlocker;
   public SpecialParameters SpecialParams;

   public TextMeshProUGUI textVolumeBoost;
   public TextMeshProUGUI textVolumeCutoff;
   public TextMeshProUGUI textFrequencyBoost;

   /// <summary>
   /// Upper slider value passed to the slider helpers; the saved integers and the gain divisors
   /// below are scaled against it.
   /// </summary>
   private int MAX_SLIDERS = 100;
   public RectTransform sliderVolumeBoost;
   public RectTransform sliderVolumeCutoff;
   public RectTransform sliderFrequencyBoost;

   public RectTransform barVolumeBoost;
   public RectTransform barVolumeCutoff;
   public RectTransform barFrequencyBoost;

   private bool draggingSliderVolumeBoost = false;
   private bool draggingSliderVolumeCutoff = false;
   private bool draggingSliderFrequencyBoost = false;

   /// <summary>
   /// Integer slider values; these, not the derived gains, are what gets saved to config.
   /// </summary>
   public int valueSliderVolumeBoost;
   public int valueSliderVolumeCutoff;
   public int valueSliderFrequencyBoost;

   /// <summary>
   /// Cleared during a user-triggered reload and set again by MicReloadCooldownOver 0.7 s later.
   /// </summary>
   private bool canReloadMicrophone = true;

   private bool active = false;
   /// <summary>
   /// Both fades run from 0 to 1 and are stepped every frame by doIdleAnimFade.
   /// </summary>
   private float deactivatedUIFade = 0;
   private float loopbackAudioVolumeFade = 0;

   public List<string> allMicrophones;

   private string currentMicrophone;
   private bool playAudio = false;

   /// <summary>
   /// A random Guid makes each ID unique to this instance, so OnItemSelectionEventOver only reacts
   /// to results from windows this object opened.
   /// </summary>
   private string MicrophoneSelectionEventID = ItemSelectionWindow.EventID("MicrophoneSelectionEvent_" + System.Guid.NewGuid().ToString());
   private string LipsyncTypeSelectionEventID = ItemSelectionWindow.EventID("LipsyncTypeSelectionEvent_" + System.Guid.NewGuid().ToString());

   private bool hotkeysAllowed = false;
   
   private LipsyncType currentLipsyncType;

   private void Awake()
   {
      // Assigned in Awake so the static parameters are set before any provider's Start can run.
      LipsyncProvider.SpecialParams = SpecialParams;
   }

   void Start()
   {
      lipsyncProviders = new List<LipsyncProvider>();
      lipsyncProviders.Add(LipSyncManager_OcculusVR);
      lipsyncProviders.Add(LipSyncManager_uLipSync);

      // Uses the saved type, or the platform default if none is saved. It falls back to ULipSync
      // when OVR lipsync is unavailable on this platform.
      LipsyncType configLipsyncType = ConfigManager.GetEnum(ConfigManager.C_LIPSYNC_TYPE, LipsyncHelper.GetDefaultTypeOnPlatform());
      
      if(!LipsyncHelper.HasOcculusVRLipsync())
      {
         configLipsyncType = LipsyncType.ULipSync;
      }
      
      Debug.Log($"{LOG_TAG} Current lipsync type: \"{configLipsyncType}\"");
      
      changeToLipsyncType(configLipsyncType);

      currentMicrophone = ConfigManager.GetString(ConfigManager.C_MIC_LAST_MICROPHONE_NAME);
      micNameText.text = currentMicrophone;

      // The delays stagger startup: slider values at 3 s, restoring the mic at 3.7 s, and hotkeys
      // at 5.35 s.
      this.Invoke(nameof(SetSavedConfigValues), 3f);
      this.micResetButtonClickBlocker.SetActive(false);

      this.Invoke(nameof(activateDelayedIfMicExists), 3.7f);
      this.Invoke(nameof(allowHotkeys), 5.35f);

      int autoReloadLoopDelaySeconds = 60;
      // 4 * 60 * 10 = 2400 seconds, so after a 60-second delay the microphone is restarted every
      // 40 minutes.
      int autoReloadLoopIntervalSeconds = 4 * 60 * 10;
      this.InvokeRepeating(nameof(AutoMicReloadToResetMicrophoneLag), autoReloadLoopDelaySeconds, autoReloadLoopIntervalSeconds);
   }

   /// <summary>
   /// Stores the type and writes config only when it differs from the saved value. It switches off
   /// every provider of another type and then switches on the matching one. If no provider matches,
   /// all stay off.
   /// </summary>
   private void changeToLipsyncType(LipsyncType lipsyncTypeToChangeTo)
   {
      currentLipsyncType = lipsyncTypeToChangeTo;
      
      if(ConfigManager.GetEnum(ConfigManager.C_LIPSYNC_TYPE, LipsyncHelper.GetDefaultTypeOnPlatform()) != currentLipsyncType)
      {
         ConfigManager.SetEnum(ConfigManager.C_LIPSYNC_TYPE, currentLipsyncType);
      }
      
      Debug.Log($"{LOG_TAG} Activating lipsync type: \"{currentLipsyncType}\"");
      
      
      LipsyncProvider lipsyncToSetActive = null;
      foreach(LipsyncProvider lipsyncSystem in lipsyncProviders)
      {
         if(lipsyncSystem.GetLipsyncSystemType() != currentLipsyncType)
         {
            lipsyncSystem.SetActive(false);
         }
         else
         {
            lipsyncToSetActive = lipsyncSystem;
         }
      }
      
      if(lipsyncToSetActive == null) { return; }
      
      lipsyncToSetActive.SetActive(true);
   }

   /// <summary>
   /// Runs the fades and slider polling every frame; sliders only change values while a drag flag
   /// is set.
   /// </summary>
   void Update()
   {
      doIdleAnimFade();
      UpdateConfigValuesBasedOnSliders();
   }

   private void OnDestroy()
   {
      DeactivateMicrophone();
   }

   /// <summary>
   /// Runs 3.7 s after Start. If the saved device name is still among Microphone.devices and mic
   /// use was saved as on, it turns the toggle on. Otherwise it clears the name and saves the empty
   /// name, so a missing device is forgotten.
   /// </summary>
   private void activateDelayedIfMicExists()
   {
      allMicrophones = Microphone.devices.ToList();
      if (allMicrophones.Contains(currentMicrophone))
      {
         bool savedMicActive = ConfigManager.GetBool(ConfigManager.C_MIC_USE);
         if(savedMicActive) { micOnOffToggle.TurnOn(); }
         return;
      }
      if (allMicrophones.Contains(currentMicrophone) == false)
      {
         active = false;
         currentMicrophone = string.Empty;
         micNameText.text = string.Empty;

         SaveMicName();
      }
   }

   private void doIdleAnimFade()
   {
      // At 1.35 per second, a fade from 0 to 1 takes about 0.74 s.
      float fadeAmount = Time.deltaTime * 1.35f;
      deactivatedUIFade += active ? fadeAmount : -fadeAmount;
      deactivatedUIFade = deactivatedUIFade.ClampBetween(0, 1);
      
      
      // Loopback rises only while active and playback is wanted; otherwise it falls toward 0.
      loopbackAudioVolumeFade += (active && playAudio) ? fadeAmount : -fadeAmount;
      loopbackAudioVolumeFade = loopbackAudioVolumeFade.ClampBetween(0, 1);

      VisemeDebug.SetUIIdleFade(deactivatedUIFade);
      if (playAudio)
      {
         LoopbackAudio.volume = loopbackAudioVolumeFade;
      }

      // Playback stays enabled until the fade has dropped below 0.0001, so audio fades out instead
      // of cutting off.
      MicDataBuffer.SetMicInputPlayback(loopbackAudioVolumeFade, loopbackAudioVolumeFade > 0.0001);
   }

   public void Activate()
   {
      // Must be set before ActivateMicrophone, which returns early while inactive.
      active = true;
      VisemeDebug.Activate();

      ActivateMicrophone(currentMicrophone);
      Debug.Log($"[AudioLipsync] Activating microphone: \"{currentMicrophone}\"");

      // Saves the on state so activateDelayedIfMicExists can restore it on the next start.
      ConfigManager.SetBool(ConfigManager.C_MIC_USE, active);
   }

   public void Deactivate()
   {
      active = false;
      VisemeDebug.Deactivate();

      DeactivateMicrophone();

      ConfigManager.SetBool(ConfigManager.C_MIC_USE, active);
   }

   public void PlayAudio(bool play)
   {
      playAudio = play;

      // Turning playback on resets the volume to 0 so doIdleAnimFade ramps it up from silence.
      // Turning it off leaves the volume as it is, because doIdleAnimFade only writes it while
      // playAudio is set.
      LoopbackAudio.volume = playAudio ? 0 : LoopbackAudio.volume;
   }

   public bool ShouldPlayMicAudio()
   {
      return playAudio;
   }

   public void StartMicSelectionEvent()
   {
      List<ItemSelectionWindowEntry> microphoneEntries = new List<ItemSelectionWindowEntry>();

      ItemSelectionWindowEntry noMicEntry = new ItemSelectionWindowEntry()
      {
         title = L.GetString("no_list_entry"),
         selectable = true,
         preSelected = false
      };
      // The "none" entry is index 0. OnItemSelectionEventOver depends on this to treat selectedID
      // 0 as no microphone.
      microphoneEntries.Add(noMicEntry);

      // Refreshed on each open, so devices plugged in since the last open are listed in
      // Microphone.devices order after the none entry.
      allMicrophones = Microphone.devices.ToList();
      foreach (string micName in allMicrophones)
      {
         ItemSelectionWindowEntry newMic = new ItemSelectionWindowEntry()
         {
            title = micName,
            selectable = true,
            preSelected = false
         };

         microphoneEntries.Add(newMic);
      }

      itemSelectionWindow.ShowForResult(MicrophoneSelectionEventID, L.GetString("please_select_microphone"), microphoneEntries);
   }

   public void StartLipsyncTypeSelection()
   {
      List<ItemSelectionWindowEntry> lipsyncTypeEntries = new List<ItemSelectionWindowEntry>();

      ItemSelectionWindowEntry defaultLipSync = new ItemSelectionWindowEntry()
      {
         title = L.GetString("lipsync_type_simple"),
         selectable = true,
         preSelected = false,
      };

      // The simple entry is listed only when OVR lipsync exists. Without it, the advanced entry
      // becomes index 0.
      if(LipsyncHelper.HasOcculusVRLipsync())
      {
         lipsyncTypeEntries.Add(defaultLipSync);
      }

      ItemSelectionWindowEntry advancedLipsync = new ItemSelectionWindowEntry()
      {
         title = L.GetString("lipsync_type_advanced") + " (uLipSync)",
         selectable = true,
         preSelected = false
      };
      lipsyncTypeEntries.Add(advancedLipsync);

      // The selected index is later cast straight to LipsyncType, so the list order must match the
      // enum values.
      itemSelectionWindow.ShowForResult(LipsyncTypeSelectionEventID, L.GetString("select_lipsync_type_list"), lipsyncTypeEntries);
   }

   public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
   {
      // Cancelled or failed selections change nothing.
      if (!success) { return; }

      if (eventID.Equals(MicrophoneSelectionEventID))
      {
         bool isNoMicSelected = selectedID == 0;
         Debug.Log($"[AudioLipsync] Selected microphone: \"{selectedString}\"");
         // Deactivating runs before the name is cleared, because DeactivateMicrophone only stops
         // input while a name is set.
         if (isNoMicSelected) { DeactivateMicrophone(); currentMicrophone = string.Empty;}
         else
         {
            // If the lipsync system is inactive this does nothing. The name is still stored, so a
            // later Activate opens this device.
            ActivateMicrophone(selectedString);
            currentMicrophone = selectedString;
            Debug.Log($"[AudioLipsync] Activating microphone: \"{currentMicrophone}\"");
         }
         micNameText.text = currentMicrophone;

         SaveMicName();
      }

      if (eventID.Equals(LipsyncTypeSelectionEventID))
      {
         Debug.Log($"[AudioLipsync] Selected lipsync type: \"{selectedString}\"");
         
         // The index-to-enum cast depends on the list order from StartLipsyncTypeSelection.
         // Without OVR lipsync, index 0 is the advanced entry, so the type is forced to ULipSync.
         currentLipsyncType = (LipsyncType) selectedID;
         if(!LipsyncHelper.HasOcculusVRLipsync())
         {
            currentLipsyncType = LipsyncType.ULipSync;
         }
         
         ConfigManager.SetEnum(ConfigManager.C_LIPSYNC_TYPE, currentLipsyncType);
         
         changeToLipsyncType(currentLipsyncType);
      }
   }

   /// <summary>
   /// Returns early while inactive or when no name is given. Otherwise it starts capture and then
   /// tells both providers which device is on.
   /// </summary>
   void ActivateMicrophone(string micName)
   {
      if (!active || micName.IsNullOrEmpty()) { return; }

      MicInput.StartMicrophoneInput(micName, false);

      LipSyncManager_uLipSync.MicTurnedOnOff(true, micName);
      LipSyncManager_OcculusVR.MicTurnedOnOff(true, micName);
   }

   void DeactivateMicrophone()
   {
      // Input is stopped only when a device name is set. Both providers are always told the mic is
      // off.
      if (currentMicrophone.IsNotNullOrEmpty())
      {
         MicInput.StopMicrophoneInput();
         Debug.Log($"[AudioLipsync] Deactivating microphone: \"{currentMicrophone}\"");
      }

      LipSyncManager_uLipSync.MicTurnedOnOff(false, null);
      LipSyncManager_OcculusVR.MicTurnedOnOff(false, null);
   }

   public void ConfigSliderDragStarted(string sliderName)
   {
      SetSliderStateByName(sliderName, true);
   }

   /// <summary>
   /// Config is written once when a drag ends rather than on every frame of the drag.
   /// </summary>
   public void ConfigSliderDragEnded(string sliderName)
   {
      SetSliderStateByName(sliderName, false);

      SaveCurrentConfig();
   }

   /// <summary>
   /// Names must match the strings sent by the slider events. Unknown names are only logged.
   /// </summary>
   private void SetSliderStateByName(string sliderName, bool setTo)
   {
      switch (sliderName)
      {
         case "VolumeBoost":
            draggingSliderVolumeBoost = setTo;
            break;
         case "VolumeCutoff":
            draggingSliderVolumeCutoff = setTo;
            break;
         case "FrequencyBoost":
            draggingSliderFrequencyBoost = setTo;
            break;
         default:
            Debug.Log($"[AudioLipsync] Slider ID unknown: {sliderName}");
            break;
      }
   }

   private void UpdateConfigValuesBasedOnSliders()
   {
      if (draggingSliderVolumeBoost)
      {
         LeanSliderExtensions.UpdateValueBySliderPos(sliderVolumeBoost,
            barVolumeBoost, textVolumeBoost, ref valueSliderVolumeBoost, MAX_SLIDERS);

         // The slider value is divided by 20, so 50 gives a gain of 2.5 and 100 gives 5.
         VolumeGain = valueSliderVolumeBoost / 20f;
      }

      if (draggingSliderVolumeCutoff)
      {
         LeanSliderExtensions.UpdateValueBySliderPos(sliderVolumeCutoff,
            barVolumeCutoff, textVolumeCutoff, ref valueSliderVolumeCutoff, MAX_SLIDERS);

         // The slider value is divided by 200, so 10 gives an offset of 0.05 and 100 gives 0.5.
         VolumeOffset = valueSliderVolumeCutoff / 200f;
      }

      if (draggingSliderFrequencyBoost)
      {
         LeanSliderExtensions.UpdateValueBySliderPos(sliderFrequencyBoost,
            barFrequencyBoost, textFrequencyBoost, ref valueSliderFrequencyBoost, MAX_SLIDERS);

         // The slider value is divided by 100, so 100 gives a gain of 1.0.
         FrequencyGain = valueSliderFrequencyBoost / 100f;
      }
   }

   private void SetSavedConfigValues()
   {
      // These presets apply only when config holds no saved value. They give gains of 2.5, 0.05
      // and 1.0.
      const int preset_VolumeBoost = 50;
      const int preset_VolumeCutoff = 10;
      const int preset_FrequencyBoost = 100;

      int VolumeBoost = ConfigManager.GetInt(ConfigManager.C_MIC_VOLUME_BOOST, preset_VolumeBoost);
      int VolumeCutoff = ConfigManager.GetInt(ConfigManager.C_MIC_VOLUME_CUTOFF, preset_VolumeCutoff);
      int FrequencyBoost = ConfigManager.GetInt(ConfigManager.C_MIC_FREQUENCY_BOOST, preset_FrequencyBoost);

      // Uses the same divisors as UpdateConfigValuesBasedOnSliders, so a restored value gives the
      // same gain as dragging to it.
      VolumeGain = VolumeBoost / 20f;
      VolumeOffset = VolumeCutoff / 200f;
      FrequencyGain = FrequencyBoost / 100f;

      LeanSliderExtensions.SetValueTo(sliderVolumeBoost, barVolumeBoost, textVolumeBoost,
         ref valueSliderVolumeBoost, VolumeBoost, MAX_SLIDERS);
      LeanSliderExtensions.SetValueTo(sliderVolumeCutoff, barVolumeCutoff, textVolumeCutoff,
         ref valueSliderVolumeCutoff, VolumeCutoff, MAX_SLIDERS);
      LeanSliderExtensions.SetValueTo(sliderFrequencyBoost, barFrequencyBoost, textFrequencyBoost,
         ref valueSliderFrequencyBoost, FrequencyBoost, MAX_SLIDERS);
   }

   private void SaveCurrentConfig()
   {
      ConfigManager.SetInt(ConfigManager.C_MIC_VOLUME_BOOST, valueSliderVolumeBoost);
      ConfigManager.SetInt(ConfigManager.C_MIC_VOLUME_CUTOFF, valueSliderVolumeCutoff);
      ConfigManager.SetInt(ConfigManager.C_MIC_FREQUENCY_BOOST, valueSliderFrequencyBoost);
   }

   private void SaveMicName()
   {
      ConfigManager.SetString(ConfigManager.C_MIC_LAST_MICROPHONE_NAME, currentMicrophone);
   }

   private void AutoMicReloadToResetMicrophoneLag()
   {
      // Takes the non-user path, which skips the click blocker and cooldown. It does nothing while
      // inactive or with no device.
      ReInitializeMicrophoneIfActive(false);
   }

   public void ReInitializeMicrophoneIfActive(bool fromUser)
   {
      if (!fromUser)
      {
         Debug.Log($"[AudioLipsync] Restarting microphone capture (auto-triggered).");
         ActivateMicrophone(currentMicrophone);
         return;
      }

      // Repeat clicks within the 0.7 s cooldown are ignored.
      if (canReloadMicrophone)
      {
         // block clicking the mic device selection for a few seconds
         // because of the auto-reloading, selecting items at the wrong time would not work
         // (in most cases one would select it just after a reload, discarding the mic selection)
         micResetButtonClickBlocker.SetActive(true);

         canReloadMicrophone = false;
         Debug.Log("[AudioLipsync] Re-initializing microphone.");
         
         // The reset runs at 0.2 s and the blocker lifts at 0.7 s, so the reset always finishes
         // before clicks are accepted again.
         this.Invoke(nameof(DoMicrophoneReset), 0.2f);
         this.Invoke(nameof(MicReloadCooldownOver), 0.7f);
      }
   }

   public bool ToggleOnOff()
   {
      // Returns false for the first 5.35 s after Start, before allowHotkeys has run.
      if (hotkeysAllowed)
      {
         Debug.Log($"[AudioLipsync] Toggling microphone {(micOnOffToggle.On ? "off" : "on")} as requested by hotkey: \"{currentMicrophone}\"");
         micOnOffToggle.Toggle();
      
         return true;
      }

      Debug.Log("[AudioLipsync] Toggling microphone on/off failed. Please wait a few seconds until the lipsync system is initialized.");
      return false;
   }

   private void DoMicrophoneReset()
   {
      ActivateMicrophone(currentMicrophone);
      Debug.Log($"[AudioLipsync] Reset microphone: \"{currentMicrophone}\"");
   }

   private void MicReloadCooldownOver()
   {
      canReloadMicrophone = true;
      micResetButtonClickBlocker.SetActive(false);
   }


   private void allowHotkeys()
   {
      hotkeysAllowed = true;
   }


   /// <summary>
   /// Called by VTSMicInput from Unity's audio filter callback, which runs on the audio thread.
   /// Samples are dropped while inactive, and only the provider of the current type receives them.
   /// </summary>
   public void GotAudioData(float[] data, int channels)
   {
      if (!active) { return; }

      
      if(currentLipsyncType == LipsyncType.OcculusVRLipsync)
      {
         LipSyncManager_OcculusVR.ProcessAudioSamples(data, channels);
      }
      
      else if(currentLipsyncType == LipsyncType.ULipSync)
      {
         LipSyncManager_uLipSync.ProcessAudioSamples(data, channels);
      }
   }

   public bool IsActive()
   {
      return active;
   }
}
