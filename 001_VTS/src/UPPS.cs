/*
 * Finds selected parameters of the post-processing effects in a volume's profile and stores them
 * in static fields, so other code can read and change them directly. On Awake, perpareEffectList
 * walks every effect in the profile and reads each public field by reflection. It sorts each field
 * by the value type of its ParameterOverride. The gotParam overload for that type then compares
 * the effect's class name and the field name against fixed strings and stores any match. Statics
 * with no match keep their previous value, null at start, so readers have to check for null.
 * SetUnityPostProcessingActive switches the volume and its layer on or off together.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class UPPS : SingletonMonoBehaviour<UPPS> {
    /// <summary>
    /// Both must be assigned before Awake: perpareEffectList reads this volume's profile there, and
    /// SetUnityPostProcessingActive toggles both.
    /// </summary>
    public PostProcessVolume PostProcessingVolume;
    public PostProcessLayer PostProcessingLayer;

    private const string LOG_TAG = "[UPPS]";
    /// <summary>
    /// Turns on the per-field log in perpareEffectList, and Awake clears it when not running in the
    /// editor.
    /// </summary>
    static bool DO_SETUP_LOGGING_IN_EDITOR = false;

    //
    // This code accesses internal values within the post-processing backage and assigns them to easy-access values
    //

    //GBCamera
    public static PostProcessEffectSettings Post_GBCamera = null;
    /// <summary>
    /// Each ParameterOverride static holds the object found in the effect's field, so changing its
    /// value changes the object that effect holds.
    /// </summary>
    public static ParameterOverride<float> Post_GBCamera_Fade = null;
    public static ParameterOverride<float> Post_GBCamera_ResolutionX = null;
    public static ParameterOverride<float> Post_GBCamera_ResolutionY = null;
    /// <summary>
    /// C1 to C8 are filled from fields named _C1 to _C8 on the effect class GBCameraSettings.
    /// </summary>
    public static ParameterOverride<Color> Post_GBCamera_C1 = null;
    public static ParameterOverride<Color> Post_GBCamera_C2 = null;
    public static ParameterOverride<Color> Post_GBCamera_C3 = null;
    public static ParameterOverride<Color> Post_GBCamera_C4 = null;
    public static ParameterOverride<Color> Post_GBCamera_C5 = null;
    public static ParameterOverride<Color> Post_GBCamera_C6 = null;
    public static ParameterOverride<Color> Post_GBCamera_C7 = null;
    public static ParameterOverride<Color> Post_GBCamera_C8 = null;

    //Lens Distortion
    public static PostProcessEffectSettings Post_LensDistortion = null;
    public static ParameterOverride<float> Post_LensDistortion_Intensity = null;
    /// <summary>
    /// MultX and MultY are filled from fields named intensityX and intensityY.
    /// </summary>
    public static ParameterOverride<float> Post_LensDistortion_MultX = null;
    public static ParameterOverride<float> Post_LensDistortion_MultY = null;
    public static ParameterOverride<float> Post_LensDistortion_CenterX = null;
    public static ParameterOverride<float> Post_LensDistortion_CenterY = null;
    public static ParameterOverride<float> Post_LensDistortion_Scale = null;

    //Grain
    public static PostProcessEffectSettings Post_Grain = null;
    public static ParameterOverride<float> Post_Grain_Intensity = null;
    public static ParameterOverride<float> Post_Grain_Size = null;
    /// <summary>
    /// Filled from the field lumContrib.
    /// </summary>
    public static ParameterOverride<float> Post_Grain_Luminosity = null;
    public static ParameterOverride<bool> Post_Grain_Colored = null;

    //Chromatic Abberation
    public static PostProcessEffectSettings Post_ChromaticAberration = null;
    public static ParameterOverride<float> Post_ChromaticAberration_Intensity = null;
    public static ParameterOverride<bool> Post_ChromaticAberration_FastMode = null;

    //Vignette
    public static PostProcessEffectSettings Post_Vignette = null;
    public static ParameterOverride<float> Post_Vignette_Intensity = null;
    public static ParameterOverride<float> Post_Vignette_Smoothness = null;
    public static ParameterOverride<Color> Post_Vignette_Color = null;
    public static ParameterOverride<Vector2> Post_Vignette_Center = null;
    public static ParameterOverride<float> Post_Vignette_Roundness = null;
    /// <summary>
    /// Filled from the bool field named rounded.
    /// </summary>
    public static ParameterOverride<bool> Post_Vignette_Circle = null;

    //Recolor
    public static PostProcessEffectSettings Post_Recolor = null;
    public static ParameterOverride<Color> Post_Recolor_EdgeColor = null;
    public static ParameterOverride<float> Post_Recolor_EdgeThreshold = null;
    public static ParameterOverride<float> Post_Recolor_EdgeContrast = null;

    //Sharpen
    public static PostProcessEffectSettings Post_Sharpen = null;
    public static ParameterOverride<float> Post_Sharpen_Strength = null;

    //ColorGrading
    public static PostProcessEffectSettings Post_ColorGrading = null;
    public static ParameterOverride<float> Post_ColorGrading_HueShift = null;
    public static ParameterOverride<float> Post_ColorGrading_Saturation = null;
    public static ParameterOverride<float> Post_ColorGrading_Brightness = null;
    public static ParameterOverride<float> Post_ColorGrading_Contrast = null;
    public static ParameterOverride<Color> Post_ColorGrading_ColorFilter = null;
    /// <summary>
    /// Temperature and Tint are filled from fields named temperature and tint.
    /// </summary>
    public static ParameterOverride<float> Post_ColorGrading_WhiteBalance_Temperature = null;
    public static ParameterOverride<float> Post_ColorGrading_WhiteBalance_Tint = null;

    //Invert
    public static PostProcessEffectSettings Post_Invert = null;
    public static ParameterOverride<float> Post_Invert_Strength = null;



    void Awake() {
        // Settled before perpareEffectList runs, so the logging decision already holds for every
        // field it visits.
        if (DO_SETUP_LOGGING_IN_EDITOR && !Application.isEditor) {
            DO_SETUP_LOGGING_IN_EDITOR = false; //we don't need to do these logs when not in the editor
        }
        // The statics are filled before the base singleton setup below.
        perpareEffectList();

        //Base singleton awake
        InitializeSingleton(this);
    }


    //used by the SCPE hook to deactivate the unity based post-processing volume if we're using SCPE
    public void SetUnityPostProcessingActive(bool setActive) {
        // Volume and layer are switched together, so one is never left on without the other by
        // this call.
        PostProcessingVolume.enabled = setActive;
        PostProcessingLayer.enabled = setActive;
    }



    /// <summary>
    /// Returns false if either object is null or either name is null or empty. Callers then skip
    /// gotParam, which lets each overload use the names without further checks.
    /// </summary>
    bool paramValid(ParameterOverride param, PostProcessEffectSettings setting, string settingName, string paramName) {
        return param != null && setting != null && settingName != null && settingName.Length > 0 && paramName != null && paramName.Length > 0;
    }
    void perpareEffectList() {
        // Accessing the profile here is why PostProcessingVolume and its profile have to be set
        // before Awake.
        List<PostProcessEffectSettings> effects = PostProcessingVolume.profile.settings;

        // Each type is tested with IsAssignableFrom, so parameter classes derived from
        // ParameterOverride of that value type also match.
        Type typeF = typeof(ParameterOverride<float>);
        Type typeB = typeof(ParameterOverride<bool>);
        Type typeC = typeof(ParameterOverride<Color>);
        Type typeI = typeof(ParameterOverride<int>);
        Type typeG = typeof(ParameterOverride<Gradient>);
        Type typeT = typeof(ParameterOverride<Texture>);
        Type typeV2 = typeof(ParameterOverride<Vector2>);
        Type typeV3 = typeof(ParameterOverride<Vector3>);
        Type typeV4 = typeof(ParameterOverride<Vector4>);

        //for each effect
        foreach (PostProcessEffectSettings effect in effects) {
            // Type.Name gives the class name without its namespace, for example Vignette or
            // GBCameraSettings, and the gotParam overloads compare against that name.
            string typeString = effect.GetType().UnderlyingSystemType.Name;

            //get every field on the effect settings
            FieldInfo[] fields = effect.GetType().UnderlyingSystemType.GetFields();
            // GetFields with no arguments returns public fields only, so non-public fields of an
            // effect are never examined.
            foreach (FieldInfo field in fields) {
                //0 get the class type of each FloatParameter
                Type baseType = field.GetValue(effect).GetType();

                //Contains the target field
                string var;
                // Used only for the setup log below.
                string varType;

                //1 test if the variable is a FloatParameter (or derived)
                if (typeF.IsAssignableFrom(baseType)) {
                    // Float is tested first, and the chain stops at the first type that matches,
                    // so each field reaches at most one gotParam call.
                    ParameterOverride<float> param = (ParameterOverride<float>)field.GetValue(effect);
                    var = field.Name;
                    varType = "float";
                    if (paramValid(param, effect, typeString, var)) {
                        // The compile-time type of param selects the float overload of gotParam.
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeC.IsAssignableFrom(baseType)) {
                    ParameterOverride<Color> param = (ParameterOverride<Color>)field.GetValue(effect);
                    var = field.Name;
                    varType = "color";
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeB.IsAssignableFrom(baseType)) {
                    // Example: Vignette's rounded field lands here, passes paramValid, and the
                    // bool overload stores it in Post_Vignette_Circle.
                    ParameterOverride<bool> param = (ParameterOverride<bool>)field.GetValue(effect);
                    var = field.Name;
                    varType = "bool";
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeI.IsAssignableFrom(baseType)) {
                    // The int, gradient, texture, Vector3 and Vector4 overloads have empty bodies,
                    // so these branches change nothing beyond the log.
                    ParameterOverride<int> param = (ParameterOverride<int>)field.GetValue(effect);
                    var = field.Name;
                    varType = "int";
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeG.IsAssignableFrom(baseType)) {
                    ParameterOverride<Gradient> param = (ParameterOverride<Gradient>)field.GetValue(effect);
                    var = field.Name;
                    varType = "gradient"; 
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeT.IsAssignableFrom(baseType)) {
                    ParameterOverride<Texture> param = (ParameterOverride<Texture>)field.GetValue(effect);
                    var = field.Name;
                    varType = "texture";
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeV2.IsAssignableFrom(baseType)) {
                    // The Vector2 overload only picks up Vignette's center.
                    ParameterOverride<Vector2> param = (ParameterOverride<Vector2>)field.GetValue(effect);
                    var = field.Name;
                    varType = "vector2"; 
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeV3.IsAssignableFrom(baseType)) {
                    ParameterOverride<Vector3> param = (ParameterOverride<Vector3>)field.GetValue(effect);
                    var = field.Name;
                    varType = "vector3"; 
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                }
                else if (typeV4.IsAssignableFrom(baseType)) {
                    ParameterOverride<Vector4> param = (ParameterOverride<Vector4>)field.GetValue(effect);
                    var = field.Name;
                    varType = "vector4";
                    if (paramValid(param, effect, typeString, var)) {
                        gotParam(effect, typeString, param, var);
                    }
                } else {
                    // Fields whose value is none of these parameter types, such as plain bool
                    // fields, are only named in the log.
                    var = field.Name;
                    varType = "unknown";
                }

                if (DO_SETUP_LOGGING_IN_EDITOR) {
                    // Logs the effect class, the field name, the type label and the runtime type
                    // of the field's value.
                    Debug.Log(String.Format("{0} {1}: {2} ({3}) ({4})", LOG_TAG, typeString, var, varType, baseType));
                }
            }
        }
    }

    //
    // START CODE GENERATION
    //
    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<int> param, string paramName) {
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Gradient> param, string paramName) {
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Texture> param, string paramName) {
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Vector2> param, string paramName) {
        // The effect reference is stored whenever the class name matches, even if the field name
        // matches nothing below.
        if (settingName.EQ("Vignette")) {
            Post_Vignette = setting;
            if (paramName.EQ("center")) {
                Post_Vignette_Center = param;
            }
        }
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Vector3> param, string paramName) {
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Vector4> param, string paramName) {
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<bool> param, string paramName) {
        // Separate if blocks test the same class name against each effect in turn; each block sets
        // its effect static before checking the field name.
        if (settingName.EQ("Grain")) {
            Post_Grain = setting;
            if (paramName.EQ("colored")) {
                Post_Grain_Colored = param;
            }
        }
        // fastMode is the only bool picked up from ChromaticAberration.
        if (settingName.EQ("ChromaticAberration")) {
            Post_ChromaticAberration = setting;
            if (paramName.EQ("fastMode")) {
                Post_ChromaticAberration_FastMode = param;
            }
        }
        // Vignette's bool field rounded feeds Post_Vignette_Circle.
        if (settingName.EQ("Vignette")) {
            Post_Vignette = setting;
            if (paramName.EQ("rounded")) {
                Post_Vignette_Circle = param;
            }
        }
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<Color> param, string paramName) {
        // Any other color field of GBCameraSettings still sets Post_GBCamera, but nothing else.
        if (settingName.EQ("GBCameraSettings")) {
            Post_GBCamera = setting;
            //inner colors changes
            if (paramName.EQ("_C1")) {
                Post_GBCamera_C1 = param;
            } else if (paramName.EQ("_C2")) {
                Post_GBCamera_C2 = param;
            } else if (paramName.EQ("_C3")) {
                Post_GBCamera_C3 = param;
            } else if (paramName.EQ("_C4")) {
                Post_GBCamera_C4 = param;
            } else if (paramName.EQ("_C5")) {
                Post_GBCamera_C5 = param;
            } else if (paramName.EQ("_C6")) {
                Post_GBCamera_C6 = param;
            } else if (paramName.EQ("_C7")) {
                Post_GBCamera_C7 = param;
            } else if (paramName.EQ("_C8")) {
                Post_GBCamera_C8 = param;
            }
        }
        // Only the field named color is stored for Vignette.
        if (settingName.EQ("Vignette")) {
            Post_Vignette = setting;
            if (paramName.EQ("color")) {
                Post_Vignette_Color = param;
            }
        }
        // Only edgeColor is stored for Recolor; its float fields are handled in the float
        // overload.
        if (settingName.EQ("Recolor")) {
            Post_Recolor = setting;
            if (paramName.EQ("edgeColor")) {
                Post_Recolor_EdgeColor = param;
            }
        }
        // colorFilter is the only color picked up from ColorGrading.
        if (settingName.EQ("ColorGrading")) {
            Post_ColorGrading = setting;
            if (paramName.EQ("colorFilter")) {
                Post_ColorGrading_ColorFilter = param;
            }
        }
    }

    //note: all calls to this must be paramValid-ated
    void gotParam(PostProcessEffectSettings setting, string settingName, ParameterOverride<float> param, string paramName) {
        // The float fields _Fade, _ResX and _ResY of GBCameraSettings map to Fade, ResolutionX and
        // ResolutionY.
        if (settingName.EQ("GBCameraSettings")) {
            Post_GBCamera = setting;
            //other settings
            if (paramName.EQ("_Fade")) {
                Post_GBCamera_Fade = param;
            } else if (paramName.EQ("_ResX")) {
                Post_GBCamera_ResolutionX = param;
            } else if (paramName.EQ("_ResY")) {
                Post_GBCamera_ResolutionY = param;
            }
        }
        // Example: LensDistortion's intensityX lands in Post_LensDistortion_MultX, while its plain
        // intensity field goes to Post_LensDistortion_Intensity.
        if (settingName.EQ("LensDistortion")) {
            Post_LensDistortion = setting;
            if (paramName.EQ("intensity")) {
                Post_LensDistortion_Intensity = param;
            } else if (paramName.EQ("intensityX")) {
                Post_LensDistortion_MultX = param;
            } else if (paramName.EQ("intensityY")) {
                Post_LensDistortion_MultY = param;
            } else if (paramName.EQ("centerX")) {
                Post_LensDistortion_CenterX = param;
            } else if (paramName.EQ("centerY")) {
                Post_LensDistortion_CenterY = param;
            } else if (paramName.EQ("scale")) {
                Post_LensDistortion_Scale = param;
            }
        }
        // Grain, ChromaticAberration and Vignette also have fields named intensity, so the
        // class-name test is what keeps them apart.
        if (settingName.EQ("Grain")) {
            Post_Grain = setting;
            if (paramName.EQ("intensity")) {
                Post_Grain_Intensity = param;
            } else if (paramName.EQ("size")) {
                Post_Grain_Size = param;
            } else if (paramName.EQ("lumContrib")) {
                Post_Grain_Luminosity = param;
            }
        }
        if (settingName.EQ("ChromaticAberration")) {
            Post_ChromaticAberration = setting;
            if (paramName.EQ("intensity")) {
                Post_ChromaticAberration_Intensity = param;
            }
        }
        // Vignette's float fields intensity, smoothness and roundness each fill their own static.
        if (settingName.EQ("Vignette")) {
            Post_Vignette = setting;
            if (paramName.EQ("intensity")) {
                Post_Vignette_Intensity = param;
            } else if (paramName.EQ("smoothness")) {
                Post_Vignette_Smoothness = param;
            } else if (paramName.EQ("roundness")) {
                Post_Vignette_Roundness = param;
            }
        }
        // edgeThreshold and edgeContrast are the only floats picked up from Recolor.
        if (settingName.EQ("Recolor")) {
            Post_Recolor = setting;
            if (paramName.EQ("edgeThreshold")) {
                Post_Recolor_EdgeThreshold = param;
            } else if(paramName.EQ("edgeContrast")) {
                Post_Recolor_EdgeContrast = param;
            }
        }
        // Sharpen and Invert both use a field named strength, so only the class name decides which
        // static receives it.
        if (settingName.EQ("Sharpen")) {
            Post_Sharpen = setting;
            if (paramName.EQ("strength")) {
                Post_Sharpen_Strength = param;
            }
        }
        if (settingName.EQ("Invert")) {
            Post_Invert = setting;
            if (paramName.EQ("strength")) {
                Post_Invert_Strength = param;
            }
        }
        // Besides the basic adjustments, ColorGrading's temperature and tint fields feed the
        // white-balance statics.
        if (settingName.EQ("ColorGrading")) {
            Post_ColorGrading = setting;
            if (paramName.EQ("hueShift")) {
                Post_ColorGrading_HueShift = param;
            }else if (paramName.EQ("saturation")) {
                Post_ColorGrading_Saturation = param;
            } else if (paramName.EQ("brightness")) {
                Post_ColorGrading_Brightness = param;
            } else if (paramName.EQ("contrast")) {
                Post_ColorGrading_Contrast = param;
            } else if (paramName.EQ("temperature")) {
                Post_ColorGrading_WhiteBalance_Temperature = param;
            } else if (paramName.EQ("tint")) {
                Post_ColorGrading_WhiteBalance_Tint = param;
            }
        }
    }
    //
    // END CODE GENERATION
    //
}
