/// <summary>
/// The four directions a swipe can be classed as.
/// </summary>
public enum SwipeDirection {
    UP,
    DOWN,
    LEFT,
    RIGHT
}
