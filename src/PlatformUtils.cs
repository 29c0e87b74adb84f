using UnityEngine;

public static class PlatformUtils {
    /// <summary>
    /// Mouse input: desktop players and the editor.
    /// </summary>
    public static bool isWindows() {
        return !isAndroid() && !isApple();
    }

    public static bool isAndroid() {
        return Application.platform == RuntimePlatform.Android;
    }

    public static bool isApple() {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }
}
