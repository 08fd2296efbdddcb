using System;

/// <summary>
/// A plugin requests to set an animation related value for an item.
/// </summary>
[Serializable]
public class ItemAnimationControlRequest : IAPIMessage
{
	/// <summary>
	/// Fields left at their -1 defaults (framerate, frame, brightness, opacity) act as "do not
	/// change" markers.
	/// </summary>
	[NonSerialized]
	public const string NAME = "ItemAnimationControlRequest";

	/// <summary>
	/// The item instance ID to use. Get this from the <see cref="ItemListRequest"/> or <see cref="ItemLoadRequest"/>.
	/// </summary>
	public string itemInstanceID;

	/// <summary>
	/// Framerate of the animation
	/// </summary>
	public float framerate = -1f;

	/// <summary>
	/// DEPRECATED! Doesn't do anything anymore, but won't result in an API error.
	/// </summary>
	public bool setAutoStopFrames = false;

	/// <summary>
	/// DEPRECATED! Doesn't do anything anymore, but won't result in an API error.
	/// </summary>
	public int[] autoStopFrames = null;

	/// <summary>
	/// The new frame displayed.
	/// </summary>
	public int frame = -1;

	/// <summary>
	/// True if you want to set whether or not the animation is playing.
	/// </summary>
	public bool setAnimationPlayState;

	/// <summary>
	/// Whether or not the animation should be playing
	/// </summary>
	public bool animationPlayState;

	/// <summary>
	/// The new brightness value for the item. -1 if you don't want to change this for some reason.
	/// </summary>
	public float brightness = -1f;

	/// <summary>
	/// The new opacity/alpha value for the item. -1 if you don't want to change this for some reason.
	/// </summary>
	public float opacity = -1f;
}

/// <summary>
/// Answer to above request.
/// </summary>
[Serializable]
public class ItemAnimationControlResponse : IAPIMessage
{
	/// <summary>
	/// The response reports the item's frame and play state after the request was applied.
	/// </summary>
	[NonSerialized]
	public const string NAME = "ItemAnimationControlResponse";

	public int frame;
	public bool animationPlaying;
}
