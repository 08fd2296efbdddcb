using UnityEngine;

public static class AndroidHelper
{
    public static void ShowAndroidToastMessage(string message)
    {
        // Works only on Android with the Unity player activity.
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>(
            "currentActivity"
        );
        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Android toasts have to be shown on the UI thread, not on Unity's thread.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // A duration of 0 is the short toast length.
                toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity, message, 0).Call("show");
            }));
        }
    }
}
