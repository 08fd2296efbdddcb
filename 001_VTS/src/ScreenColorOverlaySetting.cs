/*
 * Holds one screen color overlay configuration as serializable fields, keeps its numbers in range
 * through Sanitize, and renders a short summary through ToString. A Display of -1 means a named
 * window is the source instead of a numbered display, and both methods branch on that value.
 */
using UnityEngine;

[System.Serializable]
public class ScreenColorOverlaySetting
{
	public bool On;
	public bool IsStaticColor;
	public int Display = -1;
	public string WindowName;
	public Color StaticColor = Color.black;
	public bool IncludeLeft;
	public bool IncludeMid;
	public bool IncludeRight;
	public int BaseValue;
	public int OverlayValue;
	public int Smoothing;

	public bool IncludeItems;

	/// <summary>
	/// Returns true if any field had to be altered, by OR-ing each clamp call's returned flag into
	/// the result.
	/// </summary>
	public bool Sanitize()
	{
		bool something_changed = false;
		if (Display != -1) { something_changed |= MathExtensions.ClampBetweenAndCheck(ref Display, 1, 6); }
		something_changed |= MathExtensions.ClampBetweenAndCheck(ref BaseValue, 0, 100);
		something_changed |= MathExtensions.ClampBetweenAndCheck(ref OverlayValue, 0, 100);
		something_changed |= MathExtensions.ClampBetweenAndCheck(ref Smoothing, 0, 60);

		// A numbered display and a window name exclude each other, so a display target clears any
		// window name.
		if (Display != -1 && StringHelper.IsNotNullOrEmpty(WindowName)) { WindowName = string.Empty; something_changed = true; }
		
		return something_changed;
	}

	public override string ToString()
	{
		if (!On) { return "Screen off"; }
		string checked_ones = "[";
		checked_ones += IncludeLeft ? "X|" : "   |";
		checked_ones += IncludeMid ? "X|" : "   |";
		checked_ones += IncludeRight ? "X]" : "   ]";
		if (IsStaticColor)
		{
			StaticColor.a = 1f;
			string hex = GenericColorSelectionWindow.ColorToHex(StaticColor, false);
			return hex + ", " + checked_ones + ", " +
				BaseValue + "/" + OverlayValue + "/" + Smoothing +
				", Items " + (IncludeItems ? "on" : "off");
		}
		// Example: Display 2 with left and right included gives "S2, [X|   |X], 50/80/10, Items
		// off". Display -1 gives "Window" with the window name on a smaller second line.
		bool target_display = Display != -1;
		string display_window_name = target_display ? "S" + Display : "Window";
		string output = display_window_name + ", " + checked_ones + ", " +
				BaseValue + "/" + OverlayValue + "/" + Smoothing + ", Items " + (IncludeItems ? "on" : "off");
		if (!target_display)
		{
			bool is_active_window = WindowName.Equals("VTS_CAPTURE_ACTIVE_WINDOW");
			string actual_window_name = is_active_window ? "Active Window" : WindowName;
			output += "<size=70%>\n" + actual_window_name + "</size>";
		}

		return output;
	}
}
