/// <summary>
/// Ball kinds; "BULLET_" plus each name is a pool prefab name.
/// </summary>
public enum BulletType {
    NORMAL,
    BUBBLE,
    FIRE,
    LASER,
    MOON,
    RAINBOW
}
