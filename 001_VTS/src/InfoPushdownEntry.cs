/*
 * A single notification card. It sets its text, icon and width, measures its rendered text height
 * over two frames, then asks InfoPushdown to restack every entry. Each frame it eases its y
 * position toward the target InfoPushdown gave it and plays a scale wobble after updates. A timed
 * Invoke starts the exit animation, which marks the entry as deleting and restacks the rest; 1.1
 * seconds later the object is destroyed and removed from the list. A click, or being pushed past
 * the slot limit, cuts this sequence short.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoPushdownEntry : MonoBehaviour
{
	private const float DEFAULT_TIME_SECONDS = 3.45f;
	private const float MOVE_TIME_SECONDS = 0.2f;
	private const int PUSHDOWN_PIXELS = -180; //how many pixels to move down when new item new item appears before itself
	private const int PUSHDOWN_PIXELS_BASE = -100; //y position of first item!
	/// <summary>
	/// How many PushDown calls an entry survives before InfoPushdown removes it.
	/// </summary>
	private const int MAX_ONSCREEN_PUSHDOWN_ITEMS = 52;

	//uses wobble-animation
	static readonly Vector2 DEFAULT_WIDTH_HEIGHT = new Vector2(1220.1f, 117.64f);
	private float showTime = DEFAULT_TIME_SECONDS;
	InfoPushdownType pushdownType;
	private string text = "";
	private float itemHeight = 180;
	/// <summary>
	/// Counts the PushDown calls this entry has received since it was created.
	/// </summary>
	int currentPushdownID;
	int currentPushdownPosTarget;
	int currentPushdownPos;
	float positionVelocity;

	string pushdownID = "";
	bool deleteStarted = false;
	/// <summary>
	/// Counts down from 1 to 0 while the update wobble plays.
	/// </summary>
	float updateAnimationProgress = 0;

	[SerializeField]
	public RectTransform PushdownEntryTransform;
	[SerializeField]
	public RectTransform PushdownEntryContentTransform;
	[SerializeField]
	public Animator InfoPushdownEntryAnimator;
	[SerializeField]
	public UnityEngine.UI.RawImage InfoImage;
	[SerializeField]
	public TextMeshProUGUI InfoText;
	[SerializeField]
	public AnimationCurve UpdateAnimationCurve;
	[SerializeField]
	public Canvas MainScaleCanvas;

	// Use this for initialization
	void Awake()
	{
	}

	public void Initialize(InfoPushdownType pushdownType, string text, int extraLength = 0, float timeOverride = -1, string messageID = null)
	{
		//check if text is empty
		if (text == null || StringHelper.IsNullOrEmptyOrWhitespace(text))
		{
			Debug.LogWarning("Created empty InfoPushdownEntry. Was this intentional?");
			text = ""; //null conversion
		}

		//check messageID
		messageID = messageID != null ? messageID : HashHelper.GetRandomUUID(); //auto-generate ID
		this.pushdownID = messageID;

		deleteStarted = false;

		this.pushdownType = pushdownType;

		this.text = text;
		InfoText.text = text;

		gameObject.SetActive(true);

		//set icon
		Texture2D iconImage = InfoPushdown.GetIconForType(pushdownType);
		InfoImage.texture = iconImage;


		// Puts the y position at 100 and keeps x, so each new entry eases in from there toward its
		// target.
		Vector2 newSize = new Vector2(PushdownEntryTransform.anchoredPosition.x, 100);
		PushdownEntryTransform.anchoredPosition = newSize;

		// Example: extraLength 1500 clamps to 1100 for a width of 2320.1, and -900 clamps to -700
		// for a width of 520.1.
		extraLength = MathExtensions.ClampBetween(extraLength, -700, 1100);
		float wantedWidth = DEFAULT_WIDTH_HEIGHT.x + extraLength;

		// On smartphones the width is capped at the screen width in canvas units minus 110; a
		// 1080-pixel screen at scale factor 2 allows at most 430.
		if (PlatformHelper.IsSmartphone)
		{
			float step1 = MainScaleCanvas.scaleFactor;
			float step2 = Screen.width / step1;
			step2 -= 110; //screen size - 110 padding
			if (wantedWidth > step2)
			{
				wantedWidth = step2;
			}
		}



		PushdownEntryContentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, wantedWidth);

		// The target stays at the base of -100 until the height coroutine triggers a full restack.
		currentPushdownPosTarget = PUSHDOWN_PIXELS_BASE;
		currentPushdownPos = 0;

		InfoPushdownEntryAnimator.SetBool("active", true);

		StartCoroutine(setHeightDependingOnText());

		// A timeOverride of zero or less uses 3.45 seconds; other values are clamped to 1.5..15.5,
		// so 20 becomes 15.5.
		showTime = timeOverride <= 0 ? DEFAULT_TIME_SECONDS : MathExtensions.ClampBetween(timeOverride, 1.5f, 15.5f);
		//start removal sequence after time
		Invoke("startRemoveEntryAnimation", showTime);
	}

	/// <summary>
	/// Waits a frame so TextMeshPro has the new text, forces a mesh rebuild, and waits again before
	/// reading the rendered height. The entry may start deleting during either wait, so
	/// deleteStarted is checked after both.
	/// </summary>
	private IEnumerator setHeightDependingOnText()
	{
		yield return new WaitForEndOfFrame();

		if (deleteStarted) //in case the pushdown entry was removed while the coroutine waits until end of frame
		{
			yield break;
		}

		InfoText.ForceMeshUpdate();

		yield return new WaitForEndOfFrame();

		if (deleteStarted) //in case the pushdown entry was removed while the coroutine waits until end of frame
		{
			yield break;
		}

		int lineCount = InfoText.textInfo.lineCount; // Access the line count
		// Height is the rendered text height plus 40, with a minimum of 120: 50 pixels of text
		// gives 120, and 200 gives 240.
		int targetHeight = (int)InfoText.renderedHeight + 40;

		if (targetHeight < 120)
		{
			targetHeight = 120;
		}

		PushdownEntryContentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);
		this.itemHeight = targetHeight;

		InfoPushdown.Instance().RecalculatePositionForAllItems();
	}

	/// <summary>
	/// Pushes the entry down by one slot. Returns false once it is beyond the on-screen limit.
	/// </summary>
	public bool PushDown()
	{
		currentPushdownID++;
		return currentPushdownID <= MAX_ONSCREEN_PUSHDOWN_ITEMS;
	}

	public void SetPushdownAmount(int totalPushdownPixels)
	{
		currentPushdownPosTarget = totalPushdownPixels + PUSHDOWN_PIXELS_BASE;
	}

	public int GetEntryHeight()
	{
		return (int)itemHeight;
	}

	public bool HasThisID(string ID)
	{
		if (pushdownID == null || ID == null)
		{
			return false;
		}

		return StringHelper.EQ(pushdownID, ID);
	}

	public void Update()
	{
		//update pushdown pos
		float xPos = PushdownEntryTransform.anchoredPosition.x;
		float yPos = PushdownEntryTransform.anchoredPosition.y;
		// Eases y toward the target with a 0.2-second smoothing time; positionVelocity keeps the
		// damping state between frames.
		yPos = Mathf.SmoothDamp(yPos, currentPushdownPosTarget, ref positionVelocity, MOVE_TIME_SECONDS);

		Vector2 newPos = new Vector2(xPos, yPos);

		PushdownEntryTransform.anchoredPosition = newPos;

		// The wobble lasts about 0.43 seconds (1 / 2.3). The curve is sampled from 0 to 1, and its
		// value is used as a uniform x/y scale.
		updateAnimationProgress -= Time.deltaTime * 2.3f;
		if (updateAnimationProgress > 0)
		{
			float progress = 1 - updateAnimationProgress;

			float animationValue = UpdateAnimationCurve.Evaluate(progress);
			transform.localScale = new Vector3(animationValue, animationValue, 1);
		}
		else
		{
			transform.localScale = new Vector3(1, 1, 1);
		}
	}

	public void UpdateEntry(InfoPushdownType pushdownType, string text, bool doUpdateWobble)
	{
		//set icon
		this.pushdownType = pushdownType;
		Texture2D iconImage = InfoPushdown.GetIconForType(pushdownType);
		InfoImage.texture = iconImage;

		//update text here
		this.text = text;
		InfoText.text = text;

		// An update restarts the display timer with the current showTime, clamped to at least 1
		// second, so repeated updates keep the entry on screen.
		CancelInvoke("startRemoveEntryAnimation");
		Invoke("startRemoveEntryAnimation", MathExtensions.ClampBetween(showTime, 1, 1000));

		if (doUpdateWobble)
		{
			updateAnimationProgress = 1;
		}

		StartCoroutine(setHeightDependingOnText());
	}

	/// <summary>
	/// The entry is marked as deleting first, so RecalculatePositionForAllItems gives its space to
	/// the others while the animator plays "active" false. Destruction follows after 1.1 seconds.
	/// </summary>
	private void startRemoveEntryAnimation()
	{
		deleteStarted = true;
		InfoPushdownEntryAnimator.SetBool("active", false);
		Invoke("deleteEntry", 1.1f);

		InfoPushdown.Instance().RecalculatePositionForAllItems();
	}

	/// <summary>
	/// deleteStarted is set here too because RemoveOffScreen calls this method directly and skips
	/// the exit animation.
	/// </summary>
	private void deleteEntry()
	{
		deleteStarted = true;
		Destroy(gameObject);
		InfoPushdown.Instance().Remove(this);
		//recalculate pos of all items now (instead of for all in Update() )
		InfoPushdown.Instance().RecalculatePositionForAllItems();
	}

	public bool HasDeletionStarted()
	{
		return deleteStarted;
	}

	public void RemoveOffScreen()
	{
		deleteEntry();
	}

	/// <summary>
	/// A click cancels the pending timer and starts the exit at once; clicks during the exit are
	/// ignored.
	/// </summary>
	public void ItemClicked()
	{
		if (!deleteStarted)
		{
			CancelInvoke("startRemoveEntryAnimation");
			startRemoveEntryAnimation();
		}
	}
}
