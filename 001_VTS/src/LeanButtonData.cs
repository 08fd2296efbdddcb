/*
 * Switches a LeanButton between clickable and blocked states by toggling an optional click-blocker
 * object and the button's interactable flag. It can also fade the button image to a paler tint
 * while inactive, and enables itself only while that fade runs.
 */
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeanButtonData : MonoBehaviour
{
	private Color BaseButtonColor;
	private Color InactivaButtonColor; //button tint is inactive color when button gets deactivated

	[SerializeField]
	public LeanButton Button;

	[SerializeField]
	public TextMeshProUGUI ButtonText;
	[SerializeField]
	public GameObject ClickBlocker;
	[SerializeField]
	public Image ButtonImage;

	[SerializeField]
	public bool SetButtonColorWhenInactive;

	private bool fadingColor = false;
	private float fadeState = 0; //always goes up to 1 to fade!

	private void Awake()
	{
		if (ButtonImage != null)
		{
			BaseButtonColor = ButtonImage.color;
			// The inactive tint is the base colour moved 70% of the way toward white, and both
			// colours are made opaque. Without an image the colour handling is turned off, so
			// SetButtonActive never touches ButtonImage.
			InactivaButtonColor = Color.Lerp(BaseButtonColor, Color.white, 0.7f);
			BaseButtonColor.a = 1;
			InactivaButtonColor.a = 1;
		}
		else
		{
			SetButtonColorWhenInactive = false;
		}
	}

	public void SetButtonActive(bool active)
	{
		if (ClickBlocker != null)
		{
			ClickBlocker.SetActive(!active);
		}

		if (Button != null)
		{
			Button.interactable = active;
		}

		if (SetButtonColorWhenInactive)
		{
			if (active)
			{
				ButtonImage.color = BaseButtonColor;
				fadingColor = false;
				fadeState = 0;
				enabled = false;
			}
			else
			{
				//smooth color change
				fadingColor = true;
				fadeState = 0;
				enabled = true;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (fadingColor)
		{
			// fadeState rises by 6.1 per second, so the fade ends after about 0.16 seconds. Each
			// frame lerps from the current colour, so the change eases out.
			fadeState += Time.deltaTime * 6.1f;
			if (fadeState >= 1)
			{
				ButtonImage.color = InactivaButtonColor;
				fadeState = 1;
				fadingColor = false;
				enabled = false;
			}
			else
			{
				ButtonImage.color = Color.Lerp(ButtonImage.color, InactivaButtonColor, fadeState);
			}
		}
	}

	public void SetButtonText(string newText)
	{
		if (newText == null)
		{
			newText = "";
		}

		if (ButtonText != null)
		{
			ButtonText.text = newText;
		}
	}

	public bool IsClickable()
	{
		// The button counts as clickable only when no blocker is active in the hierarchy and the
		// button is interactable.
		return (ClickBlocker == null || !ClickBlocker.activeInHierarchy) && Button.interactable;
	}
}
