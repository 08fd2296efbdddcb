using UnityEngine;
using System;

/// <summary>
/// Responsible for holding the LAYER IDs,
///     ConfigItemList object that is initialized in concrete classes derived from this mono behaviour.
///     Handles the static references assigned in the parent.
///     
/// Also responsible for holding the references to the static classes like PostProcessingController that are called within the derived concrete classes.
/// </summary>
public class EffectControllerMonoBehaviour : MonoBehaviour
{
    protected static EffectProviderController effects = null;
    protected static MultiSelectionWindow multiSelectionWindow = null;
    protected static PostProcessingController postProcessingController = null;
    protected ConfigItemList Config;

    /// <summary>
    /// 
    /// Layer IDs are inititialized in Initialize. (Have to be created in Unity Editor.)
    /// 
    /// </summary>
    #region Layer ID
    public static int LAYER_FRONT_ID { get; private set; }
    public static int LAYER_BACK_ID { get; private set; }
    #endregion

    #region Microphone Clean Up
    public static float MicVolumeRaw = 0f;
    public static float MicVolumeSmooth = 0f;
    #endregion

    public static void Initialize()
    {
        // NameToID returns 0 for a layer that does not exist, so a missing layer silently falls
        // back to the default layer.
        LAYER_FRONT_ID = SortingLayer.NameToID("Effect_Particles_Front");
        LAYER_BACK_ID = SortingLayer.NameToID("Effect_Particles_Back");

        #region string message
        // The prefix is built only once; L.GetString must be usable before the first call to
        // Initialize.
        if (filePrefix == null)
        {
            filePrefix = "     " + L.GetString("g_e_file") + " "; // from [Effect]
        }
        #endregion

        // Each instance is fetched only while still null, so repeated Initialize calls are cheap
        // and keep the first instance.
        if (postProcessingController == null)
        {
            postProcessingController = SingletonMonoBehaviour<PostProcessingController>.Instance();
        }

        if (effects == null)
        {
            effects = SingletonMonoBehaviour<EffectProviderController>.Instance();
        }

        if (multiSelectionWindow == null)
        {
            multiSelectionWindow = MultiSelectionWindow.GetInstance();
        }
    }

    /// <summary>
    /// Sets the current microphone volume values
    /// </summary>
    /// <param name="volumeRaw"></param>
    /// <param name="volumeSmoothed"></param>
    public static void SetCurrentMicValues(float volumeRaw, float volumeSmoothed)
    {
        MicVolumeRaw = volumeRaw;
        MicVolumeSmooth = volumeSmoothed;
    }

    #region string message
    private static string filePrefix = null;

    /// <summary>
    /// Returns an empty string for null or empty input; before Initialize, filePrefix is null and
    /// concatenation treats it as empty.
    /// </summary>
    public static Func<string,string> EM = stringToEmph => (stringToEmph != null && stringToEmph.Length > 0)? (filePrefix + stringToEmph.GetInQuotes().GetInColor(Colors.Color.EffectFileNameEmph)) : string.Empty;
    #endregion
}
