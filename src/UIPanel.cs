/*
 * A panel counts as visible exactly when its own GameObject is activeSelf.
 */
using UnityEngine;

public class UIPanel : MonoBehaviour {
    public bool isVisible {
        get { return gameObject.activeSelf; }
    }
}
