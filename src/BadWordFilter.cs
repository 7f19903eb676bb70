/*
 * Masks text that matches the lines of the badwords text resource. Each non-empty line is used as
 * a case-insensitive regular expression, and its matches become "%!#".
 */
using UnityEngine;

using System;
using System.Text.RegularExpressions;

public class BadWordFilter {
	public static string Filter (string text) {
		var resourceFile = Resources.Load ("badwords", typeof(TextAsset)).ToString ();

		string[] split = resourceFile.Split (new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		// Spaces, underscores, dots and hyphens are stripped first, so "a-b c" is tested as "abc".
		// The stripped text is returned only when some pattern matched; otherwise the input comes
		// back unchanged.
		string originalText = text.Replace (" ", "");
		originalText = originalText.Replace ("_", "");
		originalText = originalText.Replace (".", "");
		originalText = originalText.Replace ("-", "");
		bool have = false;
		foreach (var item in split) {
			var result = Regex.Replace (originalText, item, "%!#", RegexOptions.IgnoreCase);
			if (result != originalText) {
				have = true;
				originalText = result;
			}
		}

		if (have) {
			return originalText;
		}
		return text;
	}
}
