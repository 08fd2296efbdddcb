/*
 * Singleton colour picker window that serves one GenericColorSelectionRequest at a time.
 * ShowForResult copies the request's text, colour, alpha and button options into the UI and opens
 * the window. While the window is open, Update polls the picker every frame and reports each
 * change. Every change, OK and Cancel goes both to ColorChangedEvent, tagged with the request ID,
 * and to the request's own callback if one is set. State lives in static fields, so the latest
 * instance's Awake takes over.
 */
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class GenericColorSelectionWindow : MonoBehaviour
{
	[System.Serializable]
	public class ColorChangedEventType : UnityEvent<GenericRequestEventID, GenericColorSelectionWindowInteractionType, Color>
	{
	}

	public const string DEBUG_TAG = "[ColorSelectionWindow]";

	private static GenericColorSelectionWindow Instance = null;

	private static Color currentColor = Color.white;

	/// <summary>
	/// Only updated while the window is on. On reopening it therefore still holds the last colour
	/// of the previous session, and if the initial colour differs, the first frame reports it as a
	/// new colour.
	/// </summary>
	private static Color colorLastFrame = Color.white;

	private static bool on = false;

	public LeanWindow BaseWindow;

	public RectTransform MainWindowPanel;

	public FlexibleColorPicker ColorPicker;

	public GameObject AlphaPicker;

	public Animator PositionAnimator;

	public TextMeshProUGUI TopText;

	public GameObject CancelButton;

	private static GenericColorSelectionRequest currentRequest;

	private static bool currentRequestIncludesAlpha = false;

	public GameObject PasteButton;

	public TextMeshProUGUI PasteButtonText;

	public ColorChangedEventType ColorChangedEvent;

	public static GenericColorSelectionWindow GetInstance()
	{
		// Logs the error but still returns null when no instance has woken yet.
		if (Instance == null)
		{
			Debug.LogError(DEBUG_TAG + " Tried to access singleton instance before it was initialized.");
		}
		return Instance;
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		initWindow();
	}

	private void Update()
	{
		if (on)
		{
			Color color = ColorPicker.color;
			if (color != colorLastFrame)
			{
				ChangedColor();
			}
			colorLastFrame = color;
		}
	}

	private void initWindow()
	{
		GetComponent<CanvasGroup>().alpha = 0f;
		disableWindow();
		RectTransform component = (RectTransform)base.transform;
		component.SetLeft(0f);
		component.SetRight(0f);
	}

	public void ShowForResult(GenericColorSelectionRequest request)
	{
		if (request == null)
		{
			Debug.LogError(DEBUG_TAG + " Received null request. Skipping.");
			return;
		}
		// A second request while the window is open is refused, and the current request stays in
		// place.
		if (on || BaseWindow.On)
		{
			Debug.LogError(string.Format("{0} Received request with ID {1} but the color selection window is already active. Skipping.", DEBUG_TAG, request.GetID()));
			return;
		}
		currentRequest = request;
		TopText.text = ((request.TopText == null) ? string.Empty : request.TopText);
		ColorPicker.color = request.InitialColor;
		// Without alpha the picker is forced opaque, so an InitialColor alpha of 0.3 becomes 1.
		ColorPicker.SetAlpha(request.IncludeAlpha ? currentRequest.InitialColor.a : 1f);
		CancelButton.SetActive(request.AllowCancel);
		// The paste button appears only when PasteButtonText has visible characters.
		bool flag = request.PasteButtonText != null && !request.PasteButtonText.IsNullOrEmptyOrWhitespace();
		PasteButton.SetActive(flag);
		PasteButtonText.text = (flag ? request.PasteButtonText : string.Empty);
		PositionAnimator.SetBool("OnSide", request.OnSide);
		currentRequestIncludesAlpha = request.IncludeAlpha;
		AlphaPicker.SetActive(currentRequestIncludesAlpha);
		enableWindow();
	}

	public void ClickedButtonOK()
	{
		disableWindow();
		GenericColorSelectionRequest request = currentRequest;
		currentColor = ColorPicker.color;
		ColorChangedEvent.Invoke(request.GetID(), GenericColorSelectionWindowInteractionType.Window_Done_Success, currentColor);
		if (request.ColorUpdateCallback != null)
		{
			request.ColorUpdateCallback(GenericColorSelectionWindowInteractionType.Window_Done_Success, currentColor);
		}
	}

	public void ClickedButtonCancel()
	{
		disableWindow();
		GenericColorSelectionRequest request = currentRequest;
		currentColor = ColorPicker.color;
		// Cancel still reports the picker's current colour, not InitialColor; receivers tell the
		// two outcomes apart by the interaction type.
		ColorChangedEvent.Invoke(request.GetID(), GenericColorSelectionWindowInteractionType.Window_Done_Cancel, currentColor);
		if (request.ColorUpdateCallback != null)
		{
			request.ColorUpdateCallback(GenericColorSelectionWindowInteractionType.Window_Done_Cancel, currentColor);
		}
	}

	public void ClickedPasteFromLastButton()
	{
		// Does nothing unless the request has paste text. Otherwise it loads PreviousColor, made
		// opaque when alpha is off, and reports it at once as a new colour.
		if (currentRequest.PasteButtonText != null)
		{
			ColorPicker.color = currentRequest.PreviousColor;
			ColorPicker.SetAlpha(currentRequest.IncludeAlpha ? currentRequest.PreviousColor.a : 1f);
			ColorPicker.color = currentRequest.PreviousColor;
			ChangedColor();
		}
	}

	public void ChangedColor()
	{
		currentColor = ColorPicker.color;
		ColorChangedEvent.Invoke(currentRequest.GetID(), GenericColorSelectionWindowInteractionType.Window_New_Color, currentColor);
		if (currentRequest.ColorUpdateCallback != null)
		{
			currentRequest.ColorUpdateCallback(GenericColorSelectionWindowInteractionType.Window_New_Color, currentColor);
		}
	}

	private void enableWindow()
	{
		on = true;
		BaseWindow.TurnOn();
	}

	private void disableWindow()
	{
		on = false;
		BaseWindow.TurnOff();
	}

	public static string ColorToHex(Color32 color, bool includeAlpha = false)
	{
		// Each channel becomes two upper-case hex digits: Color32 (255, 128, 0, 255) gives
		// #FF8000, or #FF8000FF with alpha.
		if (includeAlpha)
		{
			return $"#{color.r:X2}{color.g:X2}{color.b:X2}{color.a:X2}";
		}
		return $"#{color.r:X2}{color.g:X2}{color.b:X2}";
	}
}
