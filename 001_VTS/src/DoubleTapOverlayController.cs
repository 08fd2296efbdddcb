/*
 * Singleton that plays a double-tap hint overlay at most once per session and at most ten times in
 * total, counted in a persisted config value.
 */
using UnityEngine;

public class DoubleTapOverlayController : MonoBehaviour
{
	private static DoubleTapOverlayController _instance;

	public Animator DoubleTapOverlayAnimator;

	private const int MAX_OVERLAY_SHOW_COUNT = 10;

	/// <summary>
	/// Static, so it spans every instance; it is set once the overlay plays or once a collab
	/// session suppresses it.
	/// </summary>
	private static bool shownOnce;

	private void Awake()
	{
		_instance = this;
	}

	public static DoubleTapOverlayController Instance()
	{
		return _instance;
	}

	private void Start()
	{
	}

	public void ShowOverlay()
	{
		if (shownOnce)
		{
			return;
		}
		if (PlatformHelper.SupportsSteam)
		{
			CollabState collabState = SingletonMonoBehaviour<CollabState>.Instance();
			if (collabState != null && collabState.IsActive())
			{
				shownOnce = true;
				return;
			}
		}
		int @int = ConfigManager.GetInt(ConfigManager.C_DOUBLETAP_OVERLAY_SHOWN_COUNT, 0);
		// A negative stored count is rewritten as 1.
		if (@int < 0)
		{
			@int = 1;
			ConfigManager.SetInt(ConfigManager.C_DOUBLETAP_OVERLAY_SHOWN_COUNT, @int);
		}
		if (@int >= 10)
		{
			return;
		}
		// The count is raised and saved before the show-controls setting is checked, so calls made
		// with that setting off still use up one of the ten shows.
		if (@int < int.MaxValue)
		{
			@int++;
			ConfigManager.SetInt(ConfigManager.C_DOUBLETAP_OVERLAY_SHOWN_COUNT, @int);
		}
		if (ConfigManager.GetBool(ConfigManager.C_SHOW_CONTROLS_WHEN_LOADING_MODEL, defaultValue: true))
		{
			shownOnce = true;
			DoubleTapOverlayAnimator.SetTrigger("Show");
		}
	}
}
