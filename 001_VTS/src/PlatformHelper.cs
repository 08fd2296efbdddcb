using UnityEngine;

/// <summary>
/// What the running build is and which features it offers. Decided by the build target; this is
/// the Windows desktop player build.
/// </summary>
public static class PlatformHelper
{
    /// <summary>
    /// Set only in development to make the build act as another platform; null in a release build.
    /// </summary>
    public static RuntimePlatform? EmulatePlatform = null;

#if UNITY_STANDALONE_WIN
    public static bool IsWindows => true;
#else
    public static bool IsWindows => false;
#endif
    public static bool IsMac => false;
    public static bool IsAndroid => false;
    public static bool IsIphone => false;
    public static bool IsSmartphone => IsAndroid || IsIphone;
    public static bool IsDesktop => IsWindows || IsMac;

    public static bool IsMacWithARM => false;
    public static bool MacSupportsAVX => IsMac;
    public static bool IsMacOSWithClickIssue => false;
    public static string armMacCheckResult = "not a Mac";
    public static string supportedInstructionsMacOS = "not a Mac";

    public static bool SupportsSteam => IsDesktop;
    public static bool SupportsTwitch => true;
    public static bool SupportsSound => true;
    public static bool SupportsPostProcessing => IsDesktop;
    public static bool SupportsWebItems => IsDesktop;
    public static bool SupportsControllerInput => IsDesktop;
    public static bool SupportsLive2DEditorAPI => IsDesktop;
    public static bool SupportsTooltips => IsDesktop;
    public static bool SupportsMocopi => IsDesktop;

    /// <summary>
    /// The NVIDIA tracker needs an RTX card on Windows; the Logger sets this from the GPU at startup.
    /// </summary>
    public static bool SupportsRTX { get; set; }

    public static bool HasNotch()
    {
        return false;
    }

    public static string ARFrameworkName()
    {
        return IsIphone ? "ARKit" : "ARCore";
    }

    public static bool PlayingAndInEditor()
    {
        return Application.isPlaying && Application.isEditor;
    }
}
