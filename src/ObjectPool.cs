/*
 * Reuses GameObjects by pool name. Spawn keeps one list per name and reactivates the first
 * inactive member, or else clones the prefab whose name equals the pool name and adds the clone to
 * the list. Despawn only deactivates, which is what frees an object for reuse. Instance() returns
 * whichever pool's Awake ran last.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the instances of each prefab, named after its pool, for reuse.
/// </summary>
public class ObjectPool : MonoBehaviour {
    public const string BULLET_NORMAL = "BULLET_NORMAL";
    public const string BULLET_BUBBLE = "BULLET_BUBBLE";
    public const string BULLET_FIRE = "BULLET_FIRE";
    public const string BULLET_LASER = "BULLET_LASER";
    public const string BULLET_MOON = "BULLET_MOON";
    public const string BULLET_RAINBOW = "BULLET_RAINBOW";
    public const string BLOCK_SQUARE = "BLOCK_SQUARE";
    public const string BLOCK_CIRCLE = "BLOCK_CIRCLE";
    public const string BLOCK_TRIANGLE = "BLOCK_TRIANGLE";
    public const string BLOCK_HEXAGON = "BLOCK_HEXAGON";
    public const string BLOCK_RHOMB = "BLOCK_RHOMB";
    public const string BLOCK_RECTANGLE = "BLOCK_RECTANGLE";
    public const string POWER_UP_EXTRA_BALL = "POWER_UP_EXTRA_BALL";
    public const string POWER_UP_DAMAGE = "POWER_UP_DAMAGE";
    public const string POWER_UP_DOUBLE_POWER = "POWER_UP_DOUBLE_POWER";
    public const string BLOCK_DAMAGE_PARTICLES = "BLOCK_DAMAGE_PARTICLES";
    public const string FLOATING_TEXT = "FLOATING_TEXT";

    /// <summary>
    /// One prefab for each pool, named after it.
    /// </summary>
    public GameObject[] prefabs;

    /// <summary>
    /// Lists only grow; every clone a pool makes stays in its list.
    /// </summary>
    Dictionary<string, List<Transform>> pools = new Dictionary<string, List<Transform>>();

    static ObjectPool instance;

    public static ObjectPool Instance() {
        return instance;
    }

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// An inactive instance of the pool's prefab, else a new one, activated.
    /// </summary>
    public Transform Spawn(string poolName) {
        if(!pools.TryGetValue(poolName, out List<Transform> pool)) {
            pool = new List<Transform>();
            pools[poolName] = pool;
        }

        // Any inactive member qualifies, whoever deactivated it.
        Transform spawned = pool.Find(t => !t.gameObject.activeSelf);
        if(spawned == null) {
            // Looked up by exact name; with duplicate names the first prefab in the array wins.
            spawned = Instantiate(System.Array.Find(prefabs, p => p.name == poolName)).transform;
            pool.Add(spawned);
        }
        spawned.gameObject.SetActive(true);
        return spawned;
    }

    public void Despawn(Transform spawned) {
        // The object keeps its place in its list; activeSelf alone marks it free.
        spawned.gameObject.SetActive(false);
    }
}
