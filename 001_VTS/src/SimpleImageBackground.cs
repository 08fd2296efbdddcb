/*
 * Background that shows one image file, read from disk on Load and destroyed on Unload. Load
 * stretches the image's width so the image keeps its own aspect ratio at the height set in the
 * prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleImageBackground : Background
{
	public string BackgroundFileName;
	public string BackgroundFileExtension;

	private Texture2D backgroundTexture;
	private RawImage backgroundUIImage;

	Vector2 initialSize;
	RectTransform bgImageRectTransform;


	public override void Awake()
	{
		base.Awake();
		this.gameObject.SetActive(false);
		this.backgroundUIImage = this.GetComponentInChildren<RawImage>(true);

		this.bgImageRectTransform = (RectTransform) this.backgroundUIImage.transform;
		// Captured before any Load changes sizeDelta, so each resize starts from the prefab size.
		this.initialSize = this.bgImageRectTransform.sizeDelta;
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void Load()
	{
		if (this.backgroundTexture == null)
		{
			this.backgroundTexture = IOHelper.ReadTexture2D(this.BackgroundFileName);
			this.backgroundUIImage.texture = this.backgroundTexture;

			// adjust render width to current height
			float sourceRatio = (float) this.backgroundTexture.height / (float) this.backgroundTexture.width;
			float targetRatio = this.initialSize.y / this.initialSize.x;
			// For a 1920x1080 frame and a 1000x1000 image, 0.5625/1 gives a width of 1080, so the
			// image stays square.
			this.bgImageRectTransform.sizeDelta = new Vector2(this.initialSize.x * (targetRatio / sourceRatio), this.initialSize.y);
		}
	}

	protected override void Unload()
	{
		// Clearing the field makes the next Load read the file again.
		if(this.backgroundTexture != null)
		{
			Destroy(this.backgroundTexture);
			this.backgroundTexture = null;
		}
	}
}
