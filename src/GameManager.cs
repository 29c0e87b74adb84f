/*
 * Runs a turn-based ball-and-block round. RestartGame clears pooled objects and seeds rows of
 * blocks. Update turns touch input into cannon aim and a short-tap shot, and Shoot launches the
 * volley. OnBulletBotCollision counts returning balls; once all are back, Update calls EndTurn
 * after a delay, which shifts rows down and adds new ones, or calls EndGame if a block sits on the
 * danger row. Input and flow are gated by shared flags (InputLocked, GameRunning, paused) and by
 * countdown timers that Update decrements each frame.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Every power-up spawned through SpawnPowerUp is added here so DestroyAllPowerUps can return
    /// it to the pool.
    /// </summary>
    public List<PowerUp> powerUps = new List<PowerUp>();
    /// <summary>
    /// Bullets from Shoot and from extra-ball pickups are added here; DestroyAllBullets despawns
    /// whatever the list holds.
    /// </summary>
    public List<Bullet> bullets = new List<Bullet>();
    /// <summary>
    /// Reloaded from PlayerData in UnlockInputsIn; SpawnBullet uses it to pick the pool.
    /// </summary>
    private BulletType bulletType;
    public Controls controls;
    public LineRenderer shootLine;

    /// <summary>
    /// Aim line endpoints: linePos1 is the cannon position, and linePos2 is recomputed while
    /// dragging.
    /// </summary>
    private Vector2 linePos1;
    private Vector2 linePos2;

    public Color[] blocksColors;
    public Color warningColor;

    public UIPanel gamePausePanel;

    /// <summary>
    /// Seconds left before the speed-up tap becomes available; it only counts down while
    /// hourglassActive is set.
    /// </summary>
    float hourglassAvailableIn = 1f;
    float pauseOffIn = -1f;

    private Vector2 cannonPos;
    public GameObject cannon;
    public GameObject cannonPointerWrapper;
    public GameObject cannonCircle;
    public GameObject cannonArrow;

    /// <summary>
    /// Nine fixed orientations for a new row; both 0 and 360 are listed, so an unrotated look is
    /// drawn twice as often.
    /// </summary>
    float[] rotations = { 0f, 45f, 90f, 135f, 180f, 225f, 270f, 315f, 360 };
    /// <summary>
    /// Spin speeds in degrees: this table is used for waves 21 to 30 and fastRotationSpeeds after
    /// wave 30.
    /// </summary>
    float[] slowRotationSpeeds = { 15f, 45f, 60f };
    float[] fastRotationSpeeds = { 90f, 120f, 150f, 200f, 300f };

    /// <summary>
    /// Material float that Update advances each frame to scroll the aim line's texture.
    /// </summary>
    private readonly static string LINE_OFFSET_KEY = "_Offset";

    // vars
    private Vector2 shootDir;
    /// <summary>
    /// Cooldown in seconds before a tap can shoot; Update counts it down to 0, and TogglePause,
    /// EndTurn and RestartGame set it again.
    /// </summary>
    private float shootAvailableIn = 0.3f;

    // score
    public TextMeshProUGUI scoreText;
    public int score;

    public PopupText popupText;

    /// <summary>
    /// Kept between 1 and 20 by SetBallCount; also the number of balls OnBulletBotCollision waits
    /// for.
    /// </summary>
    private int ballCount;
    /// <summary>
    /// Also the index of the next uiBalls icon to restore, so icons brighten in the order balls
    /// come back.
    /// </summary>
    private int ballsReturned;

    List<Block> blocks = new List<Block>();
    public Image[] uiBalls;
    public Image doublePowerIcon;
    public Image hourglassIcon;
    /// <summary>
    /// Static count of volleys still owed double damage; OnPowerUp adds one per pickup and Shoot
    /// uses up one per volley.
    /// </summary>
    public static int DOUBLE_POWER_POWERUPS;

    public int Wave;

    // hourglass
    private bool hourglassAvailable;
    private bool hourglassActive;

    public bool GameRunning;
    public bool InputLocked;

    int bestScore;
    bool bestScorePopped;

    private Sequence unlockTweener;
    /// <summary>
    /// Set once the last ball returns; Update then calls EndTurn when endTurnIn reaches 0.
    /// </summary>
    private bool endingTurn;
    private float endTurnIn = 1f;

    public FloatingText floating;
    private Vector2 prevTouchPos;

    public LineRenderer lineRenderer;
    /// <summary>
    /// Grows by 0.1 per second of scaled time and is written to the line material's offset.
    /// </summary>
    private float offset;

    /// <summary>
    /// Time.time in milliseconds at the last touch-down; a release within 200 ms of it counts as a
    /// tap.
    /// </summary>
    private float touchDownTime;
    private float dragTimeDiff;

    /// <summary>
    /// Ignored outside a running game. The best-score popup fires once per game, the first time the
    /// score passes bestScore, and its text shows the stored best.
    /// </summary>
    public void AddScore(int amount) {
        if(!GameRunning) { return; }
        score += amount;
        scoreText.text = score.ToString();

        if(score > bestScore && !bestScorePopped) {
            bestScorePopped = true;
            SoundMgr.Instance().PlayPowerUp();
            popupText.Initialize("NEW BEST: " + bestScore + "!", 0.4f);
        }
    }

    /// <summary>
    /// Clamps first, so 0 becomes 1 and 25 becomes 20. Then only the first ballCount icons are
    /// shown and the rest are hidden.
    /// </summary>
    public void SetBallCount(int count) {
        ballCount = Mathf.Clamp(count, 1, 20);

        for(int i = 0; i < uiBalls.Length; i++) {
            if(i < ballCount) {
                uiBalls[i].gameObject.SetActive(true);
            } else {
                uiBalls[i].gameObject.SetActive(false);
            }
        }
    }

    void Awake () {
        // The cannon sits at 50% width and 90% height, the same point Shoot uses as each ball's
        // start.
        cannonPos = TransformUtils.PercentToXY(50f, 90f);
        cannon.transform.position = cannonPos;

        linePos1 = linePos2 = Vector3.zero;

        // Resets timeScale, the shot cooldown and the hourglass, and leaves the game unpaused.
        TogglePause(false);

        // Stays locked until UnlockInputsIn or EndTurn releases it.
        InputLocked = true;
        GameRunning = false;
    }

    public void RestartGame() {
        // Pooled objects are returned before the counters are reset, so nothing from the last game
        // stays on screen.
        DestroyAllBlocks();
        DestroyAllPowerUps();
        DestroyAllBullets();

        score = 0;
        scoreText.text = score.ToString();

        Time.timeScale = 1f;

        Wave = 0;

        DOUBLE_POWER_POWERUPS = 0;
        doublePowerIcon.DOKill();
        doublePowerIcon.DOFade(0f, 0.3f);

        hourglassIcon.DOKill();
        hourglassIcon.DOFade(0f, 0.3f);
        hourglassActive = false;
        hourglassAvailable = false;

        // Each GenerateSegment pushes the existing rows down 10% and adds a row at 20%, so three
        // calls leave rows at 40%, 30% and 20% with Wave at 3.
        SetBallCount(3);
        GenerateSegment();
        GenerateSegment();
        GenerateSegment();
        shootAvailableIn = 0.7f;
        PowerUp powerUp = SpawnPowerUp(PowerUpType.EXTRA_BALL);
        powerUp.SetPercentXY(Random.Range(20f, 80f), Random.Range(30f, 70f));

        // A best below 20 is raised to 20, so the first-game popup needs more than 20 points.
        bestScore = PlayerData.Instance().BestScore;
        if(bestScore < 20) { bestScore = 20; }

        bestScorePopped = false;

        GameRunning = true;

        // Input stays locked after a restart; the caller must use UnlockInputsIn to start play.
        InputLocked = true;
        TogglePause(false);
    }

    /// <summary>
    /// Maps the current bulletType to its pool name; any value not listed falls back to the normal
    /// bullet pool.
    /// </summary>
    private Bullet SpawnBullet() {
        string poolName;
        switch(bulletType) {
            case BulletType.NORMAL:
            default: {
                poolName = ObjectPool.BULLET_NORMAL;
                break;
            }
            case BulletType.BUBBLE: {
                poolName = ObjectPool.BULLET_BUBBLE;
                break;
            }
            case BulletType.FIRE: {
                poolName = ObjectPool.BULLET_FIRE;
                break;
            }
            case BulletType.LASER: {
                poolName = ObjectPool.BULLET_LASER;
                break;
            }
            case BulletType.MOON: {
                poolName = ObjectPool.BULLET_MOON;
                break;
            }
            case BulletType.RAINBOW: {
                poolName = ObjectPool.BULLET_RAINBOW;
                break;
            }
        }

        Transform bulletTransform = ObjectPool.Instance().Spawn(poolName);
        return bulletTransform.GetComponent<Bullet>();
    }

    /// <summary>
    /// Kills any pending unlock first, so only the most recent call's delay applies. The sequence
    /// runs on DOTween's default scaled time.
    /// </summary>
    public void UnlockInputsIn(float time = 1f) {
        bulletType = PlayerData.Instance().SavedBulletType;

        if(unlockTweener != null) {
            unlockTweener.Kill();
        }

        // After the delay it unpauses, unlocks input and resets the hourglass to a fresh 1-second
        // wait.
        unlockTweener = DOTween.Sequence().InsertCallback(time, () => {
            TogglePause(false);
            InputLocked = false;
            hourglassActive = false;
            hourglassAvailable = false;
            hourglassAvailableIn = 1f;
        });
    }

    /// <summary>
    /// Locks input for the whole volley; EndTurn unlocks it.
    /// </summary>
    private void Shoot() {
        if(InputLocked) { return;  }

        InputLocked = true;

        ballsReturned = 0;

        // Read once before the loop, so every ball in this volley shares the setting, even though
        // the counter drops below before any callback runs.
        bool doublePower = DOUBLE_POWER_POWERUPS > 0;

        Sequence seq = DOTween.Sequence();

        for(int i = 0; i < ballCount; i++) {
            uiBalls[i].DOFade(0.3f, 0.5f).SetDelay(0.15f);

            // Balls launch 0.15 s apart: with 3 balls, at 0, 0.15 and 0.30 s.
            seq.InsertCallback(i * 0.15f, () => {
                SoundMgr.Instance().PlayBallPop();
                Bullet bullet = SpawnBullet();
                bullet.Initialize(doublePower ? 2 : 1);
                bullet.SetPercentXY(50f, 90f);
                bullet.rigidbody.AddForce(shootDir * 40f);
                bullets.Add(bullet);
            });
        }

        // Uses up one double-power volley, never going below zero, and hides the icon once none
        // remain.
        DOUBLE_POWER_POWERUPS--;
        if(DOUBLE_POWER_POWERUPS < 0) { DOUBLE_POWER_POWERUPS = 0; }
        if(DOUBLE_POWER_POWERUPS == 0) {
            doublePowerIcon.DOFade(0f, 0.5f);
        }

        // Arms the hourglass; Update makes the speed-up available once this 0.3 s countdown ends.
        hourglassActive = true;
        hourglassAvailable = false;
        hourglassAvailableIn = 0.3f;
    }

    /// <summary>
    /// Linear scan of all blocks for any row index equal to Block.Y_DANGER_INDEX.
    /// </summary>
    private bool IsAnyBlockOnLastStep() {
        for(int i = 0; i < blocks.Count; i++) {
            Block block = blocks[i];
            if(block.yPosIndex == Block.Y_DANGER_INDEX) {
                return true;
            }
        }
        return false;
    }

    private void GenerateSegment() {
        // Does nothing while a block is on the danger row, so Wave does not advance and no row is
        // added.
        if(IsAnyBlockOnLastStep()) {
            return;
        }

        Wave++;

        List<Block> spawnedBlocks = new List<Block>();
        int healthSum = 0;

        for(int i = 0; i < blocks.Count; i++) {
            Block block = blocks[i];
            // Moves the target down by 10 points in percent space; the block reaches it by its own
            // means, since only targetPos changes here.
            Vector2 bPos = new Vector2(TransformUtils.XToPercent(block.targetPos.x), TransformUtils.YToPercent(block.targetPos.y));
            Vector2 mPos = new Vector2(bPos.x, bPos.y + 10f);
            block.targetPos = TransformUtils.PercentToXY(mPos.x, mPos.y);
            block.yPosIndex++;
            if(block.yPosIndex == Block.Y_DANGER_INDEX) {
                block.bodySprite.color = warningColor;
            }

            // Total health still on the board; it is subtracted from the new row's budget.
            healthSum += block.health;
        }

        // Every fifth wave spawns a random power-up from enum values 0 to 2. If the ball cap is
        // reached, an extra ball is re-rolled from values 1 and 2.
        if(Wave % 5 == 0 && Wave > 0) {
            PowerUpType type = (PowerUpType)Random.Range(0, 3);
            if(type == PowerUpType.EXTRA_BALL && ballCount >= 20) {
                type = (PowerUpType)Random.Range(1, 3);
            }
            PowerUp powerUp = SpawnPowerUp(type);
            powerUp.SetPercentXY(Random.Range(20f, 80f), Random.Range(30f, 70f));
        }

        // From wave 12 onward, every fourth wave also gives an extra ball while under the cap;
        // wave 20 meets both rules.
        if(Wave % 4 == 0 && Wave > 9 && ballCount < 20) {
            PowerUp powerUp = SpawnPowerUp(PowerUpType.EXTRA_BALL);
            powerUp.SetPercentXY(Random.Range(20f, 80f), Random.Range(30f, 70f));
        }

        int segmentMultiplier = 5;

        if(Wave < 30) {
            segmentMultiplier = 5;
        } else if(Wave >= 30 && Wave < 50) {
            segmentMultiplier = 6;
        } else if(Wave >= 50 && Wave < 80) {
            segmentMultiplier = 7;
        } else if(Wave >= 80 && Wave < 100) {
            segmentMultiplier = 8;
        } else {
            segmentMultiplier = 10;
        }
        
        // Budget is the wave, minus health still on the board, plus balls times the tier
        // multiplier, with a floor of 20. Example: wave 35, 50 health left, 10 balls times 6 gives
        // 45.
        int healthAmount = Wave - healthSum + ballCount * segmentMultiplier;
        if(healthAmount < 20) { healthAmount = 20; }
        if(Wave > 100) { healthAmount = (int)(healthAmount * 1.2f); }

        BlockType blockType = BlockType.SQUARE;
        int blockTypeAmount = 2;

        if(Wave >= 5 && Wave < 10) {
            blockTypeAmount = 2;
        } else if(Wave >= 10 && Wave < 15) {
            blockTypeAmount = 3;
        } else if(Wave >= 15 && Wave < 25) {
            blockTypeAmount = 4;
        } else if(Wave >= 25 && Wave < 40) {
            blockTypeAmount = 5;
        } else if(Wave >= 40) {
            blockTypeAmount = 6;
        }
        // 60% of the time the wave tiers are ignored and all six values are possible.
        if(Random.value > 0.4f) {
            blockTypeAmount = 6;
        }

        // Random.Range with ints excludes the upper bound, so this draws from values 0 to
        // blockTypeAmount minus 1.
        blockType = (BlockType)Random.Range(0, blockTypeAmount);

        float ctrlr = Random.value;

        // Final 10% override: above 0.95 gives a square, and 0.9 to 0.95 gives a rectangle.
        if(ctrlr > 0.9f) {
            if(ctrlr > 0.95f) {
                blockType = BlockType.SQUARE;
            } else {
                blockType = BlockType.RECTANGLE;
            }
        }

        int distributeAmount = 3;

        float rotation = rotations[Random.Range(0, rotations.Length)];
        float rotationSpeed = 0f;
        bool shouldRotate = false;

        // After wave 20, 70% of rows spin from a start of 0 degrees, with a random speed and
        // direction.
        if(Wave > 20 && Random.value > 0.3f) {
            rotation = 0f;
            shouldRotate = true;
            float[] rotSpeeds = Wave > 30 ? fastRotationSpeeds : slowRotationSpeeds;
            rotationSpeed = rotSpeeds[Random.Range(0, rotSpeeds.Length)];
            if(Random.value > 0.5f) {
                rotationSpeed *= -1f;
            }
        }

        float distributeChance = Random.value;

        // The minimum number of blocks per row rises to 4 for waves 16 to 29, or to 5 for waves 30
        // to 44, each with a 50% chance.
        if(Wave > 15 && Wave <  30 && distributeChance > 0.5f) {
            distributeAmount = 4;
        } else if(Wave >= 30 && Wave < 45 && distributeChance > 0.5f) {
            distributeAmount = 5;
        }

        // Integer range: yields from distributeAmount up to 6 blocks.
        int distributeRandom = Random.Range(distributeAmount, 7);

        float blockSize = 10f;

        // More blocks per row means smaller blocks, from 14.5 for three down to 11.5 for six.
        if(distributeRandom == 3) {
            blockSize = 14.5f;
        } else if(distributeRandom == 4) {
            blockSize = 13.5f;
        } else if(distributeRandom == 5) {
            blockSize = 12.5f;
        } else if(distributeRandom == 6) {
            blockSize = 11.5f;
        } else {
            blockSize = 10.5f;
        }

        if(distributeRandom == 6) {
            if(blockType == BlockType.SQUARE) {
                blockSize *= 0.9f;
            } else if(blockType == BlockType.TRIANGLE) {
                blockSize *= 1.1f;
            } else if(blockType == BlockType.RHOMB) {
                blockSize *= 1.1f;
            }
        } else if(distributeRandom == 5) {
            if(blockType == BlockType.TRIANGLE) {
                blockSize *= 1.1f;
            }
        }

        // Height scales by the screen's width-to-height ratio.
        float heightSize = blockSize * (TransformUtils.ScreenWidth() / TransformUtils.ScreenHeight());

        // Rectangles replace the count with 1 to 3 blocks of fixed width and 3.5 height.
        if(blockType == BlockType.RECTANGLE) {
            distributeRandom = Random.Range(1, 4);
            if(distributeRandom == 1) {
                blockSize = 70f;
                heightSize = 3.5f;
            } else if(distributeRandom == 2) {
                blockSize = 30f;
                heightSize = 3.5f;
            } else if(distributeRandom == 3) {
                blockSize = 23f;
                heightSize = 3.5f;
            }
        }

        // Spaces blocks evenly across the width: 3 blocks give 25, so they sit at 25%, 50% and
        // 75%.
        float xOffset = 100f / (distributeRandom + 1);

        double limit = healthAmount;

        float[] distribution = new float[distributeRandom];

        // Random weights from 1 to 10; the draw below may then raise one of them to make a tougher
        // block.
        for(int i = 0; i < distribution.Length; i++) {
            distribution[i] = Random.Range(1f, 10f);
        }

        float sr = Random.value;

        if(sr > 0.5f && sr <= 0.8f) {
            distribution[Random.Range(0, distribution.Length)] = Random.Range(7f, 10f);
        } else if(sr > 0.8f) {
            distribution[Random.Range(0, distribution.Length)] = Random.Range(20f, 25f);
        } else if(sr < 0.1f) {
            distribution[Random.Range(0, distribution.Length)] = Random.Range(15f, 20f);
        }

        double distrSum = 0d;

        for(int i = 0; i < distribution.Length; i++) {
            distrSum += distribution[i];
        }

        // Scales weights to the budget: with a budget of 30 and weights 2, 4, 6 (sum 12), the
        // ratio is 2.5 and healths are 5, 10, 15, truncated and never below 2.
        double dr = limit / distrSum;

        int[] distributedHealth = new int[distributeRandom];
        for(int i = 0; i < distributedHealth.Length; i++) {
            distributedHealth[i] = (int)(distribution[i] * dr);
            if(distributedHealth[i] < 2) {
                distributedHealth[i] = 2;
            }
        }

        for(int i = 0; i < distributeRandom; i++) {
            Block newBlock = SpawnBlock(blockType);
            float rot = rotation;
            if(blockType == BlockType.RECTANGLE) {
                rot = 0f;
                // Rectangles keep 75% of their share, at least 1, and never rotate.
                distributedHealth[i] = (int)(distributedHealth[i] * 0.75f);
                if(distributedHealth[i] < 1) {
                    distributedHealth[i] = 1;
                }
            }
            newBlock.Initialize(distributedHealth[i], blockSize, heightSize, rot, shouldRotate, rotationSpeed);
            newBlock.targetPos = TransformUtils.PercentToXY(xOffset + (xOffset * i), 20f);
            // Spawned 3 units off its target on y, so the row visibly slides into place.
            newBlock.transform.position = newBlock.targetPos - new Vector3(0f, 3f, 0f);
            blocks.Add(newBlock);
        }
    }

    /// <summary>
    /// Removing the block from the list keeps IsAnyBlockOnLastStep and the empty-board check in
    /// EndTurn accurate.
    /// </summary>
    public void Kill(Block block) {
        block.Die();
        blocks.Remove(block);
    }

    public void OnBulletBotCollision(Bullet bullet) {
        bullet.Die();

        uiBalls[ballsReturned].DOKill();
        uiBalls[ballsReturned].DOFade(1f, 0.5f);

        ballsReturned++;

        SoundMgr.Instance().PlaySwish();

        // The turn ends 0.6 s after the last ball returns; Update runs the countdown and calls
        // EndTurn.
        if(ballsReturned == ballCount) {
            endingTurn = true;
            endTurnIn = 0.6f;
        }
    }

    void EndTurn() {
        // A block still on the danger row when the turn ends loses the game.
        if(IsAnyBlockOnLastStep()) {
            EndGame();
            return;
        }

        // A cleared board gets two extra rows. Because the bonus is computed after them, clearing
        // at wave 10 gives 100 + 12 times 10 = 220.
        if(blocks.Count == 0) {
            GenerateSegment();
            GenerateSegment();
            SoundMgr.Instance().PlayPowerUp();
            int powerUpScore = 100 + Wave * 10;
            popupText.Initialize("FULL CLEAR!\n+ " + powerUpScore, 0.4f);
            AddScore(powerUpScore);
        } else if(blocks.Count < 5) {
            GenerateSegment();
        }
        SoundMgr.Instance().PlaySegmentEntry();
        GenerateSegment();
        // Undoes any hourglass speed-up from the volley.
        Time.timeScale = 1f;
        hourglassActive = false;
        hourglassAvailable = false;

        hourglassIcon.DOKill();
        hourglassIcon.DOFade(0f, 0.5f);
        shootAvailableIn = 0.3f;
        InputLocked = false;
    }

    public void EndGame() {
        // Pauses and locks input right away. Danger-row blocks shake at 0.5 s, and the UI is told
        // at 1.3 s.
        Handheld.Vibrate();
        TogglePause(true);
        InputLocked = true;
        GameRunning = false;
        Time.timeScale = 1f;
        Sequence seq = DOTween.Sequence();
        seq.InsertCallback(0.5f, () => {
            for(int i = 0; i < blocks.Count; i++) {
                Block block = blocks[i];
                if(block.yPosIndex == Block.Y_DANGER_INDEX) {
                    block.transform.DOShakePosition(1f, 0.1f);
                }
            }
        });
        seq.InsertCallback(1.3f, () => {
            UIManager.Instance().GameEnded();
        });
    }

    public void ContinueGame() {
        // Removes blocks whose row index is above 3, going backward so RemoveAt does not skip
        // entries. Pause and input lock stay as EndGame left them.
        for(int i = blocks.Count - 1; i >= 0; i--) {
            Block block = blocks[i];
            if(block.yPosIndex > 3) {
                block.Die();
                blocks.RemoveAt(i);
            }
        }

        GenerateSegment();

        shootAvailableIn = 1f;

        hourglassIcon.DOKill();
        hourglassIcon.DOFade(0f, 0.5f);
        hourglassActive = false;
        hourglassAvailable = false;
        hourglassAvailableIn = 1f;

        GameRunning = true;
    }

    public void DestroyAllBlocks() {
        // Iterates backward so RemoveAt leaves the entries still to visit unshifted.
        for(int i = blocks.Count - 1; i >= 0; i--) {
            Block block = blocks[i];
            block.Die();
            blocks.RemoveAt(i);
        }
    }

    public void DestroyAllBullets() {
        for(int i = bullets.Count - 1; i >= 0; i--) {
            Bullet bullet = bullets[i];
            bullets.RemoveAt(i);
            ObjectPool.Instance().Despawn(bullet.transform);
        }
    }

    /// <summary>
    /// Maps a block shape to its pool; any value not listed uses the square pool.
    /// </summary>
    private Block SpawnBlock(BlockType blockType) {
        string poolName;
        switch(blockType) {
            case BlockType.CIRCLE: {
                poolName = ObjectPool.BLOCK_CIRCLE;
                break;
            }
            case BlockType.TRIANGLE: {
                poolName = ObjectPool.BLOCK_TRIANGLE;
                break;
            }
            case BlockType.HEXAGON: {
                poolName = ObjectPool.BLOCK_HEXAGON;
                break;
            }
            case BlockType.SQUARE:
            default: {
                poolName = ObjectPool.BLOCK_SQUARE;
                break;
            }
            case BlockType.RHOMB: {
                poolName = ObjectPool.BLOCK_RHOMB;
                break;
            }
            case BlockType.RECTANGLE: {
                poolName = ObjectPool.BLOCK_RECTANGLE;
                break;
            }
        }

        Transform blockTransform = ObjectPool.Instance().Spawn(poolName);
        return blockTransform.GetComponent<Block>();
    }

    private void DestroyAllPowerUps() {
        for(int i = powerUps.Count - 1; i >= 0; i--) {
            PowerUp powerUp = powerUps[i];
            ObjectPool.Instance().Despawn(powerUp.transform);
            powerUps.RemoveAt(i);
        }
    }

    /// <summary>
    /// Any unlisted type spawns an extra ball. Every spawned power-up is registered in powerUps.
    /// </summary>
    private PowerUp SpawnPowerUp(PowerUpType powerUpType) {
        PowerUp powerUp;

        switch(powerUpType) {
            case PowerUpType.DAMAGE: {
                powerUp = ObjectPool.Instance().Spawn(ObjectPool.POWER_UP_DAMAGE).GetComponent<PowerUp>();
                break;
            }
            default:
            case PowerUpType.EXTRA_BALL: {
                powerUp = ObjectPool.Instance().Spawn(ObjectPool.POWER_UP_EXTRA_BALL).GetComponent<PowerUp>();
                break;
            }
            case PowerUpType.DOUBLE_POWER: {
                powerUp = ObjectPool.Instance().Spawn(ObjectPool.POWER_UP_DOUBLE_POWER).GetComponent<PowerUp>();
                break;
            }
        }
        powerUps.Add(powerUp);
        return powerUp;
    }

    public void OnPowerUp(PowerUp powerUp) {
        // At 20 balls an extra-ball pickup adds nothing, but the sound below still plays.
        if(powerUp.type == PowerUpType.EXTRA_BALL && ballCount < 20) {
            SetBallCount(ballCount + 1);

            SoundMgr.Instance().PlaySwish();
            Bullet bullet = SpawnBullet();
            bullet.Initialize(1);
            bullet.transform.position = powerUp.transform.position;
            bullets.Add(bullet);
            // The new ball flies upward with a random x tilt between -1 and 1.
            Vector2 bulletDir = new Vector2(Random.Range(-1f, 1f), 1f).normalized;
            bullet.rigidbody.AddForce(bulletDir * 40f);

            // Its icon is dimmed like those of balls in flight, so it brightens when the ball
            // returns.
            Color uiBallColor = uiBalls[ballCount - 1].color;
            uiBallColor.a = 0.3f;
            uiBalls[ballCount - 1].color = uiBallColor;

        } else if(powerUp.type == PowerUpType.DAMAGE) {

            // Damage halves every block's health, rounding down: 7 becomes 3.
            for(int i = blocks.Count - 1; i >= 0; i--) {
                Block block = blocks[i];

                float damage = block.health;
                damage *= 0.5f;
                int damageInt = (int)Mathf.Floor(damage);

                block.SetHealth(damageInt);
                block.ScaleToDamage();

                BlockDamageParticles damageParticle = ObjectPool.Instance().Spawn(ObjectPool.BLOCK_DAMAGE_PARTICLES).GetComponent<BlockDamageParticles>();
                damageParticle.transform.position = block.transform.position;
                damageParticle.Initialize(block.bodySprite.color);
            }

        } else if(powerUp.type == PowerUpType.DOUBLE_POWER) {
            doublePowerIcon.DOFade(1f, 0.5f);

            // Pickups stack; each one covers one more volley.
            DOUBLE_POWER_POWERUPS++;
        }

        SoundMgr.Instance().PlayPowerUp();
    }

	void Update() {
        if(!GameRunning) {
            return;
        }

        // Cooldowns run on scaled time, so an hourglass speed-up shortens them too.
        shootAvailableIn -= Time.deltaTime;
        if(shootAvailableIn < 0) { shootAvailableIn = 0; }

        bool shouldShoot = shootAvailableIn <= 0f;

        float timeMs = Time.time * 1000f;

        offset += Time.deltaTime * 0.1f;
        lineRenderer.material.SetFloat(LINE_OFFSET_KEY, offset);

        Vector2 touchPos = ScreenUtils.MainCamera.ScreenToWorldPoint(controls.TouchPosition);

        if(controls.TouchDown) {
            // On touch-down the previous position is reset, so the first drag frame has zero
            // delta.
            prevTouchPos = touchPos;
        }
        Vector2 dragDelta = touchPos - prevTouchPos;

        float touchPosXP = TransformUtils.XToPercent(touchPos.x);
        float touchPosYP = TransformUtils.YToPercent(touchPos.y);

        // Taps only count between 10% and 90% of the screen height; outside that band they neither
        // shoot nor speed up.
        bool tappingOnPlayArea = touchPosXP > 0f && touchPosXP < 100f && touchPosYP > 10f && touchPosYP < 90f;

        // The end-turn countdown runs before the pause checks, so a turn can still end while
        // paused.
        endTurnIn -= Time.deltaTime;
        if(endTurnIn < 0) {
            endTurnIn = 0;
        }
        if(endingTurn && endTurnIn == 0f) {
            endingTurn = false;
            EndTurn();
        }

        if(paused) {
            return;
        }

        if(gamePausePanel.isVisible) {
            return;
        }

        // Each tap during a volley raises timeScale by 1, from 1 to 2 to 3 at most, and spins the
        // icon.
        if(controls.TouchDown && hourglassAvailable && tappingOnPlayArea && Time.timeScale < 3f) {
            Time.timeScale++;

            hourglassIcon.transform.DOKill();
            hourglassIcon.transform.DORotate(new Vector3(0f, 0f, 360f), 1f, RotateMode.LocalAxisAdd);
        }

        if(hourglassActive) {
            hourglassAvailableIn -= Time.deltaTime;
            if(hourglassAvailableIn < 0f) { hourglassAvailableIn = 0f; }

            if(!hourglassAvailable && hourglassAvailableIn == 0f) {
                hourglassAvailable = true;
                hourglassIcon.DOKill();
                hourglassIcon.DOFade(1f, 0.5f);
            }
        }

        if(!InputLocked) {
            if(controls.TouchDown && shouldShoot && tappingOnPlayArea && !InputLocked) {
                touchDownTime = timeMs;
            }

            if(controls.TouchUp && !gamePausePanel.isVisible && shouldShoot) {
                float touchTDiff = timeMs - touchDownTime;

                // A release counts as a shot only if it comes within 200 ms of touch-down; a
                // longer hold is treated as aiming.
                if(touchTDiff < 200f && tappingOnPlayArea && !InputLocked) {
                    Shoot();
                }
            }

            if(controls.IsDragging) { 
                dragTimeDiff += Time.deltaTime;

                linePos1 = cannonPos;
                linePos2 = ScreenUtils.MainCamera.ScreenToWorldPoint(controls.TouchPosition);

                float cPos = TransformUtils.PercentToY(50f);

                float minX = TransformUtils.PercentToX(5f);
                float maxX = TransformUtils.PercentToX(95f);
                linePos2.x = Mathf.Clamp(linePos2.x, minX, maxX);

                if(linePos2.y < cPos) {
                    linePos2.y = cPos;
                }

                float magnX = Mathf.Clamp(touchPosXP, 5f, 95f);
                float magnY = Mathf.Clamp(touchPosYP, 20f, 80f);

                float verticalOffset = MathUtils.Map(magnY, 20f, 60f, 0f, 30f);

                float maxGl = -100f - verticalOffset;
                float minGl = -maxGl;

                float rot = cannonPointerWrapper.transform.eulerAngles.z;

                float tOff = MathUtils.Map(magnY, 20f, 80f, 1f, 3f);
                // Horizontal drag turns the pointer, scaled by 1600 times deltaTime, and the angle
                // is clamped to -90 to 90 degrees.
                rot += dragDelta.x * Time.deltaTime * 1600f;
                rot = MathUtils.ClampAngle(rot, -90f, 90f);
                cannonPointerWrapper.transform.rotation = Quaternion.Euler(0f, 0f, rot);

                // The shot direction comes from the rendered arrow, so it always matches what the
                // player sees.
                shootDir = (Vector2)(cannonArrow.transform.position - cannonCircle.transform.position).normalized;

                float lineMinSize = TransformUtils.ScreenWidth() * 0.5f;
                float lineMaxSize = TransformUtils.ScreenWidth() * 0.8f;

                float lineSize;

                // The aim line is longest (80% of screen width) with the finger at mid-screen and
                // shrinks to 50% toward either edge.
                if(magnX < 50f) {
                    lineSize = MathUtils.Map(magnX, 5f, 50f, lineMinSize, lineMaxSize);
                } else {
                    lineSize = MathUtils.Map(magnX, 50f, 95f, lineMaxSize, lineMinSize);
                }

                linePos2 = linePos1 + lineSize * shootDir;

                shootLine.SetPosition(1, linePos1);
                shootLine.SetPosition(0, linePos2);
            }
        }

        // Stored last, so the next frame's dragDelta covers exactly one frame of finger movement.
        prevTouchPos = touchPos;
	}

    /// <summary>
    /// Either way, it resets the shot cooldown, restores normal speed and withdraws the hourglass.
    /// </summary>
    public void TogglePause(bool toggle) {
        shootAvailableIn = 0.3f;
        Time.timeScale = 1f;
        hourglassAvailable = false;
        paused = toggle;
    }

    private bool paused;
}
