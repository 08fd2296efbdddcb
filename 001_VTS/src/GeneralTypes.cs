/*
 * Declares shared value types: mouse button indices, a mouse position pair, and many small enums
 * for priorities, load results, sound playback, time zones, UI state and similar choices. None of
 * these types holds logic; ValueFader is an interface whose one parameterless Update method each
 * implementer supplies. Enums without explicit values are numbered from 0 in declaration order, so
 * inserting a member in the middle shifts every later value and changes the meaning of any number
 * already stored.
 */
using System;

/// <summary>
/// Values are const, so each number is copied into calling code at compile time, and callers must
/// be rebuilt to see a changed value.
/// </summary>
public static class MouseConstants
{
    public const int LEFT_MOUSE_BUTTON = 0;
    public const int RIGHT_MOUSE_BUTTON = 1;
    public const int MIDDLE_MOUSE_BUTTON = 2;
}

public struct MousePosition
{
    public float mouseX;
    public float mouseY;
}

/// <summary>
/// Each member has an explicit value from 0 to 4, so reordering the lines keeps every number fixed.
/// </summary>
public enum ParameterPriority
{
    Default = 0,
    Idle = 1,
    Tracking = 2,
    Expression = 3,
    Animation = 4
}

public enum PostProcessingPresetLoadResult
{
    Loaded,
    UnloadedBecausePresetWasOff,
    FailedToLoadFileSoUnloaded
}

public enum QuickSelectResult
{
    Yes,
    No,
    Timeout,
    Canceled
}

/// <summary>
/// Serializable enums are stored as their integer values, so new members belong at the end; adding
/// one before ImageGIF would shift ImageGIF and every entry after it by one.
/// </summary>
[Serializable]
public enum SelfDownloadingImagePreloadDatabaseEntryID
{
    Folder,
    JSONVTSModel,
    Live2DMOC3Runtime,
    Live2DMOC3RuntimeVTS,
    Live2DCMO3,
    Live2DCAN3,
    ImagePNGVTSTextureMap,
    ImagePNGVTS,
    ImagePNG,
    ImageJPG,
    JSONModel3,
    JSONPhysics,
    JSONUserData,
    JSONCDI3,
    JSONMotion3,
    JSONExp3,
    JSONGeneral,
    JSONGeneralOther,
    TextGeneral,
    Photoshop,
    ClipStudio,
    Sai,
    PDF,
    ArchiveZipRar7zEtc,
    FileGeneral,
    ImageGIF,
    Spout2Icon,
    SoundFile,
    Icon_File_Clip,
    Icon_File_Compressed,
    Icon_File_ImageLossy,
    Icon_File_ImageAnimatedLossy,
    Icon_File_ImagePSD,
    Icon_File_ImageSAI,
    Icon_File_PDF,
    Icon_File_IconVTubeCMO,
    Icon_File_IconVTubeCAN,
    Icon_File_IconVTubeMOC,
    Icon_File_Text,
    Icon_File_VTubeModelConfigFile,
    Icon_File_Live2DSettingsModel,
    Icon_File_Live2DSettingsPhysics,
    Icon_File_Live2DSettingsUserData,
    Icon_File_Live2DSettingsDisplayInfo,
    Icon_File_Live2DSettingsExpression,
    Icon_File_Live2DSettingsExpressionMotion,
    Icon_File_Live2DOtherJson,
    Image_Inset_Thumbnail,
    FileImage_PNG,
    Audio,
    File_FaceFilterAI,
    File_PmxModel,
    File_VrmModel,
    Video
}

public enum SelfDownloadingImageScaling
{
    KeepUnchanged,
    ScaleDownAccordingToResolution
}

public enum SetResolutionType
{
    X,
    Y,
    Both
}

public enum SliderType
{
    Unset,
    Symmetrical,
    StartingFromZero
}

[Serializable]
public enum SoundPlaybackStarter
{
    System,
    Model,
    Item,
    None
}

/// <summary>
/// The byte backing limits values to 0 through 255; the four members use 0 to 3.
/// </summary>
public enum SoundPlaybackType : byte
{
    Preview,
    FromHotkey,
    ForceHotkey,
    FromVNet
}

public enum TimeZoneName
{
    EasternStandardTime,
    PacificStandardTime,
    CentralEuropeanStandardTime,
    IndiaStandardTime,
    MountainStandardTime,
    ChinaStandardTime,
    EasternEuropeanStandardTime,
    AustraliaSydney,
    JapanStandardTime,
    NewfoundlandStandardTime
}

public enum UIFolderFilterType
{
    Hotkeys,
    ModelConfigItems
}

public enum UIStatus
{
    Off,
    Failed,
    Pending,
    Success
}

public interface ValueFader
{
    void Update();
}

public enum VolumeType
{
    VolumeVTS,
    VolumeSendToOBS
}

[Serializable]
public enum WebpConversionState
{
    NotAWebp,
    ConvertedFailed,
    ConvertedSuccess
}

public enum WrapDirection
{
    None,
    MinToMax,
    MaxToMin,
    Either
}

public enum YesNoResult
{
    Yes,
    No
}
