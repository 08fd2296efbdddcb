/*
 * Shows one expression parameter as a recycled scroller cell, keeping all state (value, blend
 * mode, on state, per-mode value cache) in an ExpEditorData_ExpressionParameterData, so a cell can
 * be rebound to any item through SetData or RefreshCellView. Slider, text field and info button
 * edit data.CurrentValue inside the range the data gives for its blend mode, and keep the cache
 * entry for that mode current. Clicking the cell flips IsOn and passes the tween start to the
 * owner through initializeTween; BeginTween then animates the expand state and reports height
 * changes through updateTween and endTween. Ctrl-click on desktop resets to the blend mode's
 * default, and the edit button hands the data to ExpressionEditorWindow.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Lean.Gui;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using VTS;

public class ExpressionParamView : EnhancedScrollerCellView
{
	private const string EXPANDED_ANIM_PARAM = "expanded";

	/// <summary>
	/// Localized labels shared by all cells, filled once while STRING_MODE is still null.
	/// </summary>
	private static string PHYSICS_PARAMETER;
	private static string STRING_MODE;
	private static string STRING_OVERWRITE;
	private static string STRING_MULTIPLY;
	private static string STRING_ADD;

	public float TweenOpenCloseTime;

	public Tween tween;
	/// <summary>
	/// Owner callbacks given to SetData; updateTween receives data index, cell index, tween
	/// progress and height change.
	/// </summary>
	public Action<ExpEditorData_ExpressionParameterData, int, int> initializeTween;
	public Action<int, int, float, float> updateTween;
	public Action<int, int> endTween;

	public LayoutElement ItemLayoutElement;
	public LeanDrag DragScript;
	public GenericSlider Slider;

	public Animator ExpressionParamAnimator;
	public TextMeshProUGUI ParameterName;
	public TextMeshProUGUI ParameterID;
	public TextMeshProUGUI ValueText;
	public TMP_InputField ValueInputText;
	public GameObject InfoButton;
	public RawImage InfoButtonImage;
	public Texture2D Texture_Questionmark;
	public Texture2D Texture_Equals;
	public Texture2D Texture_Add;
	public Texture2D Texture_Multiply;
	public SimpleTooltip InfoButtonTooltip;
	public GameObject LocalizationButton;
	public StatusIndicator LocalizationStatusIndicator;

	private ExpEditorData_ExpressionParameterData data;

	private void Start()
	{
		prepareLocalization();
	}

	/// <summary>
	/// Also called from SetData because a cell can be bound before its Start has run.
	/// </summary>
	private void prepareLocalization()
	{
		if (STRING_MODE == null)
		{
			PHYSICS_PARAMETER = L.GetString("conf_phys_param_x");
			STRING_MODE = L.GetString("exp_edit_m_mode");
			STRING_OVERWRITE = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_overwrite"));
			STRING_MULTIPLY = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_multiply"));
			STRING_ADD = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_add"));
		}
	}

	public void SetData(ExpEditorData_ExpressionParameterData data, int dataIndex, Action<ExpEditorData_ExpressionParameterData, int, int> initializeTween, Action<int, int, float, float> updateTween, Action<int, int> endTween)
	{
		prepareLocalization();

		LocalizationButton.SetActive(data.GetLocalizationButtonVisible());
		LocalizationStatusIndicator.gameObject.SetActive(data.GetLocalizationStatusIndicatorVisible());
		LocalizationStatusIndicator.SetStatus(data.GetLocalizationStatusIndicatorState());

		this.data           = data;
		this.dataIndex      = dataIndex;
		this.initializeTween= initializeTween;
		this.updateTween    = updateTween;
		this.endTween       = endTween;

		ParameterName.text = data.DisplayedParamName;
		ParameterID.text   = data.ShouldShowParameterID() ? data.DisplayedParamID : string.Empty;

		// Clamped before caching so the cache entry for the current mode holds an in-range value.
		data.CurrentValue = data.CurrentValue.ClampBetween(
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max)
			);

		// TryAdd keeps existing entries, so rebinding overwrites nothing; the current mode is
		// added first so it gets the current value rather than a neutral one.
		data.ValueCachePerBlendMode.TryAdd(data.BlendMode, data.CurrentValue);
		data.ValueCachePerBlendMode.TryAdd(Live2DExpressionParamBlendMode.Add     , data.Live2DParameter.DefaultValue);
		data.ValueCachePerBlendMode.TryAdd(Live2DExpressionParamBlendMode.Overwrite,data.Live2DParameter.DefaultValue);
		data.ValueCachePerBlendMode.TryAdd(Live2DExpressionParamBlendMode.Multiply,1f);
		data.ValueCachePerBlendMode.TryAdd(Live2DExpressionParamBlendMode.VTS_Add, 0f);

		Slider.Initialize(data.ParamName, data.ParamID, false, true);

		// The slider is placed now and again after the end of the frame, via the coroutine started
		// at the end of SetData.
		setSliderAccordingToCurrentValue();
		setMinMaxTextInSliderBasedOnType();

		ValueInputText.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));

		if (data.IsPhysicsParam)
		{
			InfoButton.transform.localScale = new Vector3(0.9f, 0.9f, 1.00f);
			setIconAccordingToBlendMode();
		}
		else
		{
			InfoButton.transform.localScale = new Vector3(1.17f, 1.17f, 1.00f);
			setIconAccordingToBlendMode();
		}

		if (PlatformHelper.IsSmartphone)
		{
			InfoButtonTooltip.enabled = false;
		}
		else
		{
			InfoButtonTooltip.enabled = true;
			InfoButtonTooltip.SetTooltipDataSource(callback_tooltipSource);
		}


		// Snaps height and animator to fully expanded or collapsed without a tween.
		float uiShowStateTarget01 = data.IsOn ? 1f : 0f;
		animateUIOpenClosed(uiShowStateTarget01);

		StartCoroutine(waitOneFrameThenSetSliderAccordingToCurrentValue());
	}

	/// <summary>
	/// Rebinds the same data and callbacks, redoing every step of SetData.
	/// </summary>
	public override void RefreshCellView()
	{
		SetData(data, dataIndex, initializeTween, updateTween, endTween);
	}

	private IEnumerator waitOneFrameThenSetSliderAccordingToCurrentValue()
	{
		yield return new WaitForEndOfFrame();
		setSliderAccordingToCurrentValue();
	}

	/// <summary>
	/// Value is saved and restored around SetValueManual so slider rounding does not replace it:
	/// with range 0..1 and SliderRange 100, 0.123 maps to position 12, which would otherwise come
	/// back as 0.12.
	/// </summary>
	private void setSliderAccordingToCurrentValue()
	{
		int pos = (int)(Mathf.Clamp01(Mathf.InverseLerp(
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max), 
			data.CurrentValue)) 
			* Slider.SliderRange);

		float valuePreChange = data.CurrentValue;

		Slider.SetValueManual(pos);

		data.CurrentValue = valuePreChange;
	}

	/// <summary>
	/// Physics parameters get their own label; Add and Overwrite share the overwrite label.
	/// </summary>
	private string callback_tooltipSource()
	{
		if (data.IsPhysicsParam)
		{
			return PHYSICS_PARAMETER;
		}

		switch (data.BlendMode)
		{
			case Live2DExpressionParamBlendMode.Add:
				return STRING_OVERWRITE;
			case Live2DExpressionParamBlendMode.Overwrite:
				return STRING_OVERWRITE;
			case Live2DExpressionParamBlendMode.Multiply:
				return STRING_MULTIPLY;
			case Live2DExpressionParamBlendMode.VTS_Add:
				return STRING_ADD;
			default:
				return STRING_MODE + " " + StringHelper.EmphasisNonBold("?");
		}
	}

	/// <summary>
	/// Physics parameters show the question mark whatever their blend mode.
	/// </summary>
	private void setIconAccordingToBlendMode()
	{
		if (data.IsPhysicsParam)
		{
			InfoButtonImage.texture = Texture_Questionmark;
			return;
		}

		if(data.BlendMode == Live2DExpressionParamBlendMode.Add || data.BlendMode == Live2DExpressionParamBlendMode.Overwrite)
		{
			InfoButtonImage.texture = Texture_Equals;
			return;
		}

		if(data.BlendMode == Live2DExpressionParamBlendMode.Multiply)
		{
			InfoButtonImage.texture = Texture_Multiply;
			return;
		}

		if(data.BlendMode == Live2DExpressionParamBlendMode.VTS_Add)
		{
			InfoButtonImage.texture = Texture_Add;
			return;
		}
	}

	private void setMinMaxTextInSliderBasedOnType()
	{
		Slider.SetTextMin(data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min).ToString("0.####"));
		Slider.SetTextMax(data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max).ToString("0.####"));
	}

	/// <summary>
	/// Slider callback: only paramPercent is used, mapped onto the current mode's range, e.g.
	/// -30..30 with 0.75 gives 15.
	/// </summary>
	public void ExpressionParamValueChanged(string paramName, int paramRawValue, float paramPercent)
	{
		data.CurrentValue = Mathf.Lerp(
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max), 
			Mathf.Clamp01(paramPercent));

		data.ValueCachePerBlendMode[data.BlendMode] = data.CurrentValue;

		ValueText.text = data.CurrentValue.ToString("0.##");
		ValueInputText.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));
	}

	/// <summary>
	/// Null or unparsable input restores the current value in the field and still moves the slider
	/// to it.
	/// </summary>
	public void SetValueFromTextField(string newValue)
	{
		if (newValue != null && float.TryParse(newValue, out float floatValue))
		{
			data.CurrentValue = floatValue.ClampBetween(
				data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
				data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max));

			ValueInputText.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));
		}
		else
		{
			ValueInputText.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));
		}

		data.ValueCachePerBlendMode[data.BlendMode] = data.CurrentValue;

		int pos = (int)(Mathf.Clamp01(Mathf.InverseLerp(
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max), 
			data.CurrentValue)) 
			* Slider.SliderRange);

		// SetValueManual may call back into ExpressionParamValueChanged, so the entered value is
		// restored afterward.
		float valuePreChange = data.CurrentValue;

		Slider.SetValueManual(pos);

		// Cache and both texts are written again since the slider callback may have changed them.
		data.CurrentValue = valuePreChange;
		data.ValueCachePerBlendMode[data.BlendMode] = data.CurrentValue;
		ValueText.text = data.CurrentValue.ToString("0.##");
		ValueInputText.SetTextWithoutNotify(data.CurrentValue.ToString("0.####"));
	}

	/// <summary>
	/// Saves the value under the old mode, cycles Add/Overwrite → Multiply → VTS_Add → Add, updates
	/// icon and range labels, then restores the new mode's cached value clamped to its range.
	/// </summary>
	public void InfoButtonClicked()
	{
		if (data.IsPhysicsParam)
		{
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("physics_output_param_in_expression_e"));
			return;
		}

		data.ValueCachePerBlendMode[data.BlendMode] = data.CurrentValue;

		bool isAdd       = data.BlendMode == Live2DExpressionParamBlendMode.Add;
		bool isOverwrite = data.BlendMode == Live2DExpressionParamBlendMode.Overwrite;
		bool isMultiply  = data.BlendMode == Live2DExpressionParamBlendMode.Multiply;
		bool isVTSAdd    = data.BlendMode == Live2DExpressionParamBlendMode.VTS_Add;

		if (isAdd || isOverwrite)
		{
			data.BlendMode = Live2DExpressionParamBlendMode.Multiply;
		}
		else if (isMultiply)
		{
			data.BlendMode = Live2DExpressionParamBlendMode.VTS_Add;
		}
		else if (isVTSAdd)
		{
			data.BlendMode = Live2DExpressionParamBlendMode.Add;
		}

		setIconAccordingToBlendMode();
		setMinMaxTextInSliderBasedOnType();

		float targetValue = data.ValueCachePerBlendMode[data.BlendMode].ClampBetween(data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max));

		// Set before the text call so a failed parse of the string still leaves the target value
		// in place.
		data.CurrentValue = targetValue;
		SetValueFromTextField(targetValue.ToString());
	}


	/// <summary>
	/// Filter is reapplied after the toggle; the owner decides when BeginTween runs.
	/// </summary>
	public void CellButton_Clicked()
	{
		data.IsOn = !data.IsOn;
		data.ReApplyCurrentFilter();

		if (initializeTween != null)
		{
			initializeTween.Invoke(data, dataIndex, cellIndex);
		}
	}


	/// <summary>
	/// Off tweens progress 1 → 0, on tweens 0 → 1; TweenType.immediate skips straight to
	/// TweenCompleted.
	/// </summary>
	public void BeginTween()
	{
		if (!data.IsOn)
		{
			animateUIOpenClosed(0);
			if (data.OpenCloseTweenType == TweenType.immediate)
			{
				TweenCompleted();
			}
			else
			{
				StartCoroutine(tween.TweenPosition(data.OpenCloseTweenType, TweenOpenCloseTime, 1, 0, TweenUpdated, TweenCompleted));
			}
		}
		else
		{
			animateUIOpenClosed(0);
			if (data.OpenCloseTweenType == TweenType.immediate)
			{
				TweenCompleted();
			}
			else
			{
				StartCoroutine(tween.TweenPosition(data.OpenCloseTweenType, TweenOpenCloseTime, 0, 1, TweenUpdated, TweenCompleted));
			}
		}
	}


	/// <summary>
	/// delta is the change in progress; with expanded 120, collapsed 40 and delta 0.1 the owner is
	/// told the height changed by 8.
	/// </summary>
	private void TweenUpdated(float newValue, float delta)
	{
		animateUIOpenClosed(newValue);
		if (updateTween != null)
		{
			float deltaHeight = (data.ExpandedSize - data.CollapsedSize) * delta;
			updateTween(dataIndex, cellIndex, newValue, deltaHeight);
		}
	}

	/// <summary>
	/// Animator.Update(0) applies the new float at once instead of on the next frame. minHeight
	/// follows progress: collapsed 40, expanded 120, progress 0.5 → 80.
	/// </summary>
	private void animateUIOpenClosed(float tweenProgress01)
	{
		ExpressionParamAnimator.SetFloat(EXPANDED_ANIM_PARAM, tweenProgress01.Clamp01());
		ExpressionParamAnimator.Update(0f);

		float newHeight           = Mathf.Lerp(data.CollapsedSize, data.ExpandedSize, tweenProgress01);
		ItemLayoutElement.minHeight = newHeight;
    }


	/// <summary>
	/// Ends exactly fully open or closed according to IsOn, then notifies the owner.
	/// </summary>
	private void TweenCompleted()
	{
		if (data.IsOn)
		{
			animateUIOpenClosed(1f);
		}
		else
		{
			animateUIOpenClosed(0f);
		}

		if (endTween != null)
		{
			endTween(dataIndex, cellIndex);
		}
	}

	/// <summary>
	/// Passes the slider drag state to ExpressionEditorWindow through its static setter.
	/// </summary>
	public void SliderDragStartedStopped(bool newDragState)
	{
		ExpressionEditorWindow.SetDraggingSliderInExpressionItem(newDragState);
	}

	public void ItemClicked()
	{
		if (PlatformHelper.IsDesktop && Input.GetKey(KeyCode.LeftControl) && data.IsOn)
		{
			resetToDefault();
		}
	}

	/// <summary>
	/// Takes the blend mode's default, clamps it to the mode's range and applies it through
	/// SetValueFromTextField so slider, text and cache all update.
	/// </summary>
	private void resetToDefault()
	{
		data.CurrentValue  = data.GetDefaultForCurrentBlendMode();
		data.CurrentValue  = data.CurrentValue.ClampBetween(
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Min), 
			data.GetMinOrMaxForCurrentBlendMode(MinOrMax.Max));

		Debug.Log("[ExpressionEditor] CTRL-clicked item \"" + data.ParamID + "\". Resetting to default value for selected blend mode (" + data.CurrentValue + ").");

		SetValueFromTextField(data.CurrentValue.ToString());
	}

	/// <summary>
	/// Looks up the editor window in the scene on every click.
	/// </summary>
	public void Clicked_EditButton()
	{
		FindFirstObjectByType<ExpressionEditorWindow>().UserWantsToEditListItem(data);
	}
}
