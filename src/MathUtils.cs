using UnityEngine;

public static class MathUtils {
    /// <summary>
    /// The value mapped linearly from one range onto another.
    /// </summary>
    public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax) {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    /// <summary>
    /// An eulerAngles value, 0 to 360, read as -180 to 180, then clamped.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max) {
        angle %= 360f;
        if(angle > 180f) { angle -= 360f; }
        if(angle < -180f) { angle += 360f; }
        return Mathf.Clamp(angle, min, max);
    }
}
