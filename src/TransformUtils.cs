using UnityEngine;

/// <summary>
/// Screen percents to world and back: x from the left edge, y from the top edge.
/// </summary>
public static class TransformUtils {
    public static Vector3 PercentToXY(float xPercent, float yPercent) {
        return new Vector3(PercentToX(xPercent), PercentToY(yPercent), 0f);
    }

    public static float PercentToX(float percent) {
        return ScreenUtils.MainCamera.transform.position.x + ScreenWidth() * (percent / 100f - 0.5f);
    }

    public static float PercentToY(float percent) {
        return ScreenUtils.MainCamera.transform.position.y + ScreenHeight() * (0.5f - percent / 100f);
    }

    public static float XToPercent(float x) {
        return ((x - ScreenUtils.MainCamera.transform.position.x) / ScreenWidth() + 0.5f) * 100f;
    }

    public static float YToPercent(float y) {
        return (0.5f - (y - ScreenUtils.MainCamera.transform.position.y) / ScreenHeight()) * 100f;
    }

    /// <summary>
    /// In world units.
    /// </summary>
    public static float ScreenWidth() {
        return ScreenHeight() * ScreenUtils.MainCamera.aspect;
    }

    public static float ScreenHeight() {
        return ScreenUtils.MainCamera.orthographicSize * 2f;
    }
}
