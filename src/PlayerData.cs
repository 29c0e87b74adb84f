/*
 * A lazily made single instance whose properties read and write PlayerPrefs on every access, with
 * no caching; the best score defaults to 0 and the bullet type to NORMAL.
 */
using UnityEngine;

/// <summary>
/// What the player keeps between games, in PlayerPrefs.
/// </summary>
public class PlayerData {
    static PlayerData instance;

    public static PlayerData Instance() {
        if(instance == null) { instance = new PlayerData(); }
        return instance;
    }

    public int BestScore {
        get { return PlayerPrefs.GetInt("BestScore", 0); }
        set { PlayerPrefs.SetInt("BestScore", value); }
    }

    public BulletType SavedBulletType {
        get { return (BulletType)PlayerPrefs.GetInt("BulletType", (int)BulletType.NORMAL); }
    }
}
