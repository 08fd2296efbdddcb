/*
 * Drives an on-screen bird's idle blinking and its click reaction. Update runs a small blink state
 * machine on Time.time: wait a random interval, swap to the closed-eye sprite for a fixed time,
 * then reopen, sometimes blinking twice. Clicked pauses that machine through
 * playingClickAnimation, fires an animator trigger, and uses two timed Invoke calls to reopen the
 * eyes and re-enable input.
 */
using Fenderrio.ImageWarp;
using UnityEngine;
using UnityEngine.UI;

public class Birb : MonoBehaviour
{
	private const string LOG_TAG = "[Bird]";


	// components
	public Animator  BirdAnimator;
	public CanvasGroup BirdCanvasGroup;
	public ImageWarp BirdImage;

	public Texture2D  EyeOpenTexture;
	public Texture2D EyeClosedTexture;

	public RawImage BelowShadowRound;
	public Shadow DropShadow;


	/// <summary>
	/// Static, so the sprites are shared by all instances and built once from the textures of the
	/// first instance that starts.
	/// </summary>
	private static Sprite openSprite;
	private static Sprite closedSprite;

	// when user holds click to close app
	private bool playingClickAnimation;



	private const float BLINK_TIME = 0.183f;
	private const float MIN_BLINK_INTERVAL = 0.681f;
	private const float MAX_BLINK_INTERVAL = 4.795f;
	/// <summary>
	/// About 13.1% of blink cycles are double blinks.
	/// </summary>
	private const float DOUBLE_BLINK_CHANCE = 0.131f;
	private const float DOUBLE_BLINK_DELAY = 0.126f;

	/// <summary>
	/// Time.time at which the next blink starts; blinkEndTime is when the current one ends.
	/// </summary>
	private float blinkTimer;
	private float nextBlinkTime;
	private bool isBlinking;
	private float blinkEndTime;
	private int blinkCount;



	private void Start()
	{
		// init sprites once
		if (openSprite == null || closedSprite == null)
		{
			var pivot = new Vector2(0.5f, 0.5f);

			var closedRect = new Rect(0f, 0f, this.EyeClosedTexture.width, this.EyeClosedTexture.height);
			closedSprite = Sprite.Create(this.EyeClosedTexture, closedRect, pivot);

			var openRect = new Rect(0f, 0f, this.EyeOpenTexture.width, this.EyeOpenTexture.height);
			openSprite = Sprite.Create(this.EyeOpenTexture, openRect, pivot);
		}

		this.scheduleNextBlink();

		this.SetDropShadow(false);
		this.SetBelowShadow(true);
	}

	private void scheduleNextBlink()
	{
		// The next blink starts between 0.681 and 4.795 seconds from now.
		blinkTimer = Time.time + Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
		blinkCount = Random.value < DOUBLE_BLINK_CHANCE ? 2 : 1;
	}

	private void Update()
	{
		// Blinking is frozen during the click animation. A blink cut off mid-way ends on the first
		// frame after, because blinkEndTime has already passed.
		if(this.playingClickAnimation)
			return;

		float now = Time.time;

		if (this.isBlinking)
		{
			if (now >= this.blinkEndTime)
			{
				// End of blink
				this.setEyesOpen(true);

				blinkCount--;
				// For a double blink, count 2 drops to 1 and the second blink starts 0.126 s after
				// the eyes reopen. The next pass drops it to 0 and schedules a fresh interval.
				if (blinkCount > 0)
				{
					// schedule second blink
					blinkTimer = now + DOUBLE_BLINK_DELAY;
					isBlinking = false;
				}
				else
				{
					// schedule next blink
					isBlinking = false;
					this.scheduleNextBlink();
				}
			}
		}
		else
		{
			if (now >= blinkTimer)
			{
				// Start blink
				this.setEyesOpen(false);
				blinkEndTime = now + BLINK_TIME;
				isBlinking = true;
			}
		}
	}

	public void Clicked()
	{
		if(!BirdCanvasGroup.interactable)
			return;

		this.playingClickAnimation = true;

		Debug.Log(LOG_TAG + "   (≧▽≦)ﾉ♡");
		this.BirdCanvasGroup.interactable = false;
		this.BirdCanvasGroup.blocksRaycasts = false;
		this.BirdAnimator.SetTrigger("clicked");

		this.BirdImage.sprite = closedSprite;
		// The eyes reopen at 3.15 s, and clicks are accepted again at 3.31 s, when
		// allowClicksAgain clears the flag that resumes blinking.
		this.Invoke(nameof(this.markAnimDone), 3.15f);

		this.Invoke(nameof(this.allowClicksAgain), 3.31f);
	}

	private void markAnimDone()
	{
		this.BirdImage.sprite = openSprite;
	}

	private void allowClicksAgain()
	{
		this.playingClickAnimation = false;
		this.BirdCanvasGroup.interactable = true;
		this.BirdCanvasGroup.blocksRaycasts = true;
		this.BirdImage.sprite = openSprite;
	}

	private void setEyesOpen(bool open)
	{
		if(this.BirdImage != null && openSprite != null && closedSprite != null)
			this.BirdImage.sprite = open ? openSprite : closedSprite;
	}

	public void SetDropShadow(bool show)
	{
		this.DropShadow.enabled = show;
	}

	public void SetBelowShadow(bool show)
	{
		this.BelowShadowRound.enabled = show;
	}
}
