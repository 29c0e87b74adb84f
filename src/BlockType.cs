/// <summary>
/// Block shapes; "BLOCK_" plus each name is a pool prefab name.
/// </summary>
public enum BlockType {
    SQUARE,
    CIRCLE,
    TRIANGLE,
    HEXAGON,
    RHOMB,
    RECTANGLE
}
