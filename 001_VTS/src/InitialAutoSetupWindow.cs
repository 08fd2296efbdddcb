/*
 * Startup prompt that offers a model's owner the choice to run auto setup, copy another model's
 * setup, or skip. Awake hides it and stretches it across the full width; ShowForModel fills in the
 * text and opens it. Each button handler closes the window after acting, and auto setup goes to
 * the AutoSetup component found at Awake with the "generic" platform.
 */
using Live2D.Cubism.Core;
using UnityEngine;
using Lean.Gui;
using TMPro;

public class InitialAutoSetupWindow : MonoBehaviour
{
	public LeanWindow window;

	public TextMeshProUGUI autoSetupText;

	private AutoSetup autoSetupController;

	public ModelSetupCopy modelCopy;

	private VTubeStudioModel vtsModel;

	void Awake()
	{
		autoSetupController = FindFirstObjectByType<AutoSetup>();

		GetComponent<CanvasGroup>().alpha = 0;

		window.TurnOff();

		var rect = transform as RectTransform;
		rect.SetLeft(0);
		rect.SetRight(0);

	}

	public void ShowForModel(string newModelName)
	{
		autoSetupText.text = string.Format(L.GetString("run_auto_setup_select"), newModelName);

		window.TurnOn();

	}

	public void ShowForCurrentModel()
	{
		// Does nothing until UpdateModel has supplied a model.
		if (vtsModel != null)
		{
			ShowForModel(vtsModel.ModelJSON.Name);
		}
	}

	public void NoAutoSetupClicked()
	{
		window.TurnOff();
	}

	public void AutoSetupClicked()
	{
		runAutoSetupForPlatform("generic");

		window.TurnOff();
	}

	public void CopySetupClicked()
	{
		modelCopy.AutoSetupCopyFromModelClicked();

		window.TurnOff();
	}

	void runAutoSetupForPlatform(string platformName)
	{
		autoSetupController.AutoSetupClicked(platformName);
	}

	public void UpdateModel(VTubeStudioModel newModel)
	{
		this.vtsModel = newModel;
	}
}
