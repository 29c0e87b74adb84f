using UnityEngine;

/// <summary>
/// Base of everything that ObjectPool hands out and takes back.
/// </summary>
public class PoolableObject : MonoBehaviour {
}
