/*
 * Drives a particle speed-line effect, where strength, centre, colours and a microphone boost from
 * the config set the emission rate, start colour, particle size and emitter radius. UpdateEntity
 * fades the config values, computes the combined strength and decides whether mic input matters.
 * When it does, Update reapplies the same settings every frame so the emission follows
 * MicVolumeRaw. InitAndGetConfig must run first, because it caches the particle modules and builds
 * the config items.
 */
using UnityEngine;

public class Effect_SpeedLines : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public Color DefaultColorSpeedlinesStart;
    public Color DefaultColorSpeedlinesEnd;

    public GameObject               SpeedlineObject1;
    public GameObject               SpeedlineObject2;
    public ParticleSystem           SpeedlineSystem;
    public PostProcessingController PostController;
    public Transform                SpeedlineTransform;
    
    // CONFIGURATION START //
    private BaseConfigItem_Float  Config_Active;
    private BaseConfigItem_Float  Config_XCenter;
    private BaseConfigItem_Float  Config_YCenter;
    private BaseConfigItem_Color  Config_ColorStart;
    private BaseConfigItem_Color  Config_ColorEnd;
    private BaseConfigItem_Float  Config_MicEffect;
    // CONFIGURATION END //
    
    private ParticleSystem.MainModule      systemMainModule;
    private ParticleSystem.EmissionModule  systemEmissionModule;
    private ParticleSystem.ShapeModule     systemShapeModule;
    /// <summary>
    /// Set in UpdateEntity. While it is false, the particle settings change only on the next
    /// UpdateEntity.
    /// </summary>
    private bool                           micEffectOn;
    
    private float                          globalWeight        = 0;
    /// <summary>
    /// Global strength times the active Value, cached for the per-frame calls to updateMicVals.
    /// </summary>
    private float                          speedlineStrength   = 0;

    // INIT CONFIG //
    public ConfigItemList InitAndGetConfig()
    {
        systemMainModule     = SpeedlineSystem.main;
        systemEmissionModule = SpeedlineSystem.emission;
        systemShapeModule    = SpeedlineSystem.shape;
        
        Config = new ConfigItemList(true, this, "speedlines")
            .SetListEntryLine(L.GetString("eff_speed_a"))
            .SetExplanationLine(L.GetString("eff_speed_a"));

        Config_Active = Config.AddItem(
	        BaseConfigItem_Float.Create("strength")
		        .SetMin(0)
		        .SetMax(1)
		        .SetDefault(0)
		        .SetFirstLine(L.GetString("f_strength_general"))
		        .SetIsActiveStateConfig(true)
    	);
        
        Config_XCenter = Config.AddItem(
        	BaseConfigItem_Float.Create("x_center")
            	.SetMin(-1)
            	.SetMax(1)
            	.SetDefault(0)
		        .SetFirstLine(L.GetString("eff_g_center_x"))
        	);

        Config_YCenter = Config.AddItem(
	        BaseConfigItem_Float.Create("y_center")
		        .SetMin(-1)
		        .SetMax(1)
		        .SetDefault(0)
		        .SetFirstLine(L.GetString("eff_g_center_y"))
        	);

        Config_ColorStart = Config.AddItem(
        	BaseConfigItem_Color.Create("color_a")
            	.SetDefault(DefaultColorSpeedlinesStart)
            	.SetHasAlpha(true)
		        .SetFirstLine(L.GetString("eff_speed_color_a"))
	        );

        Config_ColorEnd = Config.AddItem(
	        BaseConfigItem_Color.Create("color_b")
		        .SetDefault(DefaultColorSpeedlinesEnd)
		        .SetHasAlpha(true)
		        .SetFirstLine(L.GetString("eff_speed_color_b"))
        	);
        
        Config_MicEffect = Config.AddItem(
	        BaseConfigItem_Float.Create("mic_effect")
		        .SetMin(0)
		        .SetMax(1)
		        .SetDefault(0)
		        .SetFirstLine(L.GetString("eff_mic_m"))
		        .SetSecondLine(L.GetString("eff_mic_strength_boost"))
		        .SetHelpLine(L.GetString("eff_mic_g_explanation"))
        	);

        return Config;
    }
    // CONFIG END //
    

    // NON-COLLIDER ENTITY START//
    public float GetActive() 
	{ 
		return Config_Active.Target;  
	}
    
    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }

    private void Update() 
    { 
        // update dynamic properties at runtime which can change because of mic input 
        if (micEffectOn)
        {
	        updateMicVals();
        }
    }
    
    public void UpdateEntity()
    {
	    Config.FadeAllValuesToTarget();
	        
        globalWeight              = PostProcessingEffects.GetCurrentStrength(); 
        speedlineStrength         = (globalWeight * Config_Active.Value);
        micEffectOn               = speedlineStrength > 0 && Config_MicEffect.Value > 0;
        updateMicVals();
    }
    // NON-COLLIDER ENTITY END //


    private void updateMicVals()
    {
    	var micEffectValue     = Config_MicEffect.Value; 
        // The mic boost is clamped to 0..1. For example, mic 0.5, strength 1 and volume 0.4 give
        // 0.2.
        var micStrength        = (micEffectValue * speedlineStrength * MicVolumeRaw).Clamp01(); 
        var speedlinePosX      = Config_XCenter.Value;
        var speedlinePosY      = Config_YCenter.Value;
        
        // Centre values in −1..1 are scaled by 55 local units, so x = 1 places the emitter 55
        // units to the right.
        SpeedlineTransform.localPosition = new Vector3(speedlinePosX * 55f, speedlinePosY * 55f, 0f);
        
        bool isVisible         = speedlineStrength > 0.00001f;
        
        SpeedlineObject1.SetActive(isVisible); 
        SpeedlineObject2.SetActive(isVisible);

        Color  innerColor      = Config_ColorStart.Value;
        Color  outerColor      = Config_ColorEnd.Value;
        // Only globalWeight fades the colour alpha; the active strength acts through the emission
        // rate instead.
        innerColor.a          *= globalWeight; 
        outerColor.a          *= globalWeight;
        
        systemMainModule.startColor = new ParticleSystem.MinMaxGradient(innerColor, outerColor);
        // The mic setting moves part of the base rate onto microphone volume. With strength 1, mic
        // 0.5 and mic strength 0.2, the rate is 0.5×1200 + 0.2×1200 = 840 particles per second,
        // capped at 500000.
        systemEmissionModule.rateOverTime = (Mathf.Clamp01(speedlineStrength - micEffectValue) * 1200f + micStrength * 1200f).ClampBetween(0, 500000);
        
        // Particle size here, and the emitter radius below, come from the absolute horizontal
        // centre value through MapAndClamp with an input range of 0..1.
        float x                = Mathf.Abs(speedlinePosX).MapAndClamp(0, 1.0f, 6f,  12f);
        float y                = Mathf.Abs(speedlinePosX).MapAndClamp(0, 1.0f, 60f, 133f);
        float z                = 1.0f;
        
        systemMainModule.startSize3D = true;
        systemMainModule.startSizeX  = (ParticleSystem.MinMaxCurve)x;
        systemMainModule.startSizeY  = (ParticleSystem.MinMaxCurve)y;
        systemMainModule.startSizeZ  = (ParticleSystem.MinMaxCurve)z;

        systemShapeModule.radius     = Mathf.Abs(speedlinePosX).MapAndClamp(0, 1, 155f, 290f);

        // A zero target strength on PostController silences emission whatever the config says,
        // while the play state below still follows speedlineStrength.
        if (PostController.GetTargetStrength() == 0.0f)
        {
            systemEmissionModule.rateOverTime = 0.0f;
        }

        // The system is started or stopped only when the play state actually needs to change, so
        // repeated calls do not restart it.
        if (speedlineStrength > 0.0f && !SpeedlineSystem.isPlaying)
        {
            SpeedlineSystem.Play();
        }
        else if(speedlineStrength <= 0.0f && SpeedlineSystem.isPlaying)
        {
            SpeedlineSystem.Stop();
        }
    }
}
