/*
 * Declares enums for tracking relay state, visemes, tracker toggles, lost-tracking behaviour,
 * parameter availability, and webcam format, quality and type.
 */
using System;

internal enum RelayState
{
    Disconnected,
    USBReceiver,
    Receiver,
    Upstream,
    Downstream,
    EndInstance
}

public enum RestrictedViseme
{
    None,
    silence,
    mouthClosed,
    openLarge,
    eyesPartiallyClosed,
    eyesThinPouting,
    eyesOpenWide,
    eyesOpenSlightly
}

public enum TrackerToggleType
{
    ToggleWebcam,
    ToggleWiFi,
    ToggleUSB
}

public enum TrackingLostBehaviour
{
    StayAtPoseUntilFaceFoundAgain,
    GoBackToDefaultPose
}

public enum TrackingParameterAvailability
{
    All,
    iOSOnly,
    WebcamOnly,
    iOSAndWebcam,
    iOSAndAndroid,
    iOSAndroidRTX,
    DesktopOnly,
    WindowsOnly,
    RequiresMocopi,
    RequiresController,
    None
}

[Serializable]
public enum WebcamFormat
{
    Any = 0,
    Unknown = 1,
    ARGB = 100,
    XRGB = 101,
    I420 = 200,
    NV12 = 201,
    YV12 = 202,
    Y800 = 203,
    YVYU = 300,
    YUY2 = 301,
    UYVY = 302,
    HDYC = 303,
    MJPEG = 400,
    H264 = 401
}

/// <summary>
/// Numbers don't follow the level names: Level_1 is -3, Level_2 is -2, Level_0 is -1, and Level_3
/// to Level_8 are 2 to 7, so comparing underlying values doesn't match level order, and the default
/// 0 is no named level.
/// </summary>
public enum WebcamTrackingQuality
{
    Level_0 = -1,
    Level_1 = -3,
    Level_2 = -2,
    Level_3 = 2,
    Level_4 = 3,
    Level_5 = 4,
    Level_6 = 5,
    Level_7 = 6,
    Level_8 = 7
}

/// <summary>
/// default(WebcamType) is 0, which is DirectShow, not Unknown.
/// </summary>
[Serializable]
public enum WebcamType
{
    Unknown = -1,
    DirectShow = 0,
    Blackmagic = 1
}
