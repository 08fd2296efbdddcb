using Live2D.Cubism.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the animation-creator window from a recording, keeps the smoothing and on/off state of
/// each parameter, and writes the chosen parameters to a .motion3.json file in the recording's
/// folder when the user confirms.
/// </summary>
public class Motion3Creator : MonoBehaviour, IMultiSelectionWindowResultReceiver
{
	/// <summary>
	/// Smoothing for every curve starts here and the per-parameter sliders run from MIN to MAX;
	/// setParamInAnimationGraphArea clamps any slider value into 0..1.
	/// </summary>
	private const float DEFAULT_CURVE_SMOOTHING = 0.2f;
	private const float MIN_CURVE_SMOOTHING = 0;
	private const float MAX_CURVE_SMOOTHING = 1;

	public AnimationPreviewWindow DataPreviewWindow;
	public BezierFitter Fitter;
	public InfoWindowNamespace.InfoWindow InformationWindow;
	public VTubeStudioModelLoader ModelLoader;

	private string currentFileName = string.Empty;

	/// <summary>
	/// Current animation creation request - contains references to relevant entries
	/// </summary>
	private MultiSelectionWindowRequest animationCreationRequest = null;

	/// <summary>
	/// Data of current animation to save
	/// </summary>
	private static CubismParamTimeSeriesStore currentData = null;

	/// <summary>
	/// Currently shown parameter
	/// </summary>
	private CubismParamTimeSeries currentlyShownParameter = null;

	/// <summary>
	/// Parameter shown in the graph when the window opens: the first one with movement, or else the
	/// first parameter in the list.
	/// </summary>
	private CubismParamTimeSeries firstParam = null;

	// Currently loaded model
	private VTubeStudioModel vtsModel = null;

	/// <summary>
	/// Returns without changing any state when the recording is null, has no parameters, or lasts
	/// under 0.0001 seconds, so an earlier request stays as it was.
	/// </summary>
	public void ShowData(CubismParamTimeSeriesStore recording)
	{
		if (recording == null || recording.parameters == null || recording.parameters.IsEmpty() || recording.lengthSeconds < 0.0001f)
		{
			// No data recorded, don't try to show anything
			return;
		}

		currentlyShownParameter = null;
		currentFileName = string.Empty;
		currentData = recording;
		animationCreationRequest = new MultiSelectionWindowRequest();
		animationCreationRequest.AllowedItems = -1;
		animationCreationRequest.ReSortMode = MultiSelectionRequestSortMode.ReSortActiveOnTop;
		animationCreationRequest.ShowHelp = true;
		animationCreationRequest.HelpString = L.GetString("animation_creator_help");
		animationCreationRequest.ExplanationString = string.Format(L.GetString("animation_creator_explanation"), recording.model);

		animationCreationRequest.ShowAnimationGraph = true;
		animationCreationRequest.ShowAreYouSureOnSubmit = true;
		animationCreationRequest.AreYouSureOnSubmitText = string.Format(L.GetString("file_exists_already_overwrite_w"));
		animationCreationRequest.AskBeforSubmitFunction = checkFileExists;

		animationCreationRequest.OkCheckFunction = checkFilenameValid;

		animationCreationRequest.CancelCheckFunction = null;

		animationCreationRequest.HasTextInput = true;
		animationCreationRequest.BehindTextFieldText = ".motion3.json";
		animationCreationRequest.DefaultTextFieldText = string.Empty;

		int i = 0;
		CubismParamTimeSeries last = null;
		CubismParamTimeSeries firstChanged = null;
		foreach (CubismParamTimeSeries p in currentData.parameters)
		{
			// Default curve smoothing
			p.smoothingFactor = DEFAULT_CURVE_SMOOTHING;

			// When the store asks for it, parameters whose value never changes start switched off;
			// otherwise every parameter starts on.
			bool paramHasMovement = currentData.deactivateUnchangedParamsAsDefault ? !isUnchanged(p) : true;
			p.included = paramHasMovement;
			// Readable representation of the parameter
			string readableParam = p.param.Id;
			string iDString = p.param.Id;

			CubismDisplayInfoParameterName parDispName = p.param.GetComponent<CubismDisplayInfoParameterName>();
			if (parDispName != null && parDispName.Name != null && !(parDispName.Name.IsNullOrEmptyOrWhitespace()))
			{
				readableParam = parDispName.Name;
			}
			else
			{
				// With no display name the readable line already shows the Id, so the second line
				// gets blank spaces and the Id is not printed twice.
				iDString = "    ";
			}

			animationCreationRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
				.SetInfoType(MultiSelectionRequestUIInfoType.None)
				.SetFirstLine(readableParam)
				.SetSecondLine(iDString)
				.SetMinValue(MIN_CURVE_SMOOTHING)
				.SetMaxValue(MAX_CURVE_SMOOTHING)
				.SetGenericData(i)
				.SetDefaultValue(DEFAULT_CURVE_SMOOTHING)
				.SetCurrentValue(DEFAULT_CURVE_SMOOTHING)
				.SetInitialValue(DEFAULT_CURVE_SMOOTHING)
				.SetCurrentlyOn(paramHasMovement)
				.SetInitiallyOn(paramHasMovement);

			// Despite its name, last holds the first parameter; it is used only when no parameter
			// has movement.
			if (last == null)
			{
				last = p;
			}

			if (firstChanged == null && paramHasMovement)
			{
				firstChanged = p;
			}

			i++;
		}

		// The fitter must be initialized with the store before any Fit call.
		Fitter.InitializeFitter(currentData);
		// It's necessary to take firstChanged = last, because MultiSelectionRequestUIEntryInteractionType.Item_Toggled isn't passed onto this class
		firstParam = firstChanged != null ? firstChanged : last;

		// Fit everything in currentData.parameters except firstParam    
		currentData.parameters.
			ForEach(param =>
				{
					// firstParam is fitted last, after all the others, so its curve is the one the
					// graph is showing.
					if (param != firstParam)
					{
						Fitter.Fit(param);
					}
				}
			);
		// Show first param in graph
		Fitter.Fit(firstParam);

		//Show data here
		MultiSelectionWindow.GetInstance().ShowForResult(animationCreationRequest);

		// The graph is set up again a frame later, after the window has been shown.
		StartCoroutine(ShowFirstParamInGraph());
	}

	/// <summary>
	/// Check if a parameter is frozen, i.e. it has a unique value across the whole animation
	/// </summary>
	/// <param name="param">param to check</param>
	private bool isUnchanged(CubismParamTimeSeries param)
	{
		if (param == null || param.values == null)
		{
			return true;
		}

		// Fewer than two samples, or two equal samples, count as unchanged; null data is also
		// treated as unchanged.
		if (param.values.Count == 0 || param.values.Count == 1 || (param.values.Count == 2 && param.values[0] == param.values[1]))
		{
			return true;
		}

		float firstValue = param.values[0];
		return param.values.All(value => value == firstValue);
	}

	/// <summary>
	/// Check whether either textFieldContent name is valid
	/// </summary>
	/// <param name="textFieldContent">TextfieldContent</param>
	/// <param name="allItemCount"></param>
	/// <param name="activeItemCount"></param>
	/// <returns></returns>
	private static bool checkFilenameValid(string textFieldContent, int allItemCount, int activeItemCount)
	{
		// Filename check
		textFieldContent = textFieldContent.Trim();
		// Trims first, so a name that is only spaces fails, and the text passed to checkFileExists
		// is trimmed the same way.
		return !textFieldContent.IsNullOrEmptyOrWhitespace() // filename empty
			   && !textFieldContent.Contains("+") // Plus sign is reserved for internal use and transmorphing
			   && !string.IsNullOrEmpty(textFieldContent) //filename non-empty
			   && textFieldContent.IndexOfAny(Path.GetInvalidFileNameChars()) < 0; // does not contain invalid characters
	}

	/// <summary>
	/// FileAlreadyExistsCheck
	/// </summary>
	/// <param name="textFieldContent">TextfieldContent</param>
	/// <param name="allItemCount"></param>
	/// <param name="activeItemCount"></param>
	/// <returns></returns>
	private static bool checkFileExists(string textFieldContent, int allItemCount, int activeItemCount)
	{
		string filenameWithExtension = $"{textFieldContent.Trim()}.motion3.json";
		// True when a file with the same trimmed name is already in the output folder; this makes
		// the window ask before overwriting.
		return IOHelper.CheckIfFileExists(Path.Combine(currentData.folder, filenameWithExtension));
	}

	/// <summary>
	/// Because of unclear errors of unknown origin (coming from the float display of the param editor) sometimes the first
	/// curve would appear in the editor after loading instead of the blinked from the beginning. therefore: wait a sec, then show
	/// firstCurve as the whole curve.
	/// </summary>
	/// <returns></returns>
	private IEnumerator ShowFirstParamInGraph()
	{
		// Waits for the end of the frame, so this runs after the window's own layout for that
		// frame.
		yield return new WaitForEndOfFrame();
		setParamInAnimationGraphArea(firstParam);

		// Render first data frame
		DataPreviewWindow.SetTime(0);
		DataPreviewWindow.ResetAnimationSpeed();
		DataPreviewWindow.ResetSoloToggle();
	}

	/// <summary>
	/// Check which checkboxes are ticked off
	/// </summary>
	public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
	{
		// Events are ignored when no request exists; TryGetData also drops ids that do not belong
		// to the current request.
		if (animationCreationRequest != null)
		{
			MultiSelectionItemData md = null;

			if (animationCreationRequest.TryGetData(id, out md))
			{
				switch (interaction.InteractionType)
				{
					case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:

						break;
					case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:

						break;
					case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
						saveCurrentMotion3();
						DataPreviewWindow.Show(false);
						animationCreationRequest.Dispose();
						break;
					case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
						DataPreviewWindow.Show(false);
						animationCreationRequest.Dispose();
						break;
					case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
						// The GenericData set in ShowData is the index of the parameter.
						CubismParamTimeSeries p = currentData.parameters[(int)md.GenericData];
						p.included = interaction.NewToggleState;
						setParamInAnimationGraphArea(p);
						break;
					case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
						setParamInAnimationGraphArea(currentData.parameters[(int)md.GenericData], interaction.NewSliderValue);
						break;
					case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
						setParamInAnimationGraphArea(currentData.parameters[(int)md.GenericData]);
						break;
					case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
						setParamInAnimationGraphArea(currentData.parameters[(int)md.GenericData]);
						break;
					case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
						// The untrimmed text is kept; saveCurrentMotion3 builds the file name from
						// it as typed, with no trimming.
						currentFileName = interaction.NewText == null ? string.Empty : interaction.NewText;
						break;
				}
			}
		}
	}

	/// <summary>
	/// A negative smoothing (default -1) keeps the parameter's current factor; values of 0 or more
	/// are clamped to 0..1 and saved on the parameter before the refit.
	/// </summary>
	private void setParamInAnimationGraphArea(CubismParamTimeSeries timeSeriesToShow, float smoothing = -1.0f)
	{
		if (smoothing >= -0.0001f)
		{
			timeSeriesToShow.smoothingFactor = Mathf.Clamp01(smoothing);
		}

		Fitter.Fit(timeSeriesToShow);

		// set min and max value based on curve max and min
		if (currentlyShownParameter == null || currentlyShownParameter != timeSeriesToShow || currentlyShownParameter.isRepeat)
		{
			currentlyShownParameter = timeSeriesToShow;

			bool curveIsNull = timeSeriesToShow.curve == null;

			// Repeating parameters use the curve's own Y range padded by 1 on each side, e.g.
			// curve 0..360 gives -1..361; other parameters use the parameter's min and max.
			float minValue = currentlyShownParameter.isRepeat && !curveIsNull ? timeSeriesToShow.curve.GetCurveMinimumY() - 1 : timeSeriesToShow.param.MinimumValue;
			float maxValue = currentlyShownParameter.isRepeat && !curveIsNull ? timeSeriesToShow.curve.GetCurveMaximumY() + 1 : timeSeriesToShow.param.MaximumValue;

			// make looped arcs full curves for better display
			DataPreviewWindow.Initialize(timeSeriesToShow.paramName, minValue, maxValue, 0f, currentData.lengthSeconds);
		}

		DataPreviewWindow.SetData(timeSeriesToShow);
	}


	/// <summary>
	/// Remember latest model animator parameters should be recorded for
	/// </summary>
	/// <param name="loadedModel">Currently loaded model</param>
	public void ModelLoaded(VTubeStudioModel loadedModel)
	{
		vtsModel = loadedModel;
	}

	/// <summary>
	/// Finalizes and saves the last created motion .json file.
	/// </summary>
	private void saveCurrentMotion3()
	{
		if (currentData != null && vtsModel != null)
		{
			// Serialize to string
			if (Motion3JSONSerializer.TrySerialize(currentData, out string serializationResult))
			{
				if (serializationResult != null)
				{
					// Creates the model folder if it is missing; this throws if the path is
					// invalid, because this call sits outside the try block.
					Directory.CreateDirectory(currentData.folder);

					string fileName = currentFileName ?? "";
					string filenameWithExtension = $"{fileName}.motion3.json";
					string fullOutputPath = Path.Combine(currentData.folder, filenameWithExtension);
					Debug.Log($"[AnimationRecorder] Saving animation \"{fileName}\" to file {fullOutputPath}");

					try
					{
						IOHelper.WriteTextFile(fullOutputPath, serializationResult);
						string llString = string.Format(L.GetString("saved_animation_to_model_folder_w"), filenameWithExtension);
						InformationWindow.ShowInfo(llString);
						// Force update animations for current model - that way the new animation will appear, and if the animation creator is used multiple times in a single animation, it will recreate the animation instead of inserting a new one
						VTubeStudioModelLoader.UpdateAnimationsForModel(vtsModel);
					}
					catch
					{
						Debug.LogError("[AnimationRecorder] File saving failed. Maybe VTube Studio has no permission to write data or the drive is full.");
						InformationWindow.ShowInfo(L.GetString("saved_animation_to_model_folder_failed_w"), showAsError: true);
					}
				}
				else
				{
					Debug.LogError("[AnimationRecorder] Error: Serialized animation data is null.");
					InformationWindow.ShowInfo(L.GetString("saved_animation_to_model_folder_failed_w"), showAsError: true);
				}
			}
			else
			{
				Debug.LogError("[AnimationRecorder] Failed to serialize recorded animation data to .motion3.json file.");
				InformationWindow.ShowInfo(L.GetString("saved_animation_to_model_folder_failed_w"), showAsError: true);
			}
		}
		currentlyShownParameter = null;
	}
}
