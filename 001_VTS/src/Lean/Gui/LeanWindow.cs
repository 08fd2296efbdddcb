/*
 * Counts open windows in two static tallies, split by the NonBlockingWindow tag, and keeps a list
 * of the open windows, all updated as the toggle turns on and off. Static queries read these to
 * tell whether any window, a kind of window or a given config window is open.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Lean.Gui
{
	/// <summary>
	/// A toggle that keeps track of which windows are currently open.
	/// </summary>
	[HelpURL("http://docs.example/Documentation/LeanGUI#LeanWindow")]
	[AddComponentMenu("Lean/GUI/Lean Window")]
	public class LeanWindow : LeanToggle {

		private const string NON_BLOCKING_WINDOW_TAG = "NonBlockingWindow";

		private static int openWindows = 0;
		private static int openNonBlockingWindows = 0;
		private static List<LeanWindow> openWindowList = new List<LeanWindow>();

		protected override void TurnOnNow()
		{
			base.TurnOnNow();
			LeanWindowCloser.Register(this);
			if (!base.tag.Equals(NON_BLOCKING_WINDOW_TAG))
			{
				openWindows++;
			}
			else
			{
				openNonBlockingWindows++;
			}
			// The list holds each window at most once, while the counter above is raised on every
			// turn-on.
			if (!openWindowList.Contains(this))
			{
				openWindowList.Add(this);
			}
		}

		protected override void TurnOffNow()
		{
			base.TurnOffNow();
			// The greater-than-zero guards keep each counter from going negative when a window
			// turns off without a matching turn-on.
			if (openWindows > 0 && !base.tag.Equals(NON_BLOCKING_WINDOW_TAG))
			{
				openWindows--;
			}
			if (openNonBlockingWindows > 0 && base.tag.Equals(NON_BLOCKING_WINDOW_TAG))
			{
				openNonBlockingWindows--;
			}
			if (openWindowList.Contains(this))
			{
				openWindowList.Remove(this);
			}
		}

		public static bool NoWindowActive(LeanWindowType type = LeanWindowType.Any)
		{
			switch (type)
			{
			case LeanWindowType.Any:
				return openWindows == 0 && openNonBlockingWindows == 0;
			case LeanWindowType.NormalOnly:
				return openWindows == 0;
			case LeanWindowType.NonBlockingOnly:
				return openNonBlockingWindows == 0;
			default:
				// Any other enum value is treated as no window being open.
				return true;
			}
		}

		public static bool ActiveWindowIsTwitchHotkeyConfig()
		{
			// On platforms without Twitch support, this returns false before the hotkey config
			// window is checked.
			if (!PlatformHelper.SupportsTwitch)
			{
				return false;
			}
			return (openWindows > 0 || openNonBlockingWindows > 0)
				&& TwitchHotkeyTriggerConfig.HotkeyConfigIsOpen();
		}

		public static bool ActiveWindowIsSoundConfig()
		{
			return (openWindows > 0 || openNonBlockingWindows > 0)
				&& (SoundHotkeyConfig.SoundConfigWindowOpen()
					|| ParameterSoundTriggerSetup.SoundTriggerSetupWindowOpen());
		}

		public static bool ActiveWindowIsExpressionOnOffWindow()
		{
			return (openWindows > 0 || openNonBlockingWindows > 0)
				&& ExpressionOnOffWindow.IsWindowActive();
		}

		public static bool ActiveWindowIsPerItemConfigWindow()
		{
			return (openWindows > 0 || openNonBlockingWindows > 0)
				&& ItemPinSettings.IsWindowActive();
		}

		public static bool VNetItemLoadingBlocked()
		{
			// Loading is blocked only if some open window lacks a VNetItemLoadingAllowedWindowTag
			// component, and null entries are skipped. For example, if the only open window has
			// the tag, the loop finds nothing and the method returns false.
			if(NoWindowActive(LeanWindowType.Any))
			{
				return false;
			}
			foreach (LeanWindow openWindow in openWindowList)
			{
				if (openWindow != null
					&& openWindow.GetComponent<VNetItemLoadingAllowedWindowTag>() == null)
				{
					return true;
				}
			}
			return false;
		}
	}
}
