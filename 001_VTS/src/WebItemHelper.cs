using UnityEngine;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Live2D.Cubism.Rendering;

/// <summary>
/// A helper class that provides some generic methods that could be of use for the WebItemController and WebItem classes.
/// </summary>
public static class WebItemHelper
{
	/// <summary>
	/// Builds a script that replaces the page content with the given HTML, one document.write call
	/// per source line.
	/// </summary>
	public static string GetReplacementJavascript(string html)
	{
		if(html == null || html.IsNullOrEmptyOrWhitespace())
		{
			// Empty or whitespace input still produces a script that clears the page.
			return "document.open();document.write(\"\");document.close();";
		}
		
		// Splits on every newline style so no raw line break ends up inside a script string
		// literal. Backslashes and double quotes in a line are escaped below.
		List<string> lines = html.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();

		string js = "";
		js += "document.open();";

		foreach(string s in lines)
		{
			js += "document.write(\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");";
		}

		js += "document.close();";
		return js;
	}

	public static bool IsCrashURL(string URL)
	{
		// Inputs shorter than 6 characters are never treated as crash addresses.
		if(URL == null || URL.IsNullOrEmptyOrWhitespace() || URL.Length < 6)
		{
			return false;
		}

		URL = URL.TrimAndLower();
		URL = URL.Replace("\\", "");
		URL = URL.Replace(":", "");
		URL = URL.Replace("/", "");

		URL = Regex.Replace(URL, @"\s+", "").TrimAndLower();

		return URL.StartsWith("chromeinducebrowsercrashforrealz") || URL.StartsWith("aboutinducebrowsercrashforrealz");
	}

	public static bool MayBeFileURL(string URL)
	{
		if(URL == null || URL.IsNullOrEmptyOrWhitespace() || URL.Length <= 0)
		{
			return false;
		}

		URL = Regex.Replace(URL, @"\s+", "").TrimAndLower();

		// Any leading punctuation, a "file" scheme or a drive letter followed by a colon counts as
		// a possible file address. The match ignores case, so "c:" matches too.
		return (new string[]
		{
			":",
			"\"",
			"\\",
			"/",
			".",
			"_",
			"-",
			"^",
			"*",
			"'",
			"#",
			"?",
			"=",
			"&",
			"!",
			";",
			"[",
			"]",
			"{",
			"}",
			"(",
			")",
			"%",
			"$",
			"@",
			"file:",
			"file/",
			"file\\",
			"A:",
			"B:",
			"C:",
			"D:",
			"E:",
			"F:",
			"G:",
			"H:",
			"I:",
			"J:",
			"K:",
			"L:",
			"M:",
			"N:",
			"O:",
			"P:",
			"Q:",
			"R:",
			"S:",
			"T:",
			"U:",
			"V:",
			"W:",
			"X:",
			"Y:",
			"Z:"
		}).Any(x => URL.StartsWith(x, StringComparison.OrdinalIgnoreCase));
	}
}
