/*
 * Feeds a retro low-resolution, tiled, recolored look into the post-processing stack.
 * GBCameraSettings holds the values that volumes blend and the inspector edits, and its
 * PostProcess attribute registers it to run before the stack's built-in effects and allows it in
 * the scene view. Each frame, GBCameraPPSRenderer copies those values onto a property sheet for
 * GBShaderSettings._DefaultShader and draws the source through it into the destination.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System;

/// <summary>
/// Post-Processing settings for GBCamera
/// </summary>
[Serializable]
[PostProcess(typeof(GBCameraPPSRenderer), PostProcessEvent.BeforeStack, "RenlaDex/GBCamera", true)]
public sealed class GBCameraSettings : PostProcessEffectSettings
{
    /// <summary>
    /// Color palette texture to use
    /// </summary>
    [Tooltip("Palette")]
    public TextureParameter _Palette = new TextureParameter { value = GBShaderSettings._DefaultTexture };

    //! Shader properties
    [Tooltip("Res X")]
    [Range(4, 1024)] public FloatParameter _ResX = new FloatParameter { value = 1024 };
    /// <summary>
    /// Resolution defaults to 1024 on both axes, the top of the 4 to 1024 range given for the
    /// inspector.
    /// </summary>
    [Tooltip("Res Y")]
    [Range(4, 1024)] public FloatParameter _ResY = new FloatParameter { value = 1024 };
    /// <summary>
    /// Fade has no range attribute, so any float can be entered.
    /// </summary>
    [Tooltip("Fade")]
    public FloatParameter _Fade = new FloatParameter { value = 0 };
    [Tooltip("Recolor")]
    [Range(0f, 1f)] public FloatParameter _Recolor = new FloatParameter { value = 0 };
    /// <summary>
    /// All eight colors default to white.
    /// </summary>
    [Tooltip("Color 1")]
    public ColorParameter _C1 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 2")]
    public ColorParameter _C2 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 3")]
    public ColorParameter _C3 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 4")]
    public ColorParameter _C4 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 5")]
    public ColorParameter _C5 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 6")]
    public ColorParameter _C6 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 7")]
    public ColorParameter _C7 = new ColorParameter { value = UnityEngine.Color.white };
    [Tooltip("Color 8")]
    public ColorParameter _C8 = new ColorParameter { value = UnityEngine.Color.white };
    /// <summary>
    /// Tile size defaults to 1 on each axis, within a 0 to 1024 range.
    /// </summary>
    [Tooltip("Tile Size X")]
    [Range(0f, 1024f)] public FloatParameter _TileSizeX = new FloatParameter { value = 1 };
    [Tooltip("Tile Size Y")]
    [Range(0f, 1024f)] public FloatParameter _TileSizeY = new FloatParameter { value = 1 };
}

/// <summary>
/// Post-Processing effect for GBCamera
/// </summary>
public sealed class GBCameraPPSRenderer : PostProcessEffectRenderer<GBCameraSettings>
{
	public override void Render(PostProcessRenderContext context)
	{
        // Outside play mode this returns before drawing, so editor previews get no pass from this
        // effect.
        if (!UnityEngine.Application.isPlaying)
        {
            return;
        }

		PropertySheet sheet = context.propertySheets.Get(GBShaderSettings._DefaultShader);
        // With no palette texture assigned, _Palette is not set on the sheet here.
        if (settings._Palette.value != null)
        {
            sheet.properties.SetTexture("_Palette", settings._Palette);
        }
        // Each settings field is a parameter object that converts implicitly to its plain float or
        // Color value when passed to these setters.
        sheet.properties.SetFloat("_ResX", settings._ResX);
		sheet.properties.SetFloat("_ResY", settings._ResY);
		sheet.properties.SetFloat("_TileSizeX", settings._TileSizeX);
		sheet.properties.SetFloat("_TileSizeY", settings._TileSizeY);
		sheet.properties.SetFloat("_Fade", settings._Fade);
		sheet.properties.SetFloat("_Recolor", settings._Recolor);
		sheet.properties.SetColor("_C1", settings._C1);
		sheet.properties.SetColor("_C2", settings._C2);
		sheet.properties.SetColor("_C3", settings._C3);
		sheet.properties.SetColor("_C4", settings._C4);
		sheet.properties.SetColor("_C5", settings._C5);
		sheet.properties.SetColor("_C6", settings._C6);
		sheet.properties.SetColor("_C7", settings._C7);
		sheet.properties.SetColor("_C8", settings._C8);
		// Both sides are cast to float to avoid integer division: 1920 by 1080 gives 1.777 rather
		// than 1. The result then goes through ClampBetween with bounds 0.01 and 10.
		sheet.properties.SetFloat("_ScreenRatio", ((float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height).ClampBetween(0.01f, 10f));

		// Draws pass 0 of the sheet's shader as a fullscreen triangle, recorded on the context's
		// command buffer.
		RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);	
	}
}
