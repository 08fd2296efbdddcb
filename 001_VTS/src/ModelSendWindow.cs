/*
 * Shows and hides the model-sending progress panel. It starts transparent and switched off, with
 * its left and right offsets set to zero. SendModel turns the window and its auto-scaling on,
 * QuitSending turns both off, and Update rescales only while the window is on.
 */
using UnityEngine;
using Lean.Gui;

public class ModelSendWindow : AutoScaleWindow
{

	public RectTransform MainWindowPanel;
    public LeanWindow ModelSendLeanWindow;

	private void Start() {

		initModelSendWindow();
		SetAutoScaleWindow(MainWindowPanel, 70, 2300);
	}

	private void initModelSendWindow() {
		GetComponent<CanvasGroup>().alpha = 0;
		disableWindow();
		
		var panel = (RectTransform)transform;
		
		panel.SetLeft(0);
		panel.SetRight(0);
	}
	private void disableWindow() {
		ModelSendLeanWindow.TurnOff();
		SetWindowScalingActive(false);
	}
	private void enableWindow() {
		ModelSendLeanWindow.TurnOn();
		SetWindowScalingActive(true);
	}
	public void SendModel() {
		enableWindow();
	}
	public void QuitSending() {
		disableWindow();
	}

	private void Update() {

		if (!ModelSendLeanWindow.On) return;

		//Update scale
		UpdateScale();
	}
}
