using DG.Tweening;
using UnityEngine;

/// <summary>
/// A short burst in a block's colour, then back to the pool.
/// </summary>
public class BlockDamageParticles : PoolableObject {
    public SpriteRenderer sprite;

    float lifeLeft;

    public void Initialize(Color color) {
        sprite.color = color;
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.5f);
        lifeLeft = 0.5f;
    }

    void Update() {
        lifeLeft -= Time.deltaTime;
        if(lifeLeft <= 0f) {
            ObjectPool.Instance().Despawn(transform);
        }
    }
}
