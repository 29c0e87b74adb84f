/*
 * Reads the mouse on Windows, or the first touch on Android and Apple, once per frame into the
 * TouchDown, TouchUp and IsDragging flags. On any other platform the flags keep their last values.
 * The click and raycast helpers only report hits while one of these flags is set. Update then
 * passes the press and release positions to the swipe check, which sends onSwipe to its listeners.
 * Setting InputLocked clears all three flags and skips the swipe check.
 */
using UnityEngine;

public class Controls : MonoBehaviour
{


    public bool InputLocked = false;
    public bool TouchDown;
    public bool TouchUp;
    public bool IsDragging;

    RaycastHit2D hit, hit2;
    bool touching;
    Vector2 touchPos;

    /// Swipe
	private Swipe swipe = new Swipe();
	/// <summary>
	/// Every listener gets the same Swipe instance, whose fields are overwritten by the next swipe.
	/// </summary>
	public event System.Action<Swipe> onSwipe;
    public void ClearOnSwipeListeners()
    {
        onSwipe = null;
    }
	Vector2 tmp;

	Vector2 firstPressPos;
	Vector2 secondPressPos;

	/// <summary>
	/// True only while at least two touches are active.
	/// </summary>
	public bool Multitouch {	get {	return Input.touches.Length >= 2;	}	}

	public Vector2 TouchPosition
	{
		get
		{
            // Windows uses the mouse position, touch platforms use the first touch, and with no
            // touch the result is Vector2.zero.
            if (PlatformUtils.isWindows())
                return new Vector2(Input.mousePosition.x,Input.mousePosition.y);

            else if (Input.touchCount > 0)
			    return Input.GetTouch(0).position;

			return Vector2.zero;
		}
	}

	void Awake() {
		InputLocked = false;
	}

	void Update()
	{
		// While locked no press is reported.
		if (InputLocked) { TouchDown = TouchUp = IsDragging = false; return; }

		// sets difference buttons for iOS/Android/PC
		if (PlatformUtils.isWindows()) 
		{
            if (Input.GetMouseButtonDown(0))
            {
                TouchDown = true;
                IsDragging = true;
            }
            else TouchDown = false;

            if (Input.GetMouseButtonUp(0))
            {
                IsDragging = false;
                TouchUp = true;
            }
            else TouchUp = false;
		}
		else if (PlatformUtils.isAndroid() || PlatformUtils.isApple())
		{
			// IsDragging is set when the first touch begins and is cleared only once no touches
			// remain, not on the Ended phase.
			if (Input.touchCount > 0)
			{
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    TouchDown = true;
                    IsDragging = true;
                }
				else
					TouchDown = false;
				
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
					TouchUp = true;
				else
					TouchUp = false;
			}
			else
			{
				TouchDown = false;
				TouchUp = false;
                IsDragging = false;
            }
		}

		// Runs after the flags are updated, so the swipe check sees this frame's press and
		// release.
		CheckSwipe();
	}

    public RaycastHit2D Raycast(Vector2 touchPos)
    {
        // A zero-direction 2D cast finds a collider under the world point. The result is also kept
        // in the hit field.
        hit = Physics2D.Raycast(touchPos, Vector2.zero);
        return hit;
    }

    public GameObject Raycast3D()
    {
        // The ray starts at the mouse position and only reaches colliders within 100 units.
        if (!TouchDown && !IsDragging && !TouchUp) return null;
        Ray raycast = ScreenUtils.MainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit raycastHit;
        if (Physics.Raycast(raycast, out raycastHit, 100f))
        {
            if (raycastHit.collider == null || raycastHit.collider.gameObject == null) return null;

            Debug.Log(raycastHit.collider.gameObject.name);
            return raycastHit.collider.gameObject;
        }
        return null;
    }
    public bool Is3DObjectClicked(GameObject gob)
    {
        if (!TouchDown && !IsDragging && !TouchUp) return false;
        Ray raycast = ScreenUtils.MainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit raycastHit;
        if (Physics.Raycast(raycast, out raycastHit, 100f))
        {
            if (raycastHit.collider == null || raycastHit.collider.gameObject == null) return false;

            if (raycastHit.collider.gameObject.GetInstanceID() == gob.GetInstanceID())
                return true;
        }
        return false;
    }
    public bool IsAny3DObjectClicked()
    {
        if (!TouchDown && !IsDragging && !TouchUp) return false;
        Ray raycast = ScreenUtils.MainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit raycastHit;
        if (Physics.Raycast(raycast, out raycastHit, 100f))
        {
            if (raycastHit.collider == null || raycastHit.collider.gameObject == null) return false;

           return raycastHit.collider.gameObject != null;
        }
        return false;
    }

    /// <summary>
    /// The first touch point is tested first. Every other touch is tested only when Multitouch is
    /// true.
    /// </summary>
    public bool IsGameObjectClicked(GameObject gob, bool THISISFOR2DOBJECTSYOUFOLK = false)
    {
        if (!TouchDown && !IsDragging)
            return false;

        // The screen position is converted to world space because Physics2D.Raycast works in world
        // coordinates.
        hit = Raycast(ScreenUtils.MainCamera.ScreenToWorldPoint(TouchPosition));
        touching = hit.collider != null && hit.collider.gameObject != null && hit.collider.gameObject == gob;

        if (touching)
            return true;
        else if (Multitouch)
        {
            for (var i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                touchPos = ScreenUtils.MainCamera.ScreenToWorldPoint(touch.position);

                hit2 = Raycast(touchPos);

                if (hit2.collider != null && hit2.collider.gameObject != null && hit2.collider.gameObject.GetInstanceID() == gob.GetInstanceID())
                    return true;
            }
        }
        return false;
    }


    void CheckSwipe()
    {
        // With no listeners, firstPressPos is not recorded, so a listener added in the middle of a
        // press uses a stale start point.
        if (onSwipe == null) return;

        if (TouchDown)
            firstPressPos = TouchPosition;

        if (TouchUp)
        {
            secondPressPos = TouchPosition;

            if (secondPressPos != firstPressPos)
            {
                swipe.start = firstPressPos;
                swipe.end = secondPressPos;

                // The drag vector is normalised before the axis tests. For example, (1, 4) becomes
                // about (0.24, 0.97), which is UP. A diagonal such as (3, 4) becomes (0.6, 0.8),
                // which matches no branch, so Direction keeps the previous swipe's value.
                tmp = new Vector2(swipe.end.x - swipe.start.x, swipe.end.y - swipe.start.y);
                tmp.Normalize();

                if (tmp.y > 0 && tmp.x > -0.5f && tmp.x < 0.5f)
                    swipe.Direction = SwipeDirection.UP;

                if (tmp.y < 0 && tmp.x > -0.5f && tmp.x < 0.5f)
                    swipe.Direction = SwipeDirection.DOWN;

                if (tmp.x < 0 && tmp.y > -0.5f && tmp.y < 0.5f)
                    swipe.Direction = SwipeDirection.LEFT;

                if (tmp.x > 0 && tmp.y > -0.5f && tmp.y < 0.5f)
                    swipe.Direction = SwipeDirection.RIGHT;

                if (onSwipe != null)
                    onSwipe(swipe);
            }
        }
    }

}
