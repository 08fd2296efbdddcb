using Live2D.Cubism.Framework.Json;

using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Per-model settings file, read with JsonUtility. Fields marked NonSerialized exist only at
/// runtime and are never written to the file.
/// </summary>
[Serializable]
public class ModelDefinitionJSON
{
    /// <summary>
    /// Default initial value: 10. Actual default value is defined by server.
    /// </summary>
    public const int DEFAULT_DRAGGING_PHYSICS_INITIAL = 10;

    [NonSerialized]
    public bool LoadedOnStartup;
    [NonSerialized]
    public bool DoNotSave;

    public long Version;
	public string Name;
    public string ModelID;
    public FileReferences FileReferences;
    public ModelSaveMetadata ModelSaveMetadata;
    public SavedModelPosition SavedModelPosition;
    public ModelPositionMovement ModelPositionMovement;
    public Live2DItemSettings ItemSettings;
    public PhysicsSettings PhysicsSettings;
    public GeneralSettings GeneralSettings;
    public List<ParameterSetting> ParameterSettings;
    public List<HotkeyEntry> Hotkeys;
    /// <summary>
    /// General hotkey related settings.
    /// </summary>
    public HotkeySettings HotkeySettings;
    public ArtMeshDetails ArtMeshDetails;
    public ParameterDetails ParameterCustomization;
    public PhysicsCustomizationSettings PhysicsCustomizationSettings;
    /// <summary>
    /// Other files that are referenced and need to be loaded with the model on the side.
    /// </summary>
    public FolderInfo FolderInfo;
    /// <summary>
    /// User customization and localization related info that doesn't fit anywhere else.
    /// </summary>
    public UserCustomizationLocalizationInfo UserCustomization;

    public List<string> SavedActiveExpressions;

    [NonSerialized]
    public string JSONText;
    [NonSerialized]
    public string FilePath;
    public string ModelFolder;

    public static ModelDefinitionJSON FromJson(string jsonString)
    {
        try
        {
            // Null or malformed input gives null, because any exception is caught below.
            ModelDefinitionJSON definition = JsonUtility.FromJson<ModelDefinitionJSON>(jsonString);
            definition.JSONText = jsonString; // add original JSON string so it can be uploaded as is.

            return definition;
        }
        catch(Exception)
        {
            return null;
        }
    }
}

/// <summary>
/// Time and other metadata related to when/where the model was saved. Also count of total saves.
/// </summary>
[Serializable]
public class ModelSaveMetadata
{
    public string LastSavedVTubeStudioVersion;
    public string LastSavedPlatform;

    public string LastSavedDateUTC;
    public string LastSavedDateLocalTime;
    public string LastSavedDateUnixMillisecondTimestamp;

    public long TotalSaveCount;

    /// <summary>
    /// A negative count is first reset to 0. The count then stops at Int64.MaxValue instead of
    /// wrapping around to negative.
    /// </summary>
    public void IncrementSaveCount()
    {
        if(TotalSaveCount < 0)
        {
            TotalSaveCount = 0;
        }

        if (TotalSaveCount < Int64.MaxValue)
        {
            TotalSaveCount++;
        }
    }
}

// Definition

[Serializable]
public class GeneralSettings
{
    public int ModelVolume = 90;
    public bool WorkshopSharingForbidden = true;
    public bool EnableExpressionSaving = true;
    /// <summary>
    /// Amount of time in seconds until model starts idling when tracking is missing.
    /// </summary>
    public float TimeUntilTrackingLostIdleAnimation;
}

[Serializable]
public class PhysicsSettings
{
    public bool Use = true;
    public bool UseLegacyPhysics = true;
    /// <summary>
    /// These values are only used when the field is missing from the JSON file. For values stored
    /// in the file, JsonUtility overwrites them.
    /// </summary>
    public int Live2DPhysicsFPS = 3;
    public int PhysicsStrength = 50;
    public int DraggingPhysicsStrength = 10;
    public int WindStrength;
}

[Serializable]
public class SavedModelPosition
{
    public Vector3 Position = new Vector3(0, 0, 0);
    public Quaternion Rotation = Quaternion.identity;
    public Vector3 Scale = new Vector3(1, 1, 1);
}

[Serializable]
public class ModelPositionMovement
{
    public bool Use = true;
    public int X = 6;
    public int Y = 8;
    public int Z = 11;
    public int SmoothingX = 10;
    public int SmoothingY = 10;
    public int SmoothingZ = 10;
}

[Serializable]
public class FileReferences
{
    public string Icon;
    public string Model;
    /// <summary>
    /// Empty string rather than null, so a model without an idle animation has a value that can be
    /// compared.
    /// </summary>
    public string IdleAnimation = String.Empty;
    /// <summary>
    /// Animation to loop when the tracker doesn't detect any person (e.g. tracking issue or empty chair).
    /// </summary>
    public string IdleAnimationWhenTrackingLost = String.Empty;
}

[Serializable]
public class HotkeyEntry
{
    public string HotkeyID;

    public string Name;
    public string Action;
    public string File;
    public string Folder;
    public bool AutoCreated;
    public ModelPosition Position;
    public ScreenColorOverlaySetting ColorOverlay;

    public ColorScreenMultiplySetting ColorScreenMultiplyPreset;

    public GestureDetectionSettings HandGestureSettings;

    public LoadModelSettings LoadModelSettings;
    public TwitchTriggers TwitchTriggers;
    public Triggers Triggers;
    public HotkeySoundSettings SoundConfig;

    /// <summary>
    /// False = Like expression. True = Active until key is pressed again.
    /// </summary>
    public bool IsGlobal = true;
    /// <summary>
    /// If IsGlobal is false, sets whether this is pressed by default.
    /// </summary>
    public bool IsActive = true;
    public bool Minimized;
    public bool StopsOnLastFrame;
    public bool DeactivateAfterKeyUp;

    /// <summary>
    /// Only used for Item (or multi) hotkeys. Determines whether to load just one random item instead of all of them.
    /// </summary>
    public bool OnlyLoadOneRandomItem;

    public bool DeactivateAfterSeconds;
    public float DeactivateAfterSecondsAmount = 10;
    public float FadeSecondsAmount = 0.5f;
    public Color OnScreenHotkeyColor = Color.white;

    [NonSerialized]
    public Guid SoundSourceUUID = Guid.NewGuid();

    /// <summary>
    /// In case hotkey was saved with old way, will load modern version upon loading model.
    /// </summary>
    [NonSerialized]
    public Hotkey Hotkey;
    [NonSerialized]
    public VTubeStudioModel Model;

    /// <summary>
    /// To prevent TriggeredByItemUI to bubble into TriggeredByItem.
    /// </summary>
    [NonSerialized]
    public bool TriggeredByItemAction;

    [NonSerialized]
    public bool ForLive2DItem;
}

[Serializable]
public class TwitchTriggers
{
    public bool Active;

    public bool CooldownActive;

    /// <summary>
    /// Allow to reset this hotkey to it's initial expression status after X seconds.
    /// </summary>
    public bool ResetActive;

    public bool HideModelResetDialog;

    /// <summary>
    /// The default cooldown comes from the shared trigger defaults, so it stays in step with that
    /// configuration.
    /// </summary>
    public float CooldownSeconds = TwitchHotkeyTriggerConfig.TwitchTriggerDefaults.MIN_MAX_DEFAULT_COOLDOWN.Default;

    #region Triggers
    public bool Active_GiftSubTrigger;
    public bool Active_BitTrigger;

    public bool Active_RedeemTrigger;

    public bool Active_PowerUpTrigger;

    public bool Active_TextCommandTrigger;
    public bool Active_SubTrigger;

    public bool Active_FollowTrigger;
    public bool AllowRepeatedFollow;
    public bool Active_RaidTrigger;

    public bool Active_ShoutoutTrigger;
    public bool Active_AdbreakTrigger;

    public string Trigger_TextCommandTrigger = String.Empty;

    public bool UseTextTriggerUserTypeRestriction;
    public TwitchTriggerRestriction RestrictTextTriggerTo = new TwitchTriggerRestriction();

    public string Trigger_Redeem_Name = String.Empty;
    public string Trigger_Redeem_ID = String.Empty;

    public string Trigger_PowerUp_Name = String.Empty;
    public string Trigger_PowerUp_ID = String.Empty;

    /// <summary>
    /// These are the default ranges: gift subs from 1 to 100, and bits from 100 to 3000.
    /// </summary>
    public MinMaxValues Trigger_GiftSubTrigger = new MinMaxValues(1, 100);
    public MinMaxValues Trigger_BitTrigger = new MinMaxValues(100, 3000);
    #endregion
}
