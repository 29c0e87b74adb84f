using DG.Tweening;
using TMPro;
using UnityEngine;

public class Block : PoolableObject {
    /// <summary>
    /// Rows enter at 20% of the screen height as index 0 and step 10% down. The cannon line is at
    /// 90%, so index 6, at 80%, is the last step.
    /// </summary>
    public const int Y_DANGER_INDEX = 6;

    public SpriteRenderer bodySprite;
    public TextMeshPro healthText;
    public int health;
    public int yPosIndex;
    public Vector3 targetPos;

    Vector3 scale;
    bool shouldRotate;
    float rotationSpeed;

    /// <summary>
    /// Sizes are percents: blockSize of the screen width, heightSize of its height. A spinning block
    /// turns rotationSpeed degrees a second.
    /// </summary>
    public void Initialize(int health, float blockSize, float heightSize, float rotation, bool shouldRotate, float rotationSpeed) {
        SetHealth(health);
        scale = new Vector3(TransformUtils.ScreenWidth() * blockSize / 100f, TransformUtils.ScreenHeight() * heightSize / 100f, 1f);
        transform.localScale = scale;
        transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        this.shouldRotate = shouldRotate;
        this.rotationSpeed = rotationSpeed;
        yPosIndex = 0;

        // A reused block also loses the warning colour.
        Color[] colors = FindObjectOfType<GameManager>().blocksColors;
        bodySprite.color = colors[Random.Range(0, colors.Length)];
    }

    public void SetHealth(int health) {
        this.health = health;
        healthText.text = health.ToString();
    }

    public void ScaleToDamage() {
        transform.DOKill();
        transform.localScale = scale;
        transform.DOScale(scale * 0.8f, 0.1f).SetLoops(2, LoopType.Yoyo);
    }

    public void Die() {
        transform.DOKill();
        ObjectPool.Instance().Despawn(transform);
    }

    void Update() {
        transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 5f);
        if(shouldRotate) {
            transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// A ball's hit takes its power off the health and scores it. At 0 the block leaves the board.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision) {
        Bullet bullet = collision.gameObject.GetComponent<Bullet>();
        if(bullet == null) { return; }

        GameManager gameManager = FindObjectOfType<GameManager>();
        SetHealth(health - bullet.power);
        gameManager.AddScore(bullet.power);

        FloatingText floatingText = ObjectPool.Instance().Spawn(ObjectPool.FLOATING_TEXT).GetComponent<FloatingText>();
        floatingText.transform.position = transform.position;
        floatingText.Initialize("+" + bullet.power);

        if(health <= 0) {
            gameManager.Kill(this);
        }
    }
}
