// Stand-in for the Android device bridge: the device language is "en" and a native dialog is printed.
using UnityEngine;

public static class AndroidUtils {
	public static string GetLanguage() {
		return "en";
	}

	public static void OkDialog(string text, string button) {
		Debug.Log("dialog: " + text + " [" + button + "]");
	}
}
