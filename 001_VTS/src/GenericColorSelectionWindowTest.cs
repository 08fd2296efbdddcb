/*
 * Test helper that opens the colour window with a magenta request and logs only the events that
 * belong to that request.
 */
using UnityEngine;

public class GenericColorSelectionWindowTest : MonoBehaviour, IColorSelectionWindowResultReceiver
{
	private GenericColorSelectionRequest request;

	public void MultiSelectWindowEvent(GenericRequestEventID id, GenericColorSelectionWindowInteractionType type, Color color)
	{
		// Events for other requests are ignored by comparing their IDs with the stored request.
		if (GenericColorSelectionRequest.IsThis(request, id))
		{
			Debug.Log($"[ColorSelectionWindowTest] Type: {type}. New color: r={color.r} g={color.g} b={color.b}");
		}
	}

	private void Start()
	{
		_ = Application.isEditor;
	}

	private void testRequest()
	{
		request = new GenericColorSelectionRequest();
		request.InitialColor = Color.magenta;
		GenericColorSelectionWindow.GetInstance().ShowForResult(request);
	}
}
