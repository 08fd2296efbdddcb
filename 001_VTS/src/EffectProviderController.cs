using UnityEngine;
using Kino;
using BeautifyEffect;
using System.Runtime.CompilerServices;

/// <summary>
///  Class to switch the effect components on or off and to set their strength.
/// 
///  Invoked by the effects with their strength value.
/// </summary>
public class EffectProviderController : SingletonMonoBehaviour<EffectProviderController>
{
    // ### Reference ###
    public DigitalGlitch GlitchEffectDigital;
    public AnalogGlitch GlitchEffectAnalog;
    public Beautify Beautify;
    public RainEffect Rain;
    public SnowEffect Snow;
    public Motion MotionBlur;
    public OpticalFlow.OpticalFlow OpticalFlowCalculator;
    public Kino.Datamosh Mosh;
    public UPPS UnityPostProcessingStack;
    public Live2DExplode ExplodeModel;

    /// <summary>
    /// These flags are static, so every instance shares them, and each flag stands for one effect
    /// type using the same component.
    /// </summary>
    private static bool beautify_Used1 = false;
    private static bool beautify_Used2 = false;

    private static bool unityPostProcessing_Used1 = false;
    private static bool unityPostProcessing_Used2 = false;
    private static bool unityPostProcessing_Used3 = false;
    private static bool unityPostProcessing_Used4 = false;
    private static bool unityPostProcessing_Used5 = false;
    private static bool unityPostProcessing_Used6 = false;
    private static bool unityPostProcessing_Used7 = false;

    private static bool datamoshUsed1 = false;

    [MethodImpl(MethodImplOptions.AggressiveInlining)] // used for performance reasons 
    private static bool isOn(float weight)
    {
        return weight > 0f;
    }
    private void Awake()
    {
        SingletonMonoBehaviour<EffectProviderController>.InitializeSingleton(this);
    }

    private void Start()
    {
       
    }

    public void UsingEffect_DigitalGlitch(float weight)
    {
        bool on = isOn(weight);

        GlitchEffectDigital.enabled = on;
    }

    public void UsingEffect_AnalogGlitch(float weight)
    {
        bool on = isOn(weight);

        GlitchEffectAnalog.enabled = on;
    }

    public void UsingEffect_Rain(float strength)
    {
        Rain.UpdateStrength(strength);
    }

    public void UsingEffect_Snow(float strength)
    {
        Snow.UpdateStrength(strength);
    }

    /// <summary>
    /// Enables/Toggles Unity Post Processing Effects (pixelation, lens distortion, grain, chromatic aberration, vignette, outline, color grading)
    /// </summary>
    /// <param name="weight">the `strength' of the effect - cannot be more than 1 cannot be less than 0</param>
    public void UsingEffect_UnityPostProcessing(float weight, System.Type type)
    {
        bool on = isOn(weight);

        if (type != null)
        {
            if (type == typeof(Effect_Pixelation))
            {
                unityPostProcessing_Used1 = on;
            }
            else if (type == typeof(Effect_LensDistortion))
            {
                unityPostProcessing_Used2 = on;
            }
            else if (type == typeof(Effect_Grain))
            {
                unityPostProcessing_Used3 = on;
            }
            else if (type == typeof(Effect_ChromaticAberration))
            {
                unityPostProcessing_Used4 = on;
            }
            else if (type == typeof(Effect_Vignette))
            {
                unityPostProcessing_Used5 = on;
            }
            else if (type == typeof(Effect_Outline))
            {
                unityPostProcessing_Used6 = on;
            }
            else if (type == typeof(Effect_ColorGrading))
            {
                unityPostProcessing_Used7 = on;
            }
        }

        // The stack stays active while at least one of its effects has weight, so turning one off
        // does not cut off the others.
        bool isEffectInUse = unityPostProcessing_Used1 || unityPostProcessing_Used2 ||
            unityPostProcessing_Used3 || unityPostProcessing_Used4 ||
            unityPostProcessing_Used5 || unityPostProcessing_Used6 ||
            unityPostProcessing_Used7 ;

        UnityPostProcessingStack.SetUnityPostProcessingActive(isEffectInUse);
    }

    /// <summary>
    /// Enables/Toggles Beautify Effects atm only bloom and blur effects
    /// </summary>
    /// <param name="weight">the `strength' of the effect - cannot be more than 1 cannot be less than 0</param>
    public void UsingEffect_Beautify(float weight, System.Type type)
    {
        bool on = isOn(weight);


        if (type != null)
        {
            if (type == typeof(Effect_Bloom))
            {
                beautify_Used1 = on;
            }
            else if (type == typeof(Effect_BlurEffects))
            {
                beautify_Used2 = on;
            }
        }

        bool isEffectInUse = beautify_Used1 || beautify_Used2;

        // Setting enabled only on a change avoids repeated OnEnable and OnDisable calls on the
        // component.
        if (Beautify.enabled != isEffectInUse)
        {
            Beautify.enabled = isEffectInUse;
        }
    }

    public void UsingEffect_DataMosh(float weight, System.Type type)
    {
        bool on = isOn(weight);

        if (type != null)
        {
            if (type == typeof(Effect_Datamosh))
            {
                datamoshUsed1 = on;
            }
        }

        bool isEffectInUse = datamoshUsed1;
        // Optical flow and datamosh are always switched together, so datamosh never runs without
        // its flow input.
        if (OpticalFlowCalculator.enabled != isEffectInUse)
        {
            OpticalFlowCalculator.enabled = isEffectInUse;
        }
        if (Mosh.enabled != isEffectInUse)
        {
            Mosh.enabled = isEffectInUse;
        }
    }

    /// <summary>
    ///  Sets the weight (Strength) of the Unity Post Processing volume, clamped between 0 and 1
    /// </summary>
    /// <param name="weight">the `strength' of the effect - cannot be more than 1 cannot be less than 0</param>
    public void Weight_UnityPostProcessing(float weight)
    {
        UnityPostProcessingStack.PostProcessingVolume.weight = MathExtensions.Clamp01(weight);
    }

    /// <summary>
    /// Toggles Motion Blur Effects OFF / Sets the frame blending of the effect based on weight
    /// </summary>
    /// <param name="weight">the `strength' of the effect - cannot be more than 1 cannot be less than 0</param>
    public void UsingEffect_MotionBlur(float weight)
    {
        bool on = isOn(weight);

        MotionBlur.enabled = on;
        // frameBlending receives the raw weight, without clamping.
        MotionBlur.frameBlending = weight;
    }
}
