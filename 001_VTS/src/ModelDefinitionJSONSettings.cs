/*
 * Declares plain serializable data classes for one model's saved settings: item behaviour, gesture
 * detection, hotkeys and their sounds, parameter mappings, sound triggers driven by parameters,
 * art mesh lists and groups, physics multipliers, folders and localization info. Unity's
 * JsonUtility writes and reads their public fields, and the field initializers supply the
 * defaults. Fields marked NonSerialized hold runtime state, such as resolved gesture
 * implementations, Cubism parameter references and the trigger checker, and are left out of the
 * JSON. Only ArtMeshGroup.HasArtMesh and StringStringTuple.DeepCopy contain logic; the other types
 * only carry data.
 */
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;

[Serializable]
public class Live2DItemSettings
{
    public bool OnlyMoveWhenPinned;
    public bool AllowNormalHotkeyTriggers = true;
    /// <summary>
    /// MovementFade and ItemInfo are NonSerialized, so they are runtime state that never appears in
    /// saved JSON.
    /// </summary>
    [NonSerialized]
    public float MovementFade;
    [NonSerialized]
    public ItemMetadata ItemInfo;

    /// <summary>
    /// Head-angle adjustments per axis: shifts default to 0, multipliers to 1 and smoothing to 15,
    /// and only X and Y have a shift field.
    /// </summary>
    public float Shift_HeadAngleX;
    public float Shift_HeadAngleY;

    public float Multiplier_HeadAngleX = 1;
    public float Multiplier_HeadAngleY = 1;
    public float Multiplier_HeadAngleZ = 1;

    public float Smoothing_HeadAngleX = 15;
    public float Smoothing_HeadAngleY = 15;
    public float Smoothing_HeadAngleZ = 15;
}

[Serializable]
public class GestureDetectionSettings
{
    public string GestureLeft = string.Empty;
    public string GestureRight = string.Empty;
    /// <summary>
    /// The NonSerialized flag GestureCombinatorIsAnd starts true, which matches this "AND" default,
    /// but it is not read from JSON, so it does not follow a loaded value by itself.
    /// </summary>
    public string GestureCombinator = "AND";
    public float SecondsUntilDetection = 0.5f;
    public bool AllowMirroredGesture;
    public bool DeactivateExpWhenGestureNotDetected;
    [NonSerialized]
    public bool GestureCombinatorIsAnd = true;
    [NonSerialized]
    public HandGestureImplementation GestureLeftImpl;
    [NonSerialized]
    public HandGestureImplementation GestureRightImpl;
    /// <summary>
    /// Active is runtime-only, while SecondsDetected and PercentDetected below carry no
    /// NonSerialized mark and are written to JSON with the rest.
    /// </summary>
    [NonSerialized]
    public bool Active;
    public float SecondsDetected;
    public float PercentDetected;
}

[Serializable]
public class LoadModelSettings
{
    public bool LoadAtCurrentPosition = true;
}

[Serializable]
public class HotkeySettings
{
    public bool UseOnScreenHotkeys = false;
    public bool UseKeyboardHotkeys = true;
    public bool SendOnScreenHotkeysToPC = true;
    public int OnScreenHotkeyAlpha = 75;
}

[Serializable]
public class HotkeySoundSettings
{
    public bool SoundActive = false;
    public bool StopWhenInactive = false;
    /// <summary>
    /// This list has no initializer, so it is null on a new instance until it is assigned or read
    /// from JSON.
    /// </summary>
    public List<HotkeySoundSlot> SoundSlots;
    public float StopFadeOutSeconds = 2f;
}

[Serializable]
public class HotkeySoundSlot
{
    public int Slot;
    public List<SoundFile> Sounds = new List<SoundFile>();
    /// <summary>
    /// Each MinMaxValues default in this class has equal min and max, so each one is a single value
    /// until a range is set.
    /// </summary>
    public MinMaxValues Volume = new MinMaxValues(80, 80);
    public MinMaxValues Delay = new MinMaxValues(0, 0);
    public MinMaxValues Pitch = new MinMaxValues(1, 1);
    public MinMaxValues Pan = new MinMaxValues(0, 0);
    public bool Reverse = false;

    public bool ModifierVolumeByDistanceOn = false;
    public int ModifierVolumeByDistanceMin = 20;
    public int ModifierVolumeByDistanceMax = 80;
    public bool ModifierPanByPositionOn = false;
    public int ModifierPanByPositionMin = -90;
    public int ModifierPanByPositionMax = 90;
}

[Serializable]
public class SoundFile
{
    public string FileName = string.Empty;
    public float Volume = 1;
    public float Pitch = 1;
}

[Serializable]
public class Triggers
{
    public string Trigger1;
    public string Trigger2;
    public string Trigger3;
    public int ScreenButton = -1;
}

[Serializable]
public class ParameterSetting
{
    public bool ClampInput;
    public bool ClampOutput;
    public bool UseBlinking;
    public bool UseBreathing;
    public bool Minimized;

    public string Folder = string.Empty;
    public string Name = string.Empty;
    public string Input = string.Empty;
    public string OutputLive2D = string.Empty;

    public float InputRangeLower = -1;
    public float InputRangeUpper = 1;
    public float OutputRangeLower = -1;
    public float OutputRangeUpper = 1;
    public int Smoothing = 20;

    /// <summary>
    /// The parameterless constructor keeps only the field initializer defaults; the overload below
    /// sets most fields.
    /// </summary>
    public ParameterSetting()
    {
    }

    /// <summary>
    /// Arguments are copied by position, whatever their names say. The four flags go to ClampInput,
    /// ClampOutput, UseBlinking and UseBreathing in that order, minUpdateFrequencyInMs is stored as
    /// Smoothing, and Minimized is always reset to false.
    /// </summary>
    public ParameterSetting(string name, string vtsParamID, float inRangeMin, float inRangeMax, float outRangeMin, float outRangeMax, bool defaultWhenTrackingLost, bool lipSyncEnabled, bool isHandGestureParam, bool isNotConfigurable, string outputLive2D, int minUpdateFrequencyInMs)
    {
        Name = name;
        Input = vtsParamID;
        InputRangeLower = inRangeMin;
        InputRangeUpper = inRangeMax;
        OutputRangeLower = outRangeMin;
        OutputRangeUpper = outRangeMax;
        ClampInput = defaultWhenTrackingLost;
        ClampOutput = lipSyncEnabled;
        UseBlinking = isHandGestureParam;
        UseBreathing = isNotConfigurable;
        OutputLive2D = outputLive2D;
        Smoothing = minUpdateFrequencyInMs;
        Minimized = false;
    }
}

[Serializable]
public class ArtMeshDetails
{
    /// <summary>
    /// None of these lists has an initializer, so each one stays null until it is assigned or read
    /// from JSON.
    /// </summary>
    public List<string> ArtMeshesExcludedFromPinning;
    public List<string> ArtMeshesThatDeleteItemsOnDrop;
    public List<StringFloatTuple> ArtMeshSceneLightingMultipliers;
    public List<StringStringTuple> ArtMeshMultiplyAndScreenColors;
    public List<ArtMeshGroup> ModelArtMeshGroups;
}

[Serializable]
public class ParameterDetails
{
    public List<string> ParametersExcludedFromVNetSmoothing;
    public List<ParameterSoundTrigger> SoundTriggers;
}

[Serializable]
public class ParameterSoundTrigger
{
    public string ID;
    public string Name;
    public string ParameterName;
    public bool Active = true;
    public float Cooldown;
    public float VelocityMultiplier = 1;
    public bool ValueTrigger1On;
    public bool ValueTrigger2On;
    public bool VelocityTrigger1On;
    public bool VelocityTrigger2On;
    public bool DirChangeTrigger1On;
    public bool DirChangeTrigger2On;
    public bool ValuePassRightToLeftTriggerOn;
    public float ValuePassRightToLeftTrigger;
    public bool ValuePassLeftToRightTriggerOn;
    public float ValuePassLeftToRightTrigger;
    public List<SoundFile> Sounds = new List<SoundFile>();
    public bool Reverse;
    /// <summary>
    /// ValueTrigger2 mirrors ValueTrigger1 across zero, negating both bounds and swapping them so
    /// min stays below max: a default of (a, b) gives (-b, -a).
    /// </summary>
    public MinMaxValues ValueTrigger1 = new MinMaxValues(SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Min, SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Max);
    public MinMaxValues ValueTrigger2 = new MinMaxValues(-SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Max, -SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Min);
    /// <summary>
    /// The velocity and direction-change triggers default to two symmetric bands at the ends of
    /// -1..1, from -1 to -0.7 and from 0.7 to 1.
    /// </summary>
    public MinMaxValues VelocityTrigger1 = new MinMaxValues(-1, -0.7f);
    public MinMaxValues VelocityTrigger2 = new MinMaxValues(0.7f, 1);
    public MinMaxValues DirChangeTrigger1 = new MinMaxValues(-1, -0.7f);
    public MinMaxValues DirChangeTrigger2 = new MinMaxValues(0.7f, 1);
    public MinMaxValues Volume = new MinMaxValues(80, 80);
    public MinMaxValues Delay = new MinMaxValues(0, 0);
    public MinMaxValues Pitch = new MinMaxValues(1, 1);
    public MinMaxValues Pan = new MinMaxValues(0, 0);

    public bool AllowOverlap = true;
    public MinMaxInt PlayEveryX = new MinMaxInt(1, 1);
    public int PlaybackChance = 100;
    public bool VolumeCutoffOn = false;
    public int VolumeCutoff = 0;

    public bool Use_Condition;
    public string ParameterName_Condition;
    /// <summary>
    /// The condition range applies together with Use_Condition and ParameterName_Condition; its
    /// runtime parameter is held in Parameter_Condition below.
    /// </summary>
    public MinMaxValues ValueRange_Condition = new MinMaxValues(SoundConstants.DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX.Min, SoundConstants.DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX.Max);

    public bool ModifierVelocityVolumeOn;
    public float ModifierVelocityVolume;
    public bool ModifierVelocityPitchOn;
    public float ModifierVelocityPitch;
    public bool ModifierVolumeByDistanceOn = false;
    public int ModifierVolumeByDistanceMin = 20;
    public int ModifierVolumeByDistanceMax = 80;
    public bool ModifierPanByPositionOn = false;
    public int ModifierPanByPositionMin = -90;
    public int ModifierPanByPositionMax = 90;

    public bool ItemSpawnSound;
    public bool ItemDeleteSound;

    public bool Echo;
    public bool RandomizeEchoFile;
    public MinMaxInt EchoCount = new MinMaxInt(3, 3);
    public MinMaxValues EchoDelay = new MinMaxValues(0.3f, 0.3f);
    public MinMaxInt EchoFalloff = new MinMaxInt(30, 30);

    /// <summary>
    /// These references are NonSerialized and are not restored from JSON, so they are null on a
    /// freshly loaded instance until assigned.
    /// </summary>
    [NonSerialized]
    public ParameterSoundTriggerChecker Checker;
    [NonSerialized]
    public CubismParameter Parameter;
    [NonSerialized]
    public CubismParameter Parameter_Condition;
}

[Serializable]
public class ArtMeshGroup
{
    public string ID;
    public string Name;
    public List<string> Entries;

    /// <summary>
    /// Does a linear scan of Entries. It returns false when the list is null or empty or when the
    /// ID is null or empty, and it skips null entries instead of failing on them.
    /// </summary>
    public bool HasArtMesh(string artMeshID)
    {
        if (Entries == null || Entries.Count <= 0 || artMeshID == null || StringHelper.IsNullOrEmpty(artMeshID))
        {
            return false;
        }

        foreach (string artMesh in Entries)
        {
            if (artMesh == null)
            {
                continue;
            }

            // string.Equals(string) compares ordinally and is case-sensitive, so "Mesh1" does not
            // match "mesh1".
            if (artMesh.Equals(artMeshID))
            {
                return true;
            }
        }
        return false;
    }
}

[Serializable]
public class ColorScreenMultiplySetting
{
    public List<StringStringTuple> ArtMeshMultiplyAndScreenColors;
}

[Serializable]
public class PhysicsCustomizationSettings
{
    public List<StringFloatTuple> PhysicsMultipliersPerPhysicsGroup;
    public List<StringFloatTuple> WindMultipliersPerPhysicsGroup;
    public List<StringFloatTuple> DraggingPhysicsMultipliersPerPhysicsGroup;
}

[Serializable]
public class FolderInfo
{
    public List<Folder> HotkeyFolders;
    public List<Folder> ConfigItemFolders;
}

[Serializable]
public class Folder
{
    public string Name;
    public int FileCount;
    /// <summary>
    /// New folders default to white; Color is a Unity struct, so each Folder holds its own copy.
    /// </summary>
    public Color Color = Color.white;
}

[Serializable]
public class UserCustomizationLocalizationInfo
{
    public string PreferredLanguageSetBy = string.Empty;
    public string PreferredLanguage = string.Empty;
    public List<string> AvailableLanguages = new List<string>();
    public List<UserParamFolderInfo> UserParamFolderInfo = new List<UserParamFolderInfo>();
    public List<UserParamInfo> UserParamInfo = new List<UserParamInfo>();
}

[Serializable]
public class UserParamFolderInfo
{
    public bool HideInList;
    public string ID = string.Empty;
    public string FolderIconFileName = string.Empty;
    public List<string> Localizations = new List<string>();
}

[Serializable]
public class UserParamInfo
{
    public bool AddSpaceAfter;
    public bool HideInList;
    public string ID = string.Empty;
    public List<string> Localizations = new List<string>();
}

[Serializable]
public class StringFloatTuple
{
    public string ID;
    public float Value;

    public StringFloatTuple(string _ID, float _Value)
    {
        ID = _ID;
        Value = _Value;
    }
}

[Serializable]
public class StringStringTuple
{
    public string ID;
    public string Value;

    public StringStringTuple(string _ID, string _Value)
    {
        ID = _ID;
        Value = _Value;
    }

    /// <summary>
    /// Builds a new list with a new tuple for each entry. original must not be null, and it must
    /// hold no null entries, or a NullReferenceException is thrown.
    /// </summary>
    public static List<StringStringTuple> DeepCopy(List<StringStringTuple> original)
    {
        List<StringStringTuple> copy = new List<StringStringTuple>();

        foreach (StringStringTuple entry in original)
        {
            // Strings are immutable, so sharing ID and Value is enough; because each tuple object
            // is new, assigning a copy's fields leaves the original list unchanged.
            copy.Add(new StringStringTuple(entry.ID, entry.Value));
        }

        return copy;
    }
}
