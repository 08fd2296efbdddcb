/*
 * Plain data for one list row: its place and list size, two texts, an optional colour marker,
 * selection and highlight flags, callbacks for clicks, slider changes and per-frame updates, and
 * settings for up to two sliders with range, value, label, decimals and an optional sticky
 * default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/**
	Data Object
 */
public class LongListSimpleTextCell_Data
{
	public int OrderInList;
	public int TotalListSize;
	public int Number;
	public string TextA;
	public string TextB;

	public bool UseColorIndicator;
	public string TextColorIndicator;
	public Color? ColorIndicatorColor;

	public Action<LongListSimpleTextCell_Data, bool, List<LongListSimpleTextCell_Data>> ItemClickedEvent;
	public System.Func<LongListSimpleTextCell_Data, string> TextToShowOnSlider;
	public System.Func<LongListSimpleTextCell_Data, string> TextToShowOnInfoBar;
	public Action<LongListSimpleTextCell_View> EveryFrameUpdateFunction;

	public bool Selected;
	public bool Highlighted;

	public int SliderCount;

	public float SliderAMin;
	public float SliderAMax;
	public float SliderAValue;
	public Action<LongListSimpleTextCell_Data, float> SliderAValueChangedCallback;
	public string SliderALabel;
	public int SliderADecimals;

	public float SliderBMin;
	public float SliderBMax;
	public float SliderBValue;
	public Action<LongListSimpleTextCell_Data, float> SliderBValueChangedCallback;
	public string SliderBLabel;
	public int SliderBDecimals;

	public float? SliderAStickyDefault;
	public float? SliderBStickyDefault;
}
