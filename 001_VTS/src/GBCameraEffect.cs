using UnityEngine;
using System;

/// <summary>
/// Game Boy Camera Effect
/// Uses a material with the GBCamera shader to implement an image effect.
/// 
/// Makes the game appear to have a lower resolution, as well as giving off a sort of brick image.
/// </summary>
public class GBCameraEffect : MonoBehaviour
{
    /// <summary>
    /// Material using the GBCamera shader
    /// </summary>
    public Material GBCameraMaterial;

    /// <summary>
    /// Has the material been copied?
    /// </summary>
    bool initialized = false;

	//! Shader properties
	[Tooltip("Res X")]
	[Range(4, 1024)] public float _ResX;
	[Tooltip("Res Y")]
	[Range(4, 1024)] public float _ResY;
	[Tooltip("Fade")]
	public float _Fade;
	[Tooltip("Recolor")]
	[Range(0f, 1f)] public float _Recolor;
	[Tooltip("Color 1")]
	public Color _C1;
	[Tooltip("Color 2")]
	public Color _C2;
	[Tooltip("Color 3")]
	public Color _C3;
	[Tooltip("Color 4")]
	public Color _C4;
	[Tooltip("Color 5")]
	public Color _C5;
	[Tooltip("Color 6")]
	public Color _C6;
	[Tooltip("Color 7")]
	public Color _C7;
	[Tooltip("Color 8")]
	public Color _C8;
	[Tooltip("Tile Size X")]
	[Range(0f, 1024f)] public float _TileSizeX;
	[Tooltip("Tile Size Y")]
	[Range(0f, 1024f)] public float _TileSizeY;

    /// <summary>
	/// Called by camera to apply image effect
	/// </summary>
	/// <param name="source">Source RenderTexture</param>
	/// <param name="destination">Target RenderTexture</param>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        //Copy Material
        if (!initialized)
        {
            initialized = true;
            // Copied on first render so the Set calls below change only this instance, never the
            // shared material asset.
            GBCameraMaterial = new Material(GBCameraMaterial);
        }

		// Values are pushed every frame, so inspector or animated changes show at once.
		GBCameraMaterial.SetFloat("_ResX", _ResX);
		GBCameraMaterial.SetFloat("_ResY", _ResY);
		GBCameraMaterial.SetFloat("_TileSizeX", _TileSizeX);
		GBCameraMaterial.SetFloat("_TileSizeY", _TileSizeY);
		GBCameraMaterial.SetFloat("_Fade", _Fade);
		GBCameraMaterial.SetFloat("_Recolor", _Recolor);
		GBCameraMaterial.SetColor("_C1", _C1);
		GBCameraMaterial.SetColor("_C2", _C2);
		GBCameraMaterial.SetColor("_C3", _C3);
		GBCameraMaterial.SetColor("_C4", _C4);
		GBCameraMaterial.SetColor("_C5", _C5);
		GBCameraMaterial.SetColor("_C6", _C6);
		GBCameraMaterial.SetColor("_C7", _C7);
		GBCameraMaterial.SetColor("_C8", _C8);
        // Float division keeps the fraction: 1920x1080 gives about 1.78, where integer division
        // would give 1.
        GBCameraMaterial.SetFloat("_ScreenRatio", ((float)Screen.width / (float)Screen.height).ClampBetween(0.01f, 10f));

        // A null destination renders straight to the screen.
        Graphics.Blit(source, destination, GBCameraMaterial);
	}
}
