/*
 * Desktop-only explanation of the controls, opened as a LeanWindow at most twice per instance and
 * only when the general config allows it; on other platforms the object destroys itself at start.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;

public class ControlsExplanation : MonoBehaviour
{
	private int showCounter = 0;

	private int showHowManyTimes = 2;

	public RawImage ExplanationImage;

	public ConfigTab_General GeneralConfig;

	private void Start()
	{
		if (!PlatformHelper.IsDesktop)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		RectTransform rectTransform = (RectTransform)base.transform;
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		rectTransform.SetLeft(0f);
		rectTransform.SetRight(0f);
		canvasGroup.alpha = 0f;
		Hide();
	}

	public void Show()
	{
		if (GeneralConfig.ShouldControlsBeShown())
		{
			if (PlatformHelper.SupportsSteam)
			{
				CollabState collabState = SingletonMonoBehaviour<CollabState>.Instance();
				if (collabState != null && collabState.IsActive())
				{
					// During an active collab session the counter is pushed past the limit, so
					// this instance never shows the explanation again.
					showCounter = showHowManyTimes + 1;
					return;
				}
			}
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			LeanWindow window = GetComponent<LeanWindow>();
			if (!window.On && showCounter < showHowManyTimes)
			{
				canvasGroup.alpha = 1f;
				window.TurnOn();
				showCounter++;
			}
		}
	}

	public void Hide()
	{
		GetComponent<LeanWindow>().TurnOff();
	}
}
