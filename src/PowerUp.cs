using UnityEngine;

/// <summary>
/// Its collider is a trigger, so balls pass through it.
/// </summary>
public class PowerUp : PoolableObject {
    public PowerUpType type;

    public void SetPercentXY(float x, float y) {
        transform.position = TransformUtils.PercentToXY(x, y);
    }
}
