/*
 * Drives one row of a multi-selection settings window: SetData stores the row's data, request and
 * owning window, then initialize shapes the row to its entry type (toggle, value slider, text,
 * color, generic button with pop-up list, or range) by destroying the child objects that type does
 * not use. User actions on the row write into the shared MultiSelectionItemData and are reported
 * to the window and to callbacks held in that data. A coroutine applies the initial slider
 * position a few frames later and only then marks the row initialized, which SetVisible waits for
 * before it hides content. For generic buttons, a LongListWidget is loaded through
 * WidgetController, and its lifecycle callbacks keep longListWidgetOpen and the cached widget
 * references in step.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lean.Gui;

public class MultiSelectionItem : MonoBehaviour
{
	/// <summary>
	/// Fallback pop-up list size in pixels, used when the list data returns a non-positive width or
	/// height; the width also feeds the text limit in DefaultButtonTextUpdateFunction.
	/// </summary>
	private const int WIDGET_DEFAULT_SIZE_X = 1000;
	private const int WIDGET_DEFAULT_SIZE_Y = 2300;
	/// <summary>
	/// Every row loads its list widget under this one ID.
	/// </summary>
	private const string BUTTON_GENERIC_LIST_WIDGET_ID = "MultiSelectionItemButtonGenericListWidgetID";

	public VTSWidget LongListWidgetPrefab;
	public SelfDownloadingImage Icon;
	public Mask IconMask;
	public RawImage IconMaskImage;
	public RawImage IconFrame;
	public TextMeshProUGUI FirstTextLine;
	public TextMeshProUGUI SecondTextLine;
	public TextMeshProUGUI ThirdTextLine;
	public LeanToggle OnOffToggle;
	public Animator MultiSelectionItemAnimator;
	public GameObject Info_Questionmark;
	public GameObject Info_ColorDot;
	public RawImage Info_ColorDot_Color;
	public GameObject Info_Verified;
	public GameObject Info_Eye;
	public GameObject Info_Keyboard;
	public GenericSlider Slider;
	public TextMeshProUGUI Value_Min;
	public TextMeshProUGUI Value_Max;
	public TextMeshProUGUI Value_Handle;
	public TMP_InputField Value_Input;
	public TMP_InputField Text_Input;
	public GameObject GenericSelectButtonObject;
	public GameObject GenericSelectButtonBody;
	public GameObject GenericRangeSelector;
	public TextMeshProUGUI GenericSelectButtonText;
	public GameObject ColorSelectorGameObject;
	public Camera UICamera;
	public RectTransform contentTransform;
	public RectTransform mainTransform;
	public RawImage ResetButtonIconImage;
	public GameObject ResetButtonObject;
	public GameObject ScrollViewport;
	public GameObject PreviewTextureBubblePrefab;

	private WidgetController widgetController;
	/// <summary>
	/// Shared data object; most handlers write user changes straight into it, so the window and
	/// callbacks read the same instance.
	/// </summary>
	private MultiSelectionItemData data;
	private MultiSelectionWindowRequest request;
	private float LONG_LIST_WIDGET_FADE_IN_OUT_TIME = 0.13f;
	private MultiSelectionWindow window;
	/// <summary>
	/// Makes the first SetVisible after initialization apply its state even if it matches
	/// currentVisible's default of false.
	/// </summary>
	private bool firstVisibleCheck = true;
	/// <summary>
	/// Slider position in slider units (percentage times Slider.SliderRange), held until
	/// setInitialized can apply it.
	/// </summary>
	private int sliderAbsoluteInitialValue;
	private bool initialized;
	private bool isFiltered;
	/// <summary>
	/// Set by SetFiltered only when a row goes from unfiltered to filtered, and consumed once in
	/// LateUpdate.
	/// </summary>
	private bool wasJustFiltered;
	private bool wasJustUnFiltered;
	private bool currentVisible;
	private bool startedIconDownload;
	/// <summary>
	/// Armed by the first body click and cleared after 0.4 seconds or by a second click.
	/// </summary>
	private bool waitingForDoubleClick;
	private MultiSelectionColorEntry colorEntry;
	/// <summary>
	/// Color saved when the picker opens, so a cancel in ColorUpdate can restore it.
	/// </summary>
	private Color colorWhenSelectionRequestStarted = Color.black;
	/// <summary>
	/// True between callback_WidgetInitialized and callback_WidgetDeleted; gates LateUpdate text
	/// polling and toggle forwarding.
	/// </summary>
	private bool longListWidgetOpen = false;
	/// <summary>
	/// Cell data built for the open list widget; the filter function always starts from this full
	/// list, and it is cleared when the widget is deleted.
	/// </summary>
	private List<LongListSimpleTextCell_Data> listData;
	private VTSWidget loadedWidget;
	private LongListWidget loadedeLongListWidget;
	/// <summary>
	/// Starting value that the first text produced in LateUpdate is compared against.
	/// </summary>
	private string previouslySetWidgetText = "<NO-WIDGET-TEXT-SET>";

	private void Awake()
	{
		widgetController = SingletonMonoBehaviour<WidgetController>.Instance();
	}

	/// <summary>
	/// Null data is logged and ignored, leaving the row uninitialized. window is assigned before
	/// initialize runs because initialize can call ToggleOnOff, which reports to the window.
	/// </summary>
	public void SetData(MultiSelectionWindow multiSelectionWindow, MultiSelectionWindowRequest currentRequest, MultiSelectionItemData newData)
	{
		if (newData != null)
		{
			data = newData;
			request = currentRequest;
			window = multiSelectionWindow;
			initialize();
		}
		else
		{
			MultiSelectionWindow.LogError("Tried to create multi selection UI element based on null data.");
		}
	}

	public void SetVisible(bool newVisible)
	{
		// A filtered row is hidden whatever the caller asks.
		var shouldBeShown = isFiltered ? false : newVisible;

		// NOTE: Until initialized the content stays active.
		if (initialized == false)
		{
			// Content and animator stay active until setInitialized finishes, so the delayed
			// slider setup runs on active objects.
			contentTransform.gameObject.SetActive(true);
			MultiSelectionItemAnimator.enabled = true;
		}
		// NOTE: Make sure that the initial visibility status of a new item is always checked to turn off game objects for optimization.
		else if (shouldBeShown != currentVisible || firstVisibleCheck)
		{
			firstVisibleCheck = false;
			currentVisible = shouldBeShown;
			contentTransform.gameObject.SetActive(shouldBeShown);
			MultiSelectionItemAnimator.enabled = shouldBeShown;
		}

		// NOTE: After we are visible let's download icon if it's enabled.
		if (currentVisible && startedIconDownload == false)
		{
			startedIconDownload = true;
			if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon && data.SelfDownloadingIconURL != null)
			{
				Icon.LoadTextureAsync(data.SelfDownloadingIconURL, 0, data.SelfDownloadingIconScalingType);
			}
		}
	}

	public bool IsVisibleOnUI()
	{
		return mainTransform.IsVisibleFrom(UICamera);
	}

	/// <summary>
	/// Stores the new state and reports it to the window. Value rows keep the animator "On" flag
	/// true whatever the toggle says.
	/// </summary>
	public void ToggleOnOff(bool newToggleState)
	{
		data.CurrentlyOn = newToggleState;
		// NOTE: In value edit mode animation must always be played in reverse if disabled.
		MultiSelectionItemAnimator.SetBool("On", data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value ? true : newToggleState);
		window.ItemWasToggledCallback(this, newToggleState);
	}

	/// <summary>
	/// Maps a 0..1 fraction to the min..max range and updates both value labels. Example: min 0,
	/// max 10, fraction 0.25 gives 2.5; with OnlyIntegers, Convert.ToInt32 rounds half to even, so
	/// 2.5 becomes 2. Out-of-range fractions are clamped first.
	/// </summary>
	public void SetPercentValue(float paramPercent)
	{
		data.CurrentValue = Mathf.Lerp(data.MinValue, data.MaxValue, Mathf.Clamp01(paramPercent));
		if (data.OnlyIntegers)
		{
			data.CurrentValue = (Convert.ToInt32(data.CurrentValue));
		}
		else
		{
			data.CurrentValue = (float)data.CurrentValue;
		}
		// The handle shows at most two decimals and the input field four, so 3.14159 appears as
		// "3.14" and "3.1416".
		Value_Handle.text = data.CurrentValue.ToString("0.##");
		Value_Input.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));
	}

	private void LateUpdate()
	{
		// Runs the collapse again one frame after SetFiltered and also deactivates the content and
		// animator, which SetFiltered itself leaves active.
		if (wasJustFiltered)
		{
			float removeHeight = -22f;
			contentTransform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
			mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, removeHeight);
			contentTransform.gameObject.SetActive(false);
			MultiSelectionItemAnimator.enabled = false;
			wasJustFiltered = false;
		}

		// While the list widget is open, the top-text callback is polled every frame and the
		// widget is only updated when the returned string changes.
		if (longListWidgetOpen)
		{
			if (data != null && data.GenericButtonList != null)
			{
				var generatorFunction = data.GenericButtonList.GetTextCallback();
				if (generatorFunction != null)
				{
					string newWidgetText = generatorFunction?.Invoke(data.GenericButtonList);
					if (previouslySetWidgetText != newWidgetText)
					{
						previouslySetWidgetText = newWidgetText;
						loadedeLongListWidget.UpdateTopText(newWidgetText);
					}
				}
			}
		}
	}

	/// <summary>
	/// The window is told first; the per-item info callback runs after it, when one is set.
	/// </summary>
	public void HelpClicked()
	{
		window.HelpWasClickedCallback(this);

		if (data != null && data.InfoButtonCallback != null)
		{
			if (data != null)
			{
				data.InfoButtonCallback?.Invoke(this);
			}
		}
	}

	/// <summary>
	/// Runs once from SetData. Each entry type keeps only its own input object and destroys the
	/// others, so later code must not use a destroyed child of another type. Steps that depend on
	/// earlier state come last: the initial value setup, the button text refresh and the preview
	/// bubble.
	/// </summary>
	private void initialize()
	{
		widgetController = SingletonMonoBehaviour<WidgetController>.Instance();
		FirstTextLine.text = data.FirstLine == null ? string.Empty : data.FirstLine;
		SecondTextLine.text = data.SecondLine == null ? string.Empty : data.SecondLine;
		ThirdTextLine.text = data.ThirdLine == null ? string.Empty : data.ThirdLine;
		MultiSelectionItemAnimator.SetBool("On", data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value ? true : true);
		// Same condition as toggeableRequestType below: every type except Value, TextRegular,
		// Color, GenericButton and Range shows a toggle.
		MultiSelectionItemAnimator.SetBool("HasToggle", data.SelectionRequestType != MultiSelectionRequestUIEntryType.Value && data.SelectionRequestType != MultiSelectionRequestUIEntryType.TextRegular && data.SelectionRequestType != MultiSelectionRequestUIEntryType.Color && data.SelectionRequestType != MultiSelectionRequestUIEntryType.GenericButton && data.SelectionRequestType != MultiSelectionRequestUIEntryType.Range);
		MultiSelectionItemAnimator.SetBool("HasValue", data.SelectionRequestType != MultiSelectionRequestUIEntryType.OnOff);
		// Keyboard info is drawn through Info_Keyboard further down, so it does not set the
		// HasInfo flag.
		MultiSelectionItemAnimator.SetBool("HasInfo", data.InfoType != MultiSelectionRequestUIInfoType.None && data.InfoType != MultiSelectionRequestUIInfoType.Keyboard);

		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
		{
			if (data.SingleSelectableIsUnSelectable)
			{
				MultiSelectionItemAnimator.SetBool("NonSelectable", true);
			}
			MultiSelectionItemAnimator.SetTrigger("IsSingleSelectableIcon");
		}

		// NOTE: If we're on unmasked mode let's destroy masking components since they're not necessary.
		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon && data.IconType == MultiSelectionRequestUIIconType.Unmasked)
		{
			Destroy(IconMask);
			Destroy(IconMaskImage);
			Destroy(IconFrame.gameObject);
		}

		if (data.ResetButtonTexture != null && ResetButtonIconImage != null)
		{
			ResetButtonIconImage.texture = data.ResetButtonTexture;
		}

		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.TextRegular || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffText)
		{
			// SetTextWithoutNotify fills the field without firing its change events, so
			// initialization does not report a text change.
			Text_Input.SetTextWithoutNotify(data.CurrentText == null ? string.Empty : data.CurrentText);
			MultiSelectionItemAnimator.SetBool("HasText", true);
			if (data.ItemTextValidationType == MultiSelectionRequestUIEntryTextValidationType.Alphanumeric)
			{
				Text_Input.contentType = TMP_InputField.ContentType.Alphanumeric;
			}
			else if (data.ItemTextValidationType == MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
			{
				// Allows only letters, digits and whitespace, with at least one character.
				Text_Input.SetRegexForValidation(@"^[a-zA-Z\d\s]+$");
			}
			else if (data.ItemTextValidationType == MultiSelectionRequestUIEntryTextValidationType.Numeric_Integer)
			{
				Text_Input.contentType = TMP_InputField.ContentType.IntegerNumber;
			}
			Destroy(ColorSelectorGameObject);
			Destroy(GenericSelectButtonObject);
			Destroy(GenericRangeSelector);
		}
		else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Color)
		{
			// The text input's parent object is destroyed, not only the field, for every type that
			// does not take text.
			Destroy(Text_Input.transform.parent.gameObject);
			ColorSelectorGameObject.SetActive(true);
			colorEntry = ColorSelectorGameObject.GetComponent<MultiSelectionColorEntry>();
			colorEntry.SetCurrentColor(data.CurrentColor);
			colorEntry.DataWasUpdated();
			Destroy(GenericSelectButtonObject);
			Destroy(GenericRangeSelector);
		}
		else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.GenericButton || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton)
		{
			Destroy(Text_Input.transform.parent.gameObject);
			GenericSelectButtonObject.SetActive(true);
			var genericButtonDataText = data.GenericButtonText == null ? string.Empty : data.GenericButtonText;
			GenericSelectButtonText.text = genericButtonDataText;

			if (data.GenericButtonTooltip != null)
			{
				var tooltip = GenericSelectButtonBody.AddComponent<SimpleTooltip>();
				tooltip.SetTooltipDataSource(buttonTooltipCallback);
				tooltip.UseInitialText = false;
				tooltip.ShowSpeed = 2.6f;
				tooltip.Visibility = 0.89f;
				tooltip.CursorPositioning = SimpleTooltip.TooltipCursorPositioning.BottomRight;
			}

			if (data.HideResetButtonForGenericButton)
			{
				// With no reset button to leave room for, the generic button is stretched to 3
				// units from the right edge.
				GenericSelectButtonObject.GetComponent<RectTransform>().SetRight(3.0f);
			}

			Destroy(ColorSelectorGameObject);
			Destroy(GenericRangeSelector);
		}
		else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffRange)
		{
			Destroy(Text_Input.transform.parent.gameObject);
			Destroy(ColorSelectorGameObject);
			Destroy(GenericSelectButtonObject);
			GenericRangeSelector.SetActive(true);

			// Every MinMaxSlider call is null-conditional, so a selector without that component is
			// set up without error.
			var minMaxSlider = GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();
			minMaxSlider?.SetMultiSelectionItemID(data.ID);
			minMaxSlider?.SetInfiniteAllowed(data.RangeMaxConsideredInfinite);
			minMaxSlider?.SetOnlyIntegers(data.OnlyIntegers);
			minMaxSlider?.SetRequiredRange(data.RequiredRangeMinimum);

			// InitialRange.Value is read outside the null-conditional chain, so Range rows need an
			// InitialRange. The final false is the same parameter that ResetValueButtonClicked
			// passes as silent.
			minMaxSlider?.SetValues(data.InitialRange.Value.Min, data.InitialRange.Value.Max, data.MinValue, data.MaxValue, false);

			if (data.MinMaxSliderMinTextOverride != null || data.MinMaxSliderMaxTextOverride != null)
			{
				minMaxSlider?.SetLimitTextOverridex(data.MinMaxSliderMinTextOverride, data.MinMaxSliderMaxTextOverride);
			}
		}
		else
		{
			Destroy(Text_Input.transform.parent.gameObject);
			Destroy(ColorSelectorGameObject);
			Destroy(GenericSelectButtonObject);
			Destroy(GenericRangeSelector);
		}

		// The field is nulled after Destroy so that later null checks see the button as gone.
		if (data.DeleteResetButton && ResetButtonObject != null)
		{
			Destroy(ResetButtonObject);
			ResetButtonObject = null;
		}

		bool toggeableRequestType = data.SelectionRequestType != MultiSelectionRequestUIEntryType.Value && data.SelectionRequestType != MultiSelectionRequestUIEntryType.TextRegular && data.SelectionRequestType != MultiSelectionRequestUIEntryType.Color && data.SelectionRequestType != MultiSelectionRequestUIEntryType.GenericButton && data.SelectionRequestType != MultiSelectionRequestUIEntryType.Range;

		// NOTE: Single request with icons should always toggle "off" to false.
		// NOTE: Also ignore toggling if initially on since defaults to this.
		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon || (toggeableRequestType && !data.InitiallyOn))
		{
			OnOffToggle.TurnOff();
			ToggleOnOff(false);
		}

		// Each InfoType keeps only its own indicator and destroys the rest; None destroys all
		// five.
		if (data.InfoType == MultiSelectionRequestUIInfoType.Questionmark)
		{
			Destroy(Info_Eye);
			Destroy(Info_Verified);
			Destroy(Info_ColorDot);
			Destroy(Info_Keyboard);
		}

		if (data.InfoType == MultiSelectionRequestUIInfoType.Eye)
		{
			Destroy(Info_Questionmark);
			Destroy(Info_Verified);
			Destroy(Info_ColorDot);
			Destroy(Info_Keyboard);
		}

		if (data.InfoType == MultiSelectionRequestUIInfoType.ColorDot)
		{
			Destroy(Info_Eye);
			Destroy(Info_Questionmark);
			Destroy(Info_Verified);
			Destroy(Info_Keyboard);
			Info_ColorDot_Color.color = data.ColorDotColor;
		}

		if (data.InfoType == MultiSelectionRequestUIInfoType.Verified)
		{
			Destroy(Info_Eye);
			Destroy(Info_Questionmark);
			Destroy(Info_ColorDot);
			Destroy(Info_Keyboard);
		}

		if (data.InfoType == MultiSelectionRequestUIInfoType.Keyboard)
		{
			Destroy(Info_Eye);
			Destroy(Info_Questionmark);
			Destroy(Info_Verified);
			Destroy(Info_ColorDot);
			// Unlike the other indicators, the keyboard icon is switched on explicitly here.
			Info_Keyboard.SetActive(true);

			if (data.InfoButtonTooltip != null)
			{
				var tooltip = Info_Keyboard.AddComponent<SimpleTooltip>();
				tooltip.SetTooltipDataSource(infoButtonTooltipCallback);
				tooltip.UseInitialText = false;
				tooltip.ShowSpeed = 2.7f;
				tooltip.Visibility = 0.91f;
				tooltip.CursorPositioning = SimpleTooltip.TooltipCursorPositioning.BottomRight;
			}
		}

		if (data.InfoType == MultiSelectionRequestUIInfoType.None)
		{
			Destroy(Info_Eye);
			Destroy(Info_Questionmark);
			Destroy(Info_Verified);
			Destroy(Info_ColorDot);
			Destroy(Info_Keyboard);
		}

		if (data.SelectionRequestType != MultiSelectionRequestUIEntryType.OnOff)
		{
			Value_Min.text = data.MinValue.ToString("0.####");
			Value_Max.text = data.MaxValue.ToString("0.####");
		}

		// The slider is set up for every type, including those whose min and max labels were left
		// unset.
		Slider.Initialize(data.ID.ToString(), data.ID.ToString(), false, false);

		// NOTE: Initial value calculations, this should always run last.
		var clampedValue = MathExtensions.ClampBetween(data.InitialValue, data.MinValue, data.MaxValue);
		var valuePercentage = Mathf.Clamp01(Mathf.InverseLerp(data.MinValue, data.MaxValue, clampedValue));
		SetPercentValue(valuePercentage);
		sliderAbsoluteInitialValue = (int)(valuePercentage * Slider.SliderRange);
		// The input field then shows the initial value as given, not the clamped value written by
		// SetPercentValue.
		Value_Input.SetTextWithoutNotify(data.InitialValue.ToString());

		// Fills the generic button's text from the list data before the row is first shown; the
		// call does nothing for other types.
		dataChangedUpdateLongListWidgetButton();

		if (data.TexturePreviewCallback != null)
		{
			// The preview bubble is created as a child of this row and receives the scroll
			// viewport along with the data.
			var previewGameObject = Instantiate(PreviewTextureBubblePrefab, this.transform);
			var previewBubble = previewGameObject.GetComponent<PreviewBubble>();
			previewBubble.Initialize(this, ScrollViewport, data);
		}

		StartCoroutine(setInitialized());
	}

	/// <summary>
	/// Tooltip text source that is called again each time the tooltip needs text; it returns null
	/// when there is no data or no tooltip callback.
	/// </summary>
	private string buttonTooltipCallback()
	{
		if (data != null && data.GenericButtonTooltip != null)
		{
			return data.GenericButtonTooltip.Invoke(this);
		}
		else
		{
			return null;
		}
	}

	private string infoButtonTooltipCallback()
	{
		if (data != null && data.InfoButtonTooltip != null)
		{
			return data.InfoButtonTooltip.Invoke(this);
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Waits for the end of the frame, 0.07 seconds and another frame end before it moves the
	/// slider and sets initialized. Until then SetVisible keeps the content active and
	/// IsInitialized reports false.
	/// </summary>
	private IEnumerator setInitialized()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.07f);
		Slider.SetValueManual(sliderAbsoluteInitialValue);
		yield return new WaitForEndOfFrame();
		initialized = true;
	}
	
	/// <summary>
	/// Parses typed text, clamps it to min..max and echoes the result back. Unparseable or null
	/// text restores the previous value. Example: min 0, max 10, "15" becomes 10 and the slider
	/// moves to SliderRange; "abc" leaves CurrentValue unchanged.
	/// </summary>
	public void SetValueFromTextField(string newValue)
	{
		float newValueConvertedToFloat;

		if (newValue != null && float.TryParse(newValue, out newValueConvertedToFloat))
		{
			data.CurrentValue = MathExtensions.ClampBetween(newValueConvertedToFloat, data.MinValue, data.MaxValue);
			Value_Input.SetTextWithoutNotify(data.CurrentValue.ToString());
		}
		else
		{
			Value_Input.SetTextWithoutNotify(data.CurrentValue.ToString());
		}

		// The slider is always set to match CurrentValue, whether or not parsing succeeded.
		int sliderValue = (int)(Mathf.Clamp01(Mathf.InverseLerp(data.MinValue, data.MaxValue, data.CurrentValue)) * Slider.SliderRange);
		Slider.SetValueManual(sliderValue);
	}

	public void SetFiltered(bool filterItem)
	{
		// True only on a change from unfiltered to filtered, so repeated calls with true do not
		// collapse the row again in LateUpdate.
		wasJustFiltered =  isFiltered ? false : filterItem;
		wasJustUnFiltered = isFiltered && filterItem == false;
		isFiltered = filterItem;

		if (filterItem)
		{
			// The row is flattened by scaling its content to zero height and setting a negative
			// height.
			float removeHeight = -22.0f;
			contentTransform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
			mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, removeHeight);
		}
		else
		{
			contentTransform.localScale = Vector3.one;
			// Restores 244 for an expanded value row that is currently on, otherwise 133; rows
			// with other layouts are also set to one of these two heights.
			float originalHeight = (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffValue) && data.CurrentlyOn ? 244 : 133;
			mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, originalHeight);
		}
	}

	/// <summary>
	/// Restores the default for the row's type unless DoNotResetWhenResetButtonClicked is set.
	/// ResetButtonCallback still fires either way.
	/// </summary>
	public void ResetValueButtonClicked()
	{
		if (data.DoNotResetWhenResetButtonClicked == false)
		{
			if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffValue)
			{
				// Goes through the text-field path so the default is clamped and the slider moves
				// with it.
				SetValueFromTextField(data.DefaultValue.ToString());
			}
			else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.TextRegular || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffText)
			{
				string defaultText = data.DefaultText;
				// Assigns text with notification, then reports both the change and the finished
				// edit, as a finished edit by the user would.
				Text_Input.text = defaultText;
				SetFreeTextInput(defaultText);
				textInputDone(defaultText);
			}
			else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Color)
			{
				Color newColor = data.DefaultColor;
				colorEntry.SetCurrentColor(newColor);
				colorEntry.DataWasUpdated();
				ItemColorWasChanged();
			}
			else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.GenericButton || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton)
			{
				// Resetting a generic button clears every selection in its list, refreshes the
				// button text and any open widget, then reports PressedReset.
				if (data.HideResetButtonForGenericButton == false)
				{
					if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton && data.CurrentlyOn == false)
					{
						Debug.LogError($"[MultiSelectionWindow] Clicked generic button reset button but list item was disabled. Ignoring.");
					}
					else
					{
						// NOTE: Deselect all list entries and refresh the open widget.
						if (data.GenericButtonList != null && data.GenericButtonList.GetItems() != null)
						{
							foreach (var item in data.GenericButtonList.GetItems())
							{
								item.IsSelected = false;
							}
							dataChangedUpdateLongListWidgetButton();
							if (longListWidgetOpen && loadedeLongListWidget != null)
							{
								loadedeLongListWidget.UpdateViews();
							}
						}
						data.GenericButtonCallback?.Invoke(this, MultiSelectionItemGenericButtonInteractionType.PressedReset);
					}
				}
			}
			else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffRange)
			{
				bool silent = true;
				var minMaxSlider = GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();
				minMaxSlider?.SetMultiSelectionItemID(data.ID);
				minMaxSlider?.SetOnlyIntegers(data.OnlyIntegers);
				minMaxSlider?.SetRequiredRange(data.RequiredRangeMinimum);
				// silent is passed as true here.
				minMaxSlider?.SetValues(data.DefaultRange.Value.Min, data.DefaultRange.Value.Max, data.MinValue, data.MaxValue, silent);
			}
		}

		if (data.ResetButtonCallback != null)
		{
			data.ResetButtonCallback.Invoke(this);
		}
	}

	/// <summary>
	/// Opens the shared color picker on the side, starting from the current color. Picker updates
	/// come back through ColorUpdate.
	/// </summary>
	public void ColorButtonClickedInItem()
	{
		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Color)
		{
			colorWhenSelectionRequestStarted = colorEntry.GetCurrentColor();

			var colorSelectionData = new GenericColorSelectionRequest();
			colorSelectionData.AllowCancel = true;
			colorSelectionData.InitialColor = colorEntry.GetCurrentColor();
			colorSelectionData.PreviousColor = colorEntry.GetCurrentColor();
			colorSelectionData.OnSide = true;
			colorSelectionData.PasteButtonText = null;
			colorSelectionData.IncludeAlpha = data.ColorIncludeAlpha;
			colorSelectionData.ColorUpdateCallback = (interaction, selectedColor) =>
			{
				ColorUpdate(interaction, selectedColor);
			};
			GenericColorSelectionWindow.GetInstance().ShowForResult(colorSelectionData);
		}
	}
	
	/// <summary>
	/// An OnOffGenericButton that is switched off logs and ignores the click. Otherwise the button
	/// callback runs first and the list widget opens after it, when list data is present.
	/// </summary>
	public void GenericButtonClickedInItem()
	{
		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.GenericButton || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton)
		{
			if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton && data.CurrentlyOn == false)
			{
				Debug.LogError($"[MultiSelectionWindow] Clicked generic button but list item was disabled. Ignoring.");
				return;
			}
			data.GenericButtonCallback?.Invoke(this, MultiSelectionItemGenericButtonInteractionType.PressedButton);

			if (data.GenericButtonList != null)
			{
				showSelectionListForGenericButton();
			}
		}
	}

	/// <summary>
	/// Every picker update, including live ones, is written to the entry and reported. A cancel
	/// restores the color saved when the picker opened instead of using the color passed in.
	/// </summary>
	public void ColorUpdate(GenericColorSelectionWindowInteractionType interaction, Color selectedColor)
	{
		if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Color && colorEntry != null)
		{
			// NOTE: If opacity is not supported clear alpha before storing the color so callbacks receive the correct value.
			if (data.ColorIncludeAlpha == false)
			{
				selectedColor.a = 1.0f;
			}
			if (interaction == GenericColorSelectionWindowInteractionType.Window_Done_Cancel)
			{
				colorEntry.SetCurrentColor(colorWhenSelectionRequestStarted);
			}
			else
			{
				colorEntry.SetCurrentColor(selectedColor);
			}
			colorEntry.DataWasUpdated();
			ItemColorWasChanged();
		}
	}

	/// <summary>
	/// Reads the color back from the entry, so the stored value reflects whatever the entry holds,
	/// including alpha forced to 1 in ColorUpdate.
	/// </summary>
	public void ItemColorWasChanged()
	{
		data.CurrentColor = colorEntry.GetCurrentColor();
		window.ItemColorWasChangedCallback(this, data.CurrentColor);
		if (data.ColorUpdatedCallback != null)
		{
			data.ColorUpdatedCallback?.Invoke(this, data.CurrentColor);
		}
	}

	public void SetFreeTextInput(string newText)
	{
		data.CurrentText = newText;
		window.ItemTextWasChangedCallback(this, newText);
	}

	/// <summary>
	/// Trims surrounding whitespace and writes the trimmed text back without firing field events,
	/// then reports it both as a change and as a finished edit.
	/// </summary>
	public void FreeTextInputDone(string newText)
	{
		newText = newText.Trim();
		Text_Input.SetTextWithoutNotify(newText);
		SetFreeTextInput(newText);
		textInputDone(newText);
	}

	private void textInputDone(string newText)
	{
		window.ItemTextChangeDoneCallback(this, newText);
	}

	/// <summary>
	/// The window hears every click. When the request enables double-click submit, a second click
	/// within 0.4 seconds also reports a submit.
	/// </summary>
	public void ItemBodyClicked()
	{
		window.ItemBodyWasClickedCallback(this);

		if (request.DoubleClickTriggersSubmit)
		{
			if (waitingForDoubleClick)
			{
				// CancelInvoke and Invoke find the method by its name string, so renaming
				// canceDoubleClick without updating these strings would stop the timer from
				// resetting.
				CancelInvoke("canceDoubleClick");
				waitingForDoubleClick = false;
				window.ItemBodyWasDoubleClickSubmittedCallback(this);
			}
			else
			{
				waitingForDoubleClick = true;
				Invoke("canceDoubleClick", 0.4f);
			}
		}
	}

	private void canceDoubleClick()
	{
		waitingForDoubleClick = false;
	}

	/* @returns: Boolean indicating if MultiSelectionItem element is filtered out from showing in the UI currently.
	 */
	public bool GetFiltered()
	{
		return isFiltered;
	}
	
	public MultiSelectionItemData GetData()
	{
		return data;
	}

	public GenericRequestEventID GetID()
	{
		return data.ID;
	}

	public bool IsInitialized()
	{
		return initialized;
	}

	/* NOTE: Dragging here refers to slider getting dragged.
	 */
	public bool Dragging()
	{
		// True only for a row that is on and not filtered. A row without a slider counts as
		// dragging.
		return (data.CurrentlyOn && isFiltered == false && (Slider == null || Slider.IsBeingDragged()));
	}
	
	/// <summary>
	/// Loads the list widget and fills it with one cell per list entry. Returns false and logs when
	/// the widget controller gives back null. The rest of the setup, including longListWidgetOpen,
	/// happens in callback_WidgetInitialized.
	/// </summary>
	private bool showSelectionListForGenericButton()
	{
		Vector2 sizeOverride = data.GenericButtonList.GetSizeOverride();
		sizeOverride.x = sizeOverride.x <= 0 ? WIDGET_DEFAULT_SIZE_X : sizeOverride.x;
		sizeOverride.y = sizeOverride.y <= 0 ? WIDGET_DEFAULT_SIZE_Y : sizeOverride.y;
		Vector2? initialPositionOverride = data.GenericButtonList.GetPositionOverride();
		// Without a stored position the widget opens at (100, 100).
		if (initialPositionOverride == null || initialPositionOverride.HasValue == false)
		{
			initialPositionOverride = new Vector2(100, 100);
		}
		
		VTSWidgetStartOptions widgetOptions = new VTSWidgetStartOptions
		{
			WidgetID = BUTTON_GENERIC_LIST_WIDGET_ID,
			FadeTime = LONG_LIST_WIDGET_FADE_IN_OUT_TIME,
			AllowDragging = data.GenericButtonList.IsDraggable(),
			InitialPosition = initialPositionOverride.Value,
			SizeOverridePixels = sizeOverride,
			WidgetPrefab = LongListWidgetPrefab,
			Show_DragIndicator = data.GenericButtonList.CheckAndDecreaseDragIndicator(),
			Show_HelpButton = data.GenericButtonList.GetHelpText() != null,
			Show_CloseButton = data.GenericButtonList.HasCloseButtonX(),
			Text_HelpWindow = data.GenericButtonList.GetHelpText(),
			URL_HelpWindow = data.GenericButtonList.GetHelpURL(),
			Callback_HelpButton = callback_HelpClicked,
			Callback_CloseButton = callback_CloseButtonXClicked,
			Callback_WidgetInitialized = callback_WidgetInitialized,
			Callback_WidgetClosed = callback_WidgetDeleted,
		};
		loadedWidget = widgetController.LoadWidget(widgetOptions);

		if (loadedWidget != null)
		{
			loadedeLongListWidget = (LongListWidget)loadedWidget.GetMainScript();
			// The before-creating callback runs before the entries are read, so it can change the
			// items that get turned into cells.
			data.GenericButtonList.GetBeforeCreatingListCallback()?.Invoke(data.GenericButtonList);
			listData = new List<LongListSimpleTextCell_Data>();
			foreach (var listEntry in data.GenericButtonList.GetItems())
			{
				var newItemData = new LongListSimpleTextCell_Data()
				{
					TextA = listEntry.FirstLine,
					TextB = listEntry.SecondLine,
					Selected = listEntry.IsSelected,
					SliderCount = listEntry.SliderCount,
					SliderAMin = listEntry.SliderAMin,
					SliderAMax = listEntry.SliderAMax,
					SliderAValue = listEntry.SliderAValue,
					SliderAValueChangedCallback = (LongListSimpleTextCell_Data cellData, float newValue) =>
					{
						listEntry.SliderAValue = newValue;
						listEntry.SliderAValueChangedCallback?.Invoke(listEntry, newValue);
					},
					SliderBMin = listEntry.SliderBMin,
					SliderBMax = listEntry.SliderBMax,
					SliderBValue = listEntry.SliderBValue,
					SliderBValueChangedCallback = (LongListSimpleTextCell_Data cellData, float newValue) =>
					{
						listEntry.SliderBValue = newValue;
						listEntry.SliderBValueChangedCallback?.Invoke(listEntry, newValue);
					},
					SliderALabel = listEntry.SliderALabel,
					SliderADecimals = listEntry.SliderADecimals,
					SliderBLabel = listEntry.SliderBLabel,
					SliderBDecimals = listEntry.SliderBDecimals,
					SliderAStickyDefault = listEntry.SliderAStickyDefault,
					SliderBStickyDefault = listEntry.SliderBStickyDefault,
					ItemClickedEvent = (LongListSimpleTextCell_Data clickedCellData, bool wasOnlyHighlight, List<LongListSimpleTextCell_Data> allCellDatas) =>
					{
						callback_ClickedLongListItem(clickedCellData, listEntry);
					},
				};
				listData.Add(newItemData);
			}
			// Filtering is offered only if at least one text column is searchable; OK, cancel and
			// toggle handlers are passed only when the list data asks for them.
			System.Action<string> filterFunction = data.GenericButtonList.UseFilterA() || data.GenericButtonList.UseFilterB() ? longListFilterFunction : null;
			System.Action saveBtnFunction = data.GenericButtonList.HasOKButton() ? callback_SaveClicked : null;
			System.Action cancelBtnFunction = data.GenericButtonList.HasCancelButton() ? callback_CancelClicked : null;
			string okBtnText = data.GenericButtonList.GetOkButtonText();
			string cancelBtnText = data.GenericButtonList.GetCancelButtonText();
			string initToggleText = data.GenericButtonList.GetInitToggleText();
			if (initToggleText == null)
			{
				initToggleText = string.Empty;
			}
			bool initToggleState = data.GenericButtonList.GetInitToggleState();
			System.Action<bool> toggleFunction = data.GenericButtonList.GetToggleCallback() != null ? callback_ToggleToggled : null;
			System.Action<List<LongListSimpleTextCell_Data>, LeanButtonData, LeanButtonData> dropdownValueChanged = null;

			// NOTE: This will refresh widget text on next update by changing it content.
			previouslySetWidgetText = StringHelper.GetRandomString(16);
			// A maximum of exactly 1 means single selection; any other value, including 0, allows
			// multi-select.
			bool allowMultiSelect = data.GenericButtonList.GetMaxAllowedItems() != 1;
			loadedeLongListWidget.SetInitialData("<REPLACED-BY-CALLBACK>", okBtnText, cancelBtnText, listData, filterFunction, saveBtnFunction, cancelBtnFunction, dropdownValueChanged, toggleFunction, initToggleState, initToggleText, true, allowMultiSelect, false, false, "0", "1");
			data.GenericButtonList.GetOpenedCallback()?.Invoke(data.GenericButtonList);
			return true;
		}
		else
		{
			MultiSelectionWindow.LogError($"Failed to load LongListWidget.");
			return false;
		}
	}

	/// <summary>
	/// Builds button text from the selected items: the first item's button text, cut short by
	/// CensorAfterXChars, plus a count of the others. Example: three selected items whose first
	/// text is "A" give "A (+2)". An empty selection gives "-". Any selected item with HasIssue
	/// adds an enlarged bold warning sign in front.
	/// </summary>
	public static string DefaultButtonTextUpdateFunction(MultiSelectionLongListGenericSelectionData data)
	{
		var texts = data.GetItems().Where(x => x.IsSelected == true).Select(x => x.TextToShowOnButtonIfThisIsSelected).ToList();
		bool showIssue = data.GetItems().Any(x => x.IsSelected == true && x.HasIssue == true);
		string text = string.Empty;
		int remainingItems = 0;
		if (texts.Count == 0)
		{
			text = "-";
			remainingItems = 0;
		}
		else
		{
			text = texts[0];
			if (text == null)
			{
				text = string.Empty;
			}
			remainingItems = texts.Count - 1;
		}
		text = StringHelper.CensorAfterXChars(text, string.Empty, WIDGET_DEFAULT_SIZE_X, 16, "...");
		// If client has defined issue area active show issue indicator.
		if (showIssue)
		{
			text = StringHelper.SizePercent(StringHelper.Bold("⚠"), 118) + "   " + text;
		}
		if (remainingItems > 0)
		{
			text = text + string.Format(" (+{0})", remainingItems);
		}
		return text;
	}

	/// <summary>
	/// Ignored unless the widget is open. The stored toggle state is updated before the callback
	/// runs, so the callback reads the new state.
	/// </summary>
	private void callback_ToggleToggled(bool newToggleState)
	{
		if (longListWidgetOpen)
		{
			if (data != null && data.GenericButtonList != null && data.GenericButtonList.GetToggleCallback() != null)
			{
				// NOTE: Keep data in sync with clicks.
				data.GenericButtonList.SetNewToggleState(newToggleState);
				data.GenericButtonList.GetToggleCallback().Invoke(data.GenericButtonList, newToggleState);
			}
		}
	}

	/// <summary>
	/// clickedCellData.Selected already holds the new state, and selections counts entries before
	/// this one is set. In multi-select, example max 3 with 3 selected: 3 + 1 &gt; 3, so the cell
	/// is reverted and a limit notice is pushed. With max 0 every selection is refused. In
	/// single-select every other selected entry is cleared and told through its ClickCallback.
	/// </summary>
	private void callback_ClickedLongListItem(LongListSimpleTextCell_Data clickedCellData, MultiSelectionLongListGenericSelectionDataItem relatedLongListEntry)
	{
		if (clickedCellData.Selected == true)
		{
			int allowedMaximumSelections = data.GenericButtonList.GetMaxAllowedItems();
			bool allowClickAll = allowedMaximumSelections != 1;
			int selections = data.GenericButtonList.GetItems().Count(x => x.IsSelected == true);
			if (allowClickAll)
			{
				// If multiple selections were previously available, but user has reached the max limit.
				if (selections + 1 > allowedMaximumSelections)
				{
					clickedCellData.Selected = false;
					string additionalText = StringHelper.GetWithAlphaModified(string.Format("({0})", allowedMaximumSelections), 0.382f);
					SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatSadge, L.GetString("g_limit_reached") + "  " + additionalText, 0, 1.63f, false, "<MSI-LLW-IP>", true);
				}
			}
			else
			{
				// NOTE: Clear all other states.
				foreach (var item in data.GenericButtonList.GetItems())
				{
					if (item == null)
					{
						continue;
					}
					if (item.IsSelected)
					{
						item.IsSelected = false;
						item.ClickCallback?.Invoke(item, false);
					}
				}
			}
		}
		// The entry follows the cell's final state, which can have been reverted above, and the
		// button text is rebuilt afterwards.
		relatedLongListEntry.IsSelected = clickedCellData.Selected;
		relatedLongListEntry.ClickCallback?.Invoke(relatedLongListEntry, clickedCellData.Selected);
		dataChangedUpdateLongListWidgetButton();
	}

	private void callback_WidgetInitialized(VTSWidget widget)
	{
		// The click blocker on the window is turned on here and off in callback_WidgetDeleted,
		// under the same list setting.
		if (data.GenericButtonList.ShouldShowClickBlockerOnMultiSelectionWindow())
		{
			window.SetClickBlocker(true);
		}
		longListWidgetOpen = true;
		dataChangedUpdateLongListWidgetButton();
	}

	/// <summary>
	/// Clears every reference to the closed widget and stores where it closed, from which the list
	/// data can supply the position for the next open.
	/// </summary>
	private void callback_WidgetDeleted(VTSWidget closedWidget, Vector2 closedPosition)
	{
		if (data.GenericButtonList.ShouldShowClickBlockerOnMultiSelectionWindow())
		{
			window.SetClickBlocker(false);
		}
		longListWidgetOpen = false;
		loadedWidget = null;
		loadedeLongListWidget = null;
		listData = null;
		data.GenericButtonList.WidgetClosedAtPosition(closedPosition);
	}

	private void callback_HelpClicked(VTSWidget widget)
	{
		data.GenericButtonList.GetHelpCallback()?.Invoke(data.GenericButtonList);
		dataChangedUpdateLongListWidgetButton();
	}

	private void callback_CancelClicked()
	{
		data.GenericButtonList.GetDoneCallback()?.Invoke(data.GenericButtonList, MultiSelectionLongListGenericSelectionDataResult.Canceled);
		// Reports Canceled to the done callback before deleting the widget through the controller.
		widgetController.DeleteWidget(loadedWidget.GetWidgetID());
		dataChangedUpdateLongListWidgetButton();
	}

	private void callback_SaveClicked()
	{
		data.GenericButtonList.GetDoneCallback()?.Invoke(data.GenericButtonList, MultiSelectionLongListGenericSelectionDataResult.Success);
		// Same order as cancel, reporting Success instead.
		widgetController.DeleteWidget(loadedWidget.GetWidgetID());
		dataChangedUpdateLongListWidgetButton();
	}

	/// <summary>
	/// Reports ClosedX but does not call DeleteWidget itself.
	/// </summary>
	private void callback_CloseButtonXClicked(VTSWidget widget)
	{
		data.GenericButtonList.GetDoneCallback()?.Invoke(data.GenericButtonList, MultiSelectionLongListGenericSelectionDataResult.ClosedX);
		dataChangedUpdateLongListWidgetButton();
	}

	/// <summary>
	/// Filters the full cell list every time, not the last filtered result. Matching is
	/// case-insensitive on whichever text columns are enabled. An empty or null filter matches
	/// every cell that has text in an enabled column.
	/// </summary>
	private void longListFilterFunction(string userProvidedFilter)
	{
		if (userProvidedFilter == null)
		{
			userProvidedFilter = string.Empty;
		}
		userProvidedFilter = userProvidedFilter.Trim();
		bool filterA = data.GenericButtonList.UseFilterA();
		bool filterB = data.GenericButtonList.UseFilterB();
		var filteredData = listData.Where(x => (filterA == true && x.TextA != null && x.TextA.Contains(userProvidedFilter, StringComparison.OrdinalIgnoreCase) == true) || (filterB == true && x.TextB != null && x.TextB.Contains(userProvidedFilter, StringComparison.OrdinalIgnoreCase) == true)).ToList();
		loadedeLongListWidget.UpdateActiveData(filteredData);
	}

	/// <summary>
	/// Only generic-button rows are affected; without a text callback the button keeps its current
	/// text, and a null result clears it.
	/// </summary>
	private void dataChangedUpdateLongListWidgetButton()
	{
		if (data != null && (data.SelectionRequestType == MultiSelectionRequestUIEntryType.GenericButton || data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffGenericButton))
		{
			if (data.GenericButtonList != null)
			{
				var textGetter = data.GenericButtonList.GetButtonTextCallback();
				if (textGetter != null)
				{
					var buttontext = textGetter?.Invoke(data.GenericButtonList);
					if (buttontext == null)
					{
						buttontext = string.Empty;
					}
					GenericSelectButtonText.text = buttontext;
				}
			}
		}
	}
}
