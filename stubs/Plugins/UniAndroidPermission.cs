// Stand-in for the UniAndroidPermission plug-in (Android runtime permissions): the user's answer is the static field granted.
using System;

public enum AndroidPermission {
	CAMERA
}

public static class UniAndroidPermission {
	// Tests set false to have the permission denied.
	public static bool granted = true;

	public static bool IsPermitted(AndroidPermission permission) {
		return granted;
	}

	public static void RequestPermission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null) {
		UnityEngine.Debug.Log("UniAndroidPermission::RequestPermission " + permission + " granted=" + granted);
		if (granted) onAllow?.Invoke();
		else onDeny?.Invoke();
	}
}
