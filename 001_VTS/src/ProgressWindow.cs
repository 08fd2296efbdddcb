/*
 * Singleton loading window with a smoothed percentage and bar, scaled through AutoScaleWindow.
 * StartProgressWindow picks either the normal bar or the special animation, sets the text and an
 * optional progress ID, resets progress to zero and opens the window. SetProgress only moves the
 * target, and Update eases the shown value toward it while the window is on. QuitProgressWindow
 * closes the window, clears the ID and stops the special animator one second later.
 */
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;

public class ProgressWindow : AutoScaleWindow
{
	public enum ProgressWindowType
	{
		Normal,
		Invisible,
		Special_1
	}

	private static ProgressWindow instance = null;
	private static string defaultProgressText = "...";
	public RectTransform MainWindowPanel;
	public LeanWindow BaseProgressWindow;
	public Animator ProgressAnimator;
	public Animator SpecialAnimation1Animator;
	public TextMeshProUGUI ProgressText;
	public TextMeshProUGUI ProgressWindowInfoText;
	public CanvasGroup MainProgressWindowCanvasGroup;
	private const float fadeSpeed = 0.1f;
	private bool on = false;
	private string currentProgressID = null;
	private float progress;
	private float progressTarget;
	private float progressVelocity;
	public List<GameObject> NormalLoadingBarObjects;
	public List<GameObject> SpecialLoadingAnimationObjects;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		defaultProgressText = L.GetString("please_wait_x");
		ProgressWindowInfoText.text = defaultProgressText;
		initModelSendWindow();
		SetAutoScaleWindow(MainWindowPanel, 70, 1800);
	}

	private void initModelSendWindow()
	{
		GetComponent<CanvasGroup>().alpha = 0f;
		disableWindow();
		RectTransform component = (RectTransform)base.transform;
		component.SetLeft(0f);
		component.SetRight(0f);
		SpecialAnimation1Animator.enabled = false;
	}

	private void enableWindow()
	{
		on = true;
		BaseProgressWindow.TurnOn();
		// Cancels a stop left pending by an earlier close, so a quick reopen keeps the special
		// animator running.
		CancelInvoke("stopAnimatorDelayed");
		SpecialAnimation1Animator.enabled = true;
		SetWindowScalingActive(true);
	}

	private void disableWindow()
	{
		currentProgressID = null;
		on = false;
		BaseProgressWindow.TurnOff();
		// The special animator keeps running for one second after closing before it is disabled.
		Invoke("stopAnimatorDelayed", 1f);
		SetWindowScalingActive(false);
	}

	private void stopAnimatorDelayed()
	{
		SpecialAnimation1Animator.enabled = false;
	}

	public void StartProgressWindow(string progressWindowText = null, ProgressWindowType windowType = ProgressWindowType.Normal, string progressID = null)
	{
		if (windowType == ProgressWindowType.Normal || windowType == ProgressWindowType.Invisible)
		{
			NormalLoadingBarObjects.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: true);
			});
			SpecialLoadingAnimationObjects.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: false);
			});
		}
		if (windowType == ProgressWindowType.Special_1)
		{
			NormalLoadingBarObjects.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: false);
			});
			SpecialLoadingAnimationObjects.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: true);
			});
		}
		currentProgressID = progressID;
		// Invisible uses the normal bar objects but hides the main panel through alpha 0 while the
		// window is still on.
		MainProgressWindowCanvasGroup.alpha = ((windowType != ProgressWindowType.Invisible) ? 1 : 0);
		// Null, empty or blank text falls back to the localised please_wait_x string.
		progressWindowText = ((progressWindowText == null || progressWindowText.IsNullOrEmptyOrWhitespace()) ? defaultProgressText : progressWindowText);
		ProgressWindowInfoText.text = progressWindowText;
		ResetToZeroImmediate();
		enableWindow();
	}

	public void QuitProgressWindow()
	{
		disableWindow();
	}

	public void SetProgress(float newProgress)
	{
		// Values outside 0 to 1 are clamped, so 1.4 becomes 1.
		progressTarget = MathExtensions.Clamp01(newProgress);
	}

	public void ResetToZeroImmediate()
	{
		progress = 0f;
		progressTarget = 0f;
		progressVelocity = 0f;
		ProgressText.text = 0.ToString();
		ProgressAnimator.SetFloat("progress", 0f);
	}

	private void Update()
	{
		if (BaseProgressWindow.On)
		{
			// SmoothDamp with a 0.1 s smooth time eases toward the target. The text adds one and
			// clamps to the range 0 to 100: a progress of 0.5 shows 51 and 0.995 shows 100. Right
			// after a reset the text reads 0 until the first Update shows 1.
			progress = Mathf.SmoothDamp(progress, progressTarget, ref progressVelocity, 0.1f);
			ProgressText.text = ((int)(progress * 100f) + 1).ClampBetween(0, 100).ToString();
			ProgressAnimator.SetFloat("progress", progress);
			UpdateScale();
		}
	}

	public bool IsOn()
	{
		return on;
	}

	public bool IsOnWithProgressID(string progressID)
	{
		if (!on)
		{
			return false;
		}
		// Two null IDs match, and two non-null IDs match when EQ holds; a null ID paired with a
		// non-null one never matches.
		if (progressID == null && currentProgressID == null)
		{
			return true;
		}
		if (progressID != null && currentProgressID != null && progressID.EQ(currentProgressID))
		{
			return true;
		}
		return false;
	}

	public static ProgressWindow Instance()
	{
		return instance;
	}
}
