/*
 * Background that plays a video file through a VideoPlayer into a temporary RenderTexture. Load
 * subscribes an error handler, points the player at the file path and prepares it. When
 * preparation completes, the handler sizes the texture to the video, starts playback and fits the
 * UI width to the video's aspect ratio. Unload, which the error handler also calls, unsubscribes,
 * releases the texture and stops the player.
 */
using InfoWindowNamespace;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoBackground : Background
{
	private const string DEBUG_TAG = "[VideoBackground]";

	public string BackgroundFileName;
	public string BackgroundFileExtension;

	private RenderTexture backgroundTexture;
	private RawImage backgroundUIImage;

	private VideoPlayer video;

	Vector2 initialSize;
	RectTransform bgImageRectTransform;

	public override void Awake()
	{
		base.Awake();
		this.gameObject.SetActive(false);
		this.backgroundUIImage = this.GetComponentInChildren<RawImage>(true);

		this.video = this.GetComponentInChildren<VideoPlayer>(true);

		this.bgImageRectTransform = (RectTransform) this.backgroundUIImage.transform;
		this.initialSize = this.bgImageRectTransform.sizeDelta;
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void Load()
	{
		this.video.errorReceived += this.filePlayError;

		if (this.backgroundTexture == null)
		{
			// The 2x2 size only serves until prepareCompleted resizes the texture to the video's
			// real dimensions.
			this.backgroundTexture = RenderTexture.GetTemporary(2, 2);
			this.backgroundUIImage.texture = this.backgroundTexture;

			this.video.source = VideoSource.Url;
			this.video.url = this.BackgroundFileName;
			this.video.targetTexture = this.backgroundTexture;
			// Runs after Prepare finishes, so the video's width and height are known when the
			// texture and rect are sized.
			this.video.prepareCompleted += delegate(VideoPlayer source)
			{

				if(this.backgroundTexture.height != (int)this.video.height || this.backgroundTexture.width != (int)this.video.width)
				{
					this.backgroundTexture.height = (int)this.video.height;
					this.backgroundTexture.width = (int)this.video.width;
				}

				this.video.Play();

				// adjust render width to current height
				float sourceRatio = (float) this.backgroundTexture.height / (float) this.backgroundTexture.width;
				float targetRatio = this.initialSize.y / this.initialSize.x;
				// Same width fit as the image background: a 1920x1080 frame showing a 1280x720
				// video keeps a width of 1920.
				this.bgImageRectTransform.sizeDelta = new Vector2(this.initialSize.x * (targetRatio / sourceRatio), this.initialSize.y);
			};
			this.video.Prepare();
		}
	}

	private void filePlayError(VideoPlayer source, string message)
	{
		string fileName = (this.BackgroundFileName == null || StringHelper.IsNullOrEmptyOrWhitespace(this.BackgroundFileName))
							? "?"
							: System.IO.Path.GetFileName(this.BackgroundFileName);
		// fileName goes into the log, and this emphasized form goes into the on-screen message.
		string name = StringHelper.EmphasisNonBold(fileName);

		string info = L.GetString("error_invalid_video_format");
		string err = DEBUG_TAG + " " + info + " (" + fileName + ") \n" + "\n" + "Details: " + message;
		Debug.LogError(err);

		string displayMessage = info + "\n" + "\n" + "<b>File:</b> " + name;
		InfoWindow.Instance().ShowInfo(displayMessage, null, false, true);


		// don't allow further playback
		Unload();
	}

	protected override void Unload()
	{
		// Matches the subscription made on each Load, so errors after Unload do not reach
		// filePlayError.
		this.video.errorReceived -= this.filePlayError;

		if (this.backgroundTexture != null)
		{
			RenderTexture.ReleaseTemporary(this.backgroundTexture);
			this.backgroundTexture = null;
			// Stopping happens only when a texture was held, so repeated Unload calls do nothing
			// more.
			this.video.Stop();
		}
	}
}
