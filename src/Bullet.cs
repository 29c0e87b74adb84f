using UnityEngine;

public class Bullet : PoolableObject {
    public Rigidbody2D rigidbody;
    public int power;

    /// <summary>
    /// A ball taken back from the pool also loses the velocity it had.
    /// </summary>
    public void Initialize(int power) {
        this.power = power;
        rigidbody.velocity = Vector2.zero;
    }

    public void SetPercentXY(float x, float y) {
        transform.position = TransformUtils.PercentToXY(x, y);
    }

    public void Die() {
        FindObjectOfType<GameManager>().bullets.Remove(this);
        ObjectPool.Instance().Despawn(transform);
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if(collision.gameObject.CompareTag("Bottom")) {
            FindObjectOfType<GameManager>().OnBulletBotCollision(this);
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        PowerUp powerUp = other.GetComponent<PowerUp>();
        if(powerUp == null) { return; }

        // The power-up leaves the board once taken.
        GameManager gameManager = FindObjectOfType<GameManager>();
        gameManager.OnPowerUp(powerUp);
        gameManager.powerUps.Remove(powerUp);
        ObjectPool.Instance().Despawn(powerUp.transform);
    }
}
