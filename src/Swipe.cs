/*
 * A swipe's start and end points and its direction.
 */
using UnityEngine;

public class Swipe {
    public Vector2 start;
    public Vector2 end;
    public SwipeDirection Direction;
}
