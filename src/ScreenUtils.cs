/*
 * Gives Camera.main, the camera all screen conversions measure against.
 */
using UnityEngine;

public static class ScreenUtils {
    public static Camera MainCamera {
        get { return Camera.main; }
    }
}
