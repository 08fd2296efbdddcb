/*
 * Holds static overlay settings and applies them to Mat and backgroundOverlay each Update. When
 * the overlay is in front, it is drawn onto the camera image during OnRenderImage. When it is
 * behind, the RawImage shows the texture instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostPPCameraBlit : MonoBehaviour
{
	private static RenderTexture TextureToBlit;

	private static bool doBackground = false;

	private static float grayscale = 0f;

	private static Color chatImageColor = Color.white;

	public RawImage backgroundOverlay;

	public Material Mat;

	public static void SetOpacity(float newOpacity)
	{
		// Sets only the alpha; the tint stays white.
		chatImageColor = new Color(1f, 1f, 1f, newOpacity);
	}

	public static void SetGrayscale(float newGrayscale)
	{
		grayscale = newGrayscale.Clamp01();
	}

	public static void SetInFront(bool inFront)
	{
		doBackground = !inFront;
	}

	private void Update()
	{
		if (base.enabled)
		{
			backgroundOverlay.enabled = doBackground;
			if (doBackground && backgroundOverlay.texture != TextureToBlit)
			{
				backgroundOverlay.texture = TextureToBlit;
			}
			Mat.SetColor("_Color", chatImageColor);
			Mat.SetFloat("_Grayscale", grayscale);
		}
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if (base.enabled && !doBackground && TextureToBlit != null)
		{
			// The texture is drawn through Mat into src first, so the following copy to dest
			// carries the overlay. Without a texture, the image passes through unchanged.
			Graphics.Blit(TextureToBlit, src, Mat);
		}
		Graphics.Blit(src, dest);
	}

	public static void SetRenderTexture(RenderTexture newTexture)
	{
		TextureToBlit = newTexture;
	}
}
