/*
 * Awake copies the inspector's default texture and shader into statics readable without any
 * instance reference.
 */
using UnityEngine;

public class GBShaderSettings : MonoBehaviour
{
	public static Texture2D _DefaultTexture;

	public static Shader _DefaultShader;

	public Texture2D DefaultTexture;

	public Shader DefaultShader;

	private void Awake()
	{
		_DefaultTexture = DefaultTexture;
		_DefaultShader = DefaultShader;
	}
}
