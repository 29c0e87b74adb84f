/// <summary>
/// Power-up kinds; "POWER_UP_" plus each name is a pool prefab name.
/// </summary>
public enum PowerUpType {
    EXTRA_BALL,
    DAMAGE,
    DOUBLE_POWER
}
