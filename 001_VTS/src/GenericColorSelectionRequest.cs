using System;
using UnityEngine;

/// <summary>
/// Describes one color-picker window request; a callback reports changes, and the ID matches
/// replies to their request.
/// </summary>
public class GenericColorSelectionRequest
{
	public bool OnSide;

	public Color InitialColor = Color.white;

	/// <summary>
	/// Previous color if user changes selection and wants to reject it.
	/// </summary>
	public Color PreviousColor = Color.white;

	public string TopText;

	/// <summary>
	/// True if the alpha slider is supposed to be included in this window.
	/// </summary>
	public bool IncludeAlpha;

	public bool AllowCancel = true;

	/// <summary>
	/// Text displayed at the button to paste color from clipboard.
	/// </summary>
	public string PasteButtonText;

	/// <summary>
	/// Given to the user to perform custom actions as color changes.
	/// </summary>
	public Action<GenericColorSelectionWindowInteractionType, Color> ColorUpdateCallback;

	/// <summary>
	/// Allows you to pass custom data with this request. Especially useful in combination with ColorUpdateCallback.
	/// </summary>
	public UnityEngine.Object GenericData;

	/// <summary>
	/// A fresh ID is made per instance, so two requests are never matched to each other.
	/// </summary>
	private readonly GenericRequestEventID ID;

	public GenericColorSelectionRequest()
	{
		this.ID = new GenericRequestEventID();
	}

	/// <summary>
	/// Returns a unique identifier for this request.
	/// </summary>
	public GenericRequestEventID GetID()
	{
		return this.ID;
	}

	/// <summary>
	/// Checks if the first given request is equal to the one constructed with the second ID.
	/// </summary>
	public static bool IsThis(GenericColorSelectionRequest colorSelectionRequest, GenericRequestEventID id)
	{
		// Null on either side gives false, not an exception.
		return colorSelectionRequest != null && id != null && id.Equals(colorSelectionRequest.GetID());
	}

	/// <summary>
	/// Checks if the given request is equal to the one constructed with the given ID and if the given interaction type indicates success.
	/// </summary>
	public bool IsThisAndDoneSuccess(GenericColorSelectionRequest colorSelectionRequest, GenericRequestEventID id, GenericColorSelectionWindowInteractionType type)
	{
		// Does not use the instance it is called on, only the given request.
		return IsThis(colorSelectionRequest, id) && type == GenericColorSelectionWindowInteractionType.Window_Done_Success;
	}

	/// <summary>
	/// Submits this color selection request to the GenericColorSelectionWindow to later retrieve user input.
	/// </summary>
	public void Dispatch()
	{
		// The window receives this object itself, so any later change to its fields is seen by the
		// window.
		GenericColorSelectionWindow.GetInstance().ShowForResult(this);
	}
}
