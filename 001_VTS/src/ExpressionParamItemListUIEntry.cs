/*
 * Drives one row of an expression-parameter list: it shows a Live2D parameter's name, range and
 * value, and lets the user set the value by slider or text field and cycle the blend mode with the
 * info button. Initialize must run first, because it seeds the per-blend-mode value cache, sets
 * the range and schedules the delayed slider placement. Slider percent, text input and mode
 * switches all write the shared value field and the cache entry for the current mode, so returning
 * to a mode restores the value last used in it. ApplyIfOn pushes the value into the
 * CubismParameter with the matching blend mode. Update turns a fresh press on the drag handle into
 * ItemClicked, where Ctrl on desktop resets the value.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Lean.Gui;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using VTS;

public class ExpressionParamItemListUIEntry : EnhancedScrollerCellView
{
	/// <summary>
	/// Range for Multiply mode, where the value is a factor rather than a parameter value; also the
	/// starting paramMin/paramMax until setMinMaxBasedOnType runs.
	/// </summary>
	private const float MULT_MIN = -3.0f;
	private const float MULT_MAX = 3.0f;

	/// <summary>
	/// Localized labels shared by every row, filled once by the first Start that finds STRING_MODE
	/// still null.
	/// </summary>
	private static string STRING_MODE;
	private static string STRING_OVERWRITE;
	private static string STRING_MULTIPLY;
	private static string STRING_ADD;

	public LeanToggle OnOffToggle;
	public LeanDrag DragScript;
	public GenericSlider Slider;
	public Camera UICamera;
	public Animator ExpressionParamAnimator;
	public TextMeshProUGUI ParameterName;
	public TextMeshProUGUI ParameterID;
	public TextMeshProUGUI ParameterMin;
	public TextMeshProUGUI ParameterMax;
	public TextMeshProUGUI ValueText;
	public TMP_InputField ValueInputText;
	public GameObject InfoButton;
	public RawImage InfoButtonImage;
	public InfoWindowNamespace.InfoWindow Info;
	public Texture2D Texture_Equals;
	public Texture2D Texture_Add;
	public Texture2D Texture_Multiply;
	public SimpleTooltip InfoButtonTooltip;

	private bool isOn = false;
	private float value = 0.0f;
	private CubismParameter parameter;
	/// <summary>
	/// Slider position in slider units (0..SliderRange), computed in Initialize and ItemClicked and
	/// applied by SetSliderInitial after a delay.
	/// </summary>
	private int sliderAbsoluteInitialValue;
	private bool physicsOutput = false;

	private bool isFiltered = false;

	/// <summary>
	/// Edge detection: ItemClicked fires only on the frame the drag handle goes from released to
	/// pressed, not on every frame it is held.
	/// </summary>
	private bool wasPressedLastFrame = false;

	private float paramMin = MULT_MIN;
	private float paramMax = MULT_MAX;

	private Live2DExpressionParamBlendMode blendMode = Live2DExpressionParamBlendMode.Overwrite;

	private ExpEditorData_ExpressionParameterData data;

	/// <summary>
	/// Last value per blend mode, seeded in Initialize with neutral values: parameter default for
	/// Add and Overwrite, 1 for Multiply, 0 for VTS_Add. Initialize fills it with Add, which throws
	/// on a duplicate key, so a second Initialize on the same instance fails there.
	/// </summary>
	private Dictionary<Live2DExpressionParamBlendMode, float> valueCachePerBlendMode = new();

	private void Start()
	{
		if (STRING_MODE == null)
		{
			STRING_MODE = L.GetString("exp_edit_m_mode");
			STRING_OVERWRITE = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_overwrite"));
			STRING_MULTIPLY = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_multiply"));
			STRING_ADD = STRING_MODE + " " + StringHelper.EmphasisNonBold(L.GetString("exp_edit_m_add"));
		}
	}

	private void Update()
	{
		bool dragging = DragScript.IsCurrentlyPressed();

		if (!wasPressedLastFrame && dragging)
		{
			ItemClicked();
		}

		wasPressedLastFrame = dragging;
	}


	public void Initialize(string name, string ID, CubismParameter representedParameter, bool isPhysicsOutput, bool initiallyOn, float initialValue, Live2DExpressionParamBlendMode paramBlendMode)
	{
		// The early return leaves the row uninitialized, with parameter still null.
		if (ID == null || representedParameter == null)
		{
			Debug.LogError("Cannot add parameter to expression because the ID or parameter object is null.");
			return;
		}

		physicsOutput = isPhysicsOutput;

		if (PlatformHelper.IsSmartphone)
		{
			Destroy(InfoButtonTooltip);
		}
		else
		{
			InfoButtonTooltip.enabled = true;
			InfoButtonTooltip.SetTooltipDataSource(callback_tooltipSource);
		}

		// Physics-output rows keep the Overwrite default and their icon is left as is; ApplyIfOn
		// never writes them.
		if (!physicsOutput)
		{
			InfoButton.transform.localScale = new Vector3(1.17f, 1.17f, 1.00f);
			blendMode = paramBlendMode;
			setIconAccordingToBlendMode();
		}

		valueCachePerBlendMode.Add(Live2DExpressionParamBlendMode.Add, representedParameter.DefaultValue);
		valueCachePerBlendMode.Add(Live2DExpressionParamBlendMode.Overwrite, representedParameter.DefaultValue);
		valueCachePerBlendMode.Add(Live2DExpressionParamBlendMode.Multiply, 1f);
		valueCachePerBlendMode.Add(Live2DExpressionParamBlendMode.VTS_Add, 0f);

		ToggleParamOn(initiallyOn);

		parameter = representedParameter;
		if (name != null && StringHelper.IsNotNullOrEmpty(name))
		{
			ParameterName.text = name;
			ParameterID.text = ID;
		}
		else
		{
			ParameterName.text = ID;
			ParameterID.text = "";
		}

		// Must follow the assignments of blendMode and parameter, since the range depends on both.
		setMinMaxBasedOnType();

		Slider.Initialize(parameter.name, parameter.name, false, false);
		
		if(!initiallyOn)
		{
			OnOffToggle.TurnOff();
		}

		// When off, the parameter default is used instead of initialValue. Example: Overwrite with
		// range 0..1, on, initialValue 1.5 → clamped to 1, percent 1.
		float valueToUse                  = initiallyOn ? initialValue : representedParameter.DefaultValue;
		float valueToUseClamped           = valueToUse.ClampBetween(paramMin, paramMax);
		valueCachePerBlendMode[blendMode] = valueToUseClamped;

		float percent = Mathf.InverseLerp(paramMin, paramMax, valueToUseClamped);
		percent = Mathf.Clamp01(percent);
		SetPercentValue(percent);

		// The slider itself is positioned later by the coroutine started below.
		sliderAbsoluteInitialValue = (int)(percent * Slider.SliderRange);

		ValueInputText.SetTextWithoutNotify(value.ToString());

		StartCoroutine(SetSliderInitial());
	}

	private void setMinMaxBasedOnType()
	{
		// For VTS_Add the range is symmetric around zero using the larger magnitude: min -30 and
		// max 10 give -30..30.
		if(blendMode == Live2DExpressionParamBlendMode.Add || blendMode == Live2DExpressionParamBlendMode.Overwrite)
		{
			paramMin = parameter.MinimumValue;
			paramMax = parameter.MaximumValue;
		}
		else if(blendMode == Live2DExpressionParamBlendMode.Multiply)
		{
			paramMin = MULT_MIN;
			paramMax = MULT_MAX;
		}
		else if (blendMode == Live2DExpressionParamBlendMode.VTS_Add)
		{
			float range = Math.Max(Math.Abs(parameter.MinimumValue), Mathf.Abs(parameter.MaximumValue));
			paramMin = -range;
			paramMax = range;
		}

		ParameterMin.text = paramMin.ToString("0.####");
		ParameterMax.text = paramMax.ToString("0.####");
	}

	/// <summary>
	/// Returns null for physics-output rows; Add and Overwrite share the overwrite label.
	/// </summary>
	private string callback_tooltipSource()
	{
		if(IsPhysicsOutput())
		{
			return null;
		}

		switch(blendMode)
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
	/// Waits 0.1 s and then the end of a frame before placing the slider at the position computed
	/// in Initialize.
	/// </summary>
	private IEnumerator SetSliderInitial()
	{
		yield return new WaitForSeconds(0.1f);
		yield return new WaitForEndOfFrame();
		Slider.SetValueManual(sliderAbsoluteInitialValue);
	}


	public void Delete()
	{
		Destroy(gameObject);
	}


	public void ToggleParamOn(bool setOn)
	{
		ExpressionParamAnimator.SetBool("ShowParam", setOn);
		isOn = setOn;
	}


	public void ToggleFiltered(bool filtered)
	{
		isFiltered = filtered;
		ExpressionParamAnimator.SetBool("Filtered", filtered);
	}
	

	public bool IsOn()
	{
		return isOn;
	}


	public float GetValue()
	{
		return value;
	}


	public float GetDefault()
	{
		return parameter.DefaultValue;
	}


	public string GetID()
	{
		return parameter.Id;
	}


	public Live2DExpressionParamBlendMode GetBlendMode()
	{
		return blendMode;
	}


	public bool IsPhysicsOutput()
	{
		return physicsOutput;
	}

	
	/// <summary>
	/// Maps 0..1 onto the current range, e.g. range -30..30 with 0.25 gives -15, then updates the
	/// cache and both texts without raising the input field's change event.
	/// </summary>
	public void SetPercentValue(float paramPercent)
	{
		value = Mathf.Lerp(paramMin, paramMax, Mathf.Clamp01(paramPercent));

		valueCachePerBlendMode[blendMode] = value;

		ValueText.text = value.ToString("0.##");
		ValueInputText.SetTextWithoutNotify(value.ToString("0.####"));
	}


	/// <summary>
	/// Null or unparsable input puts the previous value back in the field. The slider is then moved
	/// to match: range 0..1, value 0.5 and SliderRange 100 give position 50.
	/// </summary>
	public void SetValueFromTextField(string newValue)
	{
		if (newValue != null && float.TryParse(newValue, out float floatValue))
		{
			value = floatValue.ClampBetween(paramMin, paramMax);
			ValueInputText.SetTextWithoutNotify(value.ToString());
		}
		else
		{
			ValueInputText.SetTextWithoutNotify(value.ToString());
		}

		valueCachePerBlendMode[blendMode] = value;

		int pos = (int)(Mathf.Clamp01(Mathf.InverseLerp(paramMin, paramMax, value)) * Slider.SliderRange);
		Slider.SetValueManual(pos);
	}


	/// <summary>
	/// Off rows and physics-output rows leave the parameter untouched; Add and Overwrite both blend
	/// with Override, VTS_Add with Additive.
	/// </summary>
	public void ApplyIfOn()
    {
		if (isOn == false || physicsOutput)
		{
			return;
		}

		if (blendMode == Live2DExpressionParamBlendMode.Add || blendMode == Live2DExpressionParamBlendMode.Overwrite)
		{
			parameter.BlendToValue(CubismParameterBlendMode.Override, value);
		}
		else if(blendMode == Live2DExpressionParamBlendMode.Multiply)
		{
			parameter.BlendToValue(CubismParameterBlendMode.Multiply, value);
		}
		else if (blendMode == Live2DExpressionParamBlendMode.VTS_Add)
		{
			parameter.BlendToValue(CubismParameterBlendMode.Additive, value);
		}
	}


	/// <summary>
	/// Saves the value under the old mode before switching; modes cycle Add/Overwrite → Multiply →
	/// VTS_Add → Add. Icon and range are then set for the new mode, and the cached value, clamped
	/// to that range, goes through SetValueFromTextField so slider and text follow.
	/// </summary>
	public void InfoButtonClicked()
	{
		if (physicsOutput)
		{
			Info.ShowInfo(L.GetString("physics_output_param_in_expression_e"));
			return;
		}

		valueCachePerBlendMode[blendMode] = value;

		bool isAdd       = blendMode == Live2DExpressionParamBlendMode.Add;
		bool isOverwrite = blendMode == Live2DExpressionParamBlendMode.Overwrite;
		bool isMultiply  = blendMode == Live2DExpressionParamBlendMode.Multiply;
		bool isVTSAdd    = blendMode == Live2DExpressionParamBlendMode.VTS_Add;

		if (isAdd || isOverwrite)
		{
			blendMode = Live2DExpressionParamBlendMode.Multiply;
		}
		else if (isMultiply)
		{
			blendMode = Live2DExpressionParamBlendMode.VTS_Add;
		}
		else if (isVTSAdd)
		{
			blendMode = Live2DExpressionParamBlendMode.Add;
		}

		setIconAccordingToBlendMode();
		setMinMaxBasedOnType();

		float targetValue = valueCachePerBlendMode[blendMode].ClampBetween(paramMin, paramMax);
		SetValueFromTextField(targetValue.ToString());
	}

	private void setIconAccordingToBlendMode()
	{
		if(blendMode == Live2DExpressionParamBlendMode.Add || blendMode == Live2DExpressionParamBlendMode.Overwrite)
		{
			InfoButtonImage.texture = Texture_Equals;
		}
		else if(blendMode == Live2DExpressionParamBlendMode.Multiply)
		{
			InfoButtonImage.texture = Texture_Multiply;
		}
		else if (blendMode == Live2DExpressionParamBlendMode.VTS_Add)
		{
			InfoButtonImage.texture = Texture_Add;
		}
	}


	/// <summary>
	/// Ctrl-click resets to the mode's neutral value (default, 1 for Multiply, 0 for VTS_Add).
	/// Dragging is disabled while the slider is moved and re-enabled by reEnableDragScript after
	/// 0.08 s and the end of a frame.
	/// </summary>
	public void ItemClicked()
	{
		if (PlatformHelper.IsDesktop && Input.GetKey(KeyCode.LeftControl) && isOn)
        {
			DragScript.enabled = false;

			Debug.Log("[ExpressionEditor] CTRL-clicked item \""+ parameter.Id +"\". Resetting to default value (" + parameter.DefaultValue + ").");
			
			float targetValue = parameter.DefaultValue;

			if (blendMode == Live2DExpressionParamBlendMode.Multiply)
			{
				targetValue = 1.0f;
			}
			else if(blendMode == Live2DExpressionParamBlendMode.VTS_Add)
            {
				targetValue = 0.0f;
			}

			float percent = Mathf.InverseLerp(paramMin, paramMax, targetValue);
			percent = Mathf.Clamp01(percent);

			SetPercentValue(percent);

			sliderAbsoluteInitialValue = (int)(percent * Slider.SliderRange);

			ValueInputText.SetTextWithoutNotify(value.ToString());

			Slider.SetValueManual(sliderAbsoluteInitialValue);

			StartCoroutine(reEnableDragScript());
		}
	}


	IEnumerator reEnableDragScript()
	{
		yield return new WaitForSeconds(0.08f);
		yield return new WaitForEndOfFrame();
		DragScript.enabled = true;
	}


	/// <summary>
	/// True only while the slider of an on, unfiltered row is being dragged.
	/// </summary>
	public bool Dragging()
	{
		return isOn && !isFiltered && Slider.IsBeingDragged();
	}


	public void SliderDragStarted()
	{
		ItemClicked();
	}


	/// <summary>
	/// Only sets the toggle and displayed name from the data and clears the ID text; value, mode
	/// and range are not touched.
	/// </summary>
	public void SetData(ExpEditorData_ExpressionParameterData data, int dataIndex)
	{
		bool newOnState = data.IsOn;
		this.data       = data;
		this.dataIndex  = dataIndex;

		OnOffToggle.Set(newOnState);

		ParameterName.text = data.ParamName;
		ParameterID.text   = "";
	}
}
