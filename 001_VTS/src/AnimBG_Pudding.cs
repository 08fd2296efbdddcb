/*
 * Scrolls a material's main texture diagonally each frame and widens its tiling with the screen
 * aspect; at 1920x1080 the ratio is about 3.16, giving horizontal scale near 10.1.
 */
using UnityEngine;

public class AnimBG_Pudding : MonoBehaviour
{
	public Material puddingMaterial;
    public float textureOffset;

	private void Update()
	{
		float maxWidth = 9f / 16; //.5625
		float ratio = ((float) Screen.width/Screen.height) / maxWidth;
		textureOffset += Time.deltaTime;
		puddingMaterial.SetTextureScale("_MainTex", new Vector2(ratio * 3.2f, 7.9f));
		puddingMaterial.SetTextureOffset("_MainTex", new Vector2(textureOffset * -0.8f, textureOffset * 0.43f));
	}
}
