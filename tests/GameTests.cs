using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene and drives it as the example does. The layout is random.
/// </summary>
public class GameTests
{
    Host host = new Host();
    GameManager Game => host.game;

    /// <summary>
    /// A new game, waited until a tap shoots.
    /// </summary>
    void Play()
    {
        host.Do("play");
        host.Wait(1.5f);
    }

    void Tap(float x = 540f, float y = 960f)
    {
        host.Do($"down {x} {y}");
        host.Do($"up {x} {y}");
    }

    void FinishTurn()
    {
        for (int i = 0; i < 300 && (Game.InputLocked || Game.bullets.Count > 0); i++) host.Wait(0.2f);
        host.Wait(0.4f);
    }

    static Block[] Blocks() => Object.FindObjectsOfType<Block>();
    float Angle() => MathUtils.ClampAngle(Game.cannonPointerWrapper.transform.eulerAngles.z, -180f, 180f);
    int HudBalls() => Game.uiBalls.Count(b => b.gameObject.activeSelf);

    PowerUp PlacePowerUp(string pool)
    {
        Object.FindObjectOfType<PowerUp>().SetPercentXY(90f, 30f);
        PowerUp powerUp = ObjectPool.Instance().Spawn(pool).GetComponent<PowerUp>();
        Game.powerUps.Add(powerUp);
        powerUp.SetPercentXY(50f, 70f);
        return powerUp;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.06f, $"expected {expected}, was {actual}");
    }

    [Fact]
    public void PlayDealsThreeRowsAnExtraBallAndLocksThePointerForASecond()
    {
        host.Do("play");
        Tap();
        string screen = host.Do("wait 0.5");
        Assert.Empty(Game.bullets);
        Assert.Contains("score 0\n", screen);
        Assert.Contains("HUD balls 1.00 1.00 1.00,", screen);
        Assert.Equal(PowerUpType.EXTRA_BALL, Object.FindObjectsOfType<PowerUp>().Single().type);
        foreach (var row in Blocks().GroupBy(b => b.yPosIndex))
        {
            bool bars = row.First().gameObject.name == ObjectPool.BLOCK_RECTANGLE;
            Assert.InRange(row.Count(), bars ? 1 : 3, bars ? 3 : 6);
        }
        Assert.Equal(new[] { 0, 1, 2 }, Blocks().Select(b => b.yPosIndex).Distinct().OrderBy(i => i));
    }

    int[] NewRow(int wave)
    {
        Game.DestroyAllBlocks();
        Game.Wave = wave - 1;
        typeof(GameManager).GetMethod("GenerateSegment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null);
        return Blocks().OrderBy(b => b.targetPos.x).Select(b => b.health).ToArray();
    }

    [Fact]
    public void ARowsHealthSharesTheWavesBudgetAndEachBarTakesThreeQuartersOnce()
    {
        Play();
        for (int n = 0; n < 20; n++)
        {
            int[] row = NewRow(30);
            if (Blocks()[0].gameObject.name != ObjectPool.BLOCK_RECTANGLE) Assert.InRange(row.Sum(), 40, 52);
        }
        int first = 0, last = 0;
        for (int n = 0; n < 4000; n++)
        {
            int[] row = NewRow(41);
            if (row.Length > 1 && Blocks()[0].gameObject.name == ObjectPool.BLOCK_RECTANGLE) { first += row[0]; last += row[^1]; }
        }
        Assert.True(last > first * 0.82f, $"{last} of {first}");
    }

    [Fact]
    public void ALongDragTurnsTheCannonAtMostNinetyDegreesAndDoesNotShoot()
    {
        Play();
        host.Do("down 140 960");
        host.Wait(0.3f);
        host.Do("move 240 960");
        Assert.NotEqual(0f, Angle());
        Assert.Contains("aim line", host.Print());
        for (int x = 340; x < 1080; x += 100) host.Do($"move {x} 960");
        host.Do("up 1040 960");
        Assert.Equal(90f, System.MathF.Abs(Angle()), 2);
        host.Wait(0.3f);
        Assert.Empty(Game.bullets);
    }

    [Fact]
    public void APressOfTwoHundredMillisecondsOrMoreDoesNotShoot()
    {
        Play();
        host.Do("down 540 960");
        host.Wait(0.2f);
        host.Do("up 540 960");
        host.Wait(0.3f);
        Assert.Empty(Game.bullets);
        host.Do("down 540 960");
        host.Wait(0.1f);
        host.Do("up 540 960");
        host.Wait(0.1f);
        Assert.NotEmpty(Game.bullets);
    }

    [Fact]
    public void ATapFiresTheVolleyUpTheAimOneBallEachFifteenHundredthsAndDimsTheHud()
    {
        Play();
        Object.FindObjectOfType<PowerUp>().SetPercentXY(90f, 30f);
        Tap(540f, 1900f);
        Tap(540f, 100f);
        host.Wait(0.3f);
        Assert.Empty(Game.bullets);
        Tap();
        host.Wait(0.05f);
        Bullet first = Game.bullets.Single();
        Assert.Equal(0f, first.rigidbody.velocity.x, 3);
        Assert.True(first.rigidbody.velocity.y > 0f);
        host.Wait(0.15f);
        Assert.Equal(2, Game.bullets.Count);
        host.Wait(0.5f);
        Assert.All(Game.uiBalls.Take(3), b => Assert.True(b.color.a < 1f));
    }

    [Fact]
    public void AHitTakesTheBallsPowerOffTheLabelAndScoresItAndABlockAtZeroLeaves()
    {
        Play();
        Object.FindObjectOfType<PowerUp>().SetPercentXY(90f, 30f);
        Block block = Blocks()[0];
        block.SetHealth(2);
        block.targetPos = block.transform.position = TransformUtils.PercentToXY(50f, 60f);
        Tap();
        host.Wait(0.35f);
        Assert.Equal("1", block.healthText.text);
        Assert.Equal(1, Game.score);
        Assert.Contains("floating \"+1\"", host.Print());
        host.Wait(0.15f);
        Assert.False(block.gameObject.activeSelf);
        Assert.Equal(2, Game.score);
    }

    [Fact]
    public void WhenTheLastBallIsBackTheHudRelightsTheRowsStepDownAndANewRowEnters()
    {
        Play();
        Tap();
        host.Wait(1f);
        Assert.True(Game.InputLocked);
        FinishTurn();
        Assert.False(Game.InputLocked);
        Assert.Empty(Game.bullets);
        Assert.All(Game.uiBalls.Take(3), b => Assert.Equal(1f, b.color.a, 2));
        Assert.InRange(Game.Wave, 4, 6);
        Assert.Contains(Blocks(), b => b.yPosIndex == 0);
        Assert.All(Blocks(), b => Assert.InRange(b.yPosIndex, 0, Game.Wave - 1));
    }

    [Fact]
    public void AFullClearAddsTwoRowsAndItsBonusAndFewerThanFiveBlocksOneExtraRow()
    {
        PlayerData.Instance().BestScore = 1000;
        Play();
        Object.FindObjectOfType<PowerUp>().SetPercentXY(90f, 30f);
        foreach (Block b in Blocks()) Game.Kill(b);
        Tap();
        FinishTurn();
        Assert.Equal(6, Game.Wave);
        Assert.Equal(150, Game.score);
        Assert.Equal("FULL CLEAR!\n+ 150", Game.popupText.text.text);

        Block kept = Blocks()[0];
        foreach (Block b in Blocks().Skip(1)) Game.Kill(b);
        kept.SetHealth(100);
        kept.targetPos = kept.transform.position = TransformUtils.PercentToXY(5f, 50f);
        foreach (PowerUp p in Object.FindObjectsOfType<PowerUp>()) p.SetPercentXY(90f, 30f);
        Tap();
        FinishTurn();
        Assert.Equal(8, Game.Wave);
    }

    [Fact]
    public void AnExtraBallAddsAHudBallAndABallInFlight()
    {
        Play();
        PowerUp powerUp = Object.FindObjectOfType<PowerUp>();
        powerUp.SetPercentXY(50f, 70f);
        Tap();
        host.Wait(0.25f);
        Assert.False(powerUp.gameObject.activeSelf);
        Assert.Empty(Game.powerUps);
        Assert.Equal(4, HudBalls());
        Assert.Equal(3, Game.bullets.Count);
    }

    [Fact]
    public void TheBallCountStaysWithinOneAndTwentyAndNoExtraBallIsGivenPastTwenty()
    {
        Play();
        Game.SetBallCount(0);
        Assert.Equal(1, HudBalls());
        Game.SetBallCount(25);
        Assert.Equal(20, HudBalls());
        Object.FindObjectOfType<PowerUp>().SetPercentXY(50f, 70f);
        Tap();
        host.Wait(0.25f);
        Assert.Equal(20, HudBalls());
        Assert.Equal(2, Game.bullets.Count);
    }

    [Fact]
    public void DamageHalvesEveryBlocksHealthWithParticles()
    {
        Play();
        Dictionary<Block, int> before = Blocks().ToDictionary(b => b, b => b.health);
        PlacePowerUp(ObjectPool.POWER_UP_DAMAGE);
        Tap();
        host.Wait(0.22f);
        Assert.All(before, b => Assert.Equal(b.Value / 2, b.Key.health));
        Assert.Equal(before.Count, Object.FindObjectsOfType<BlockDamageParticles>().Length);
    }

    [Fact]
    public void DoublePowerShowsItsIconAndOnlyTheNextVolleyHitsForTwo()
    {
        Play();
        PlacePowerUp(ObjectPool.POWER_UP_DOUBLE_POWER);
        Tap();
        host.Wait(0.8f);
        Assert.Equal(1f, Game.doublePowerIcon.color.a, 2);
        Assert.All(Game.bullets, b => Assert.Equal(1, b.power));
        FinishTurn();
        foreach (PowerUp p in Object.FindObjectsOfType<PowerUp>()) p.gameObject.SetActive(false);
        Tap();
        host.Wait(0.05f);
        Assert.All(Game.bullets, b => Assert.Equal(2, b.power));
        FinishTurn();
        Tap();
        host.Wait(0.05f);
        Assert.Equal(1, Game.bullets.Single().power);
    }

    [Fact]
    public void TapsFromAThirdOfASecondIntoAVolleySpeedTimeUpToThreeUntilTheTurnEnds()
    {
        Play();
        Tap();
        host.Wait(0.1f);
        Tap();
        Assert.Equal(1f, Time.timeScale);
        host.Wait(0.3f);
        Tap();
        Assert.Equal(2f, Time.timeScale);
        Tap();
        Tap();
        Assert.Equal(3f, Time.timeScale);
        Assert.True(Game.hourglassIcon.color.a > 0f);
        FinishTurn();
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PassingTheBestPopsNewBestOncePerGameAndTheBestIsKept()
    {
        PlayerData.Instance().BestScore = 0;
        Play();
        Game.AddScore(20);
        Assert.False(Game.popupText.gameObject.activeSelf);
        Game.AddScore(1);
        Assert.Contains("popup \"NEW BEST: 20!\"", host.Print());
        host.Wait(2f);
        Game.AddScore(5);
        Assert.False(Game.popupText.gameObject.activeSelf);
        Game.EndGame();
        host.Wait(1.5f);
        Assert.Equal(26, PlayerData.Instance().BestScore);
        Play();
        Game.AddScore(26);
        Assert.False(Game.popupText.gameObject.activeSelf);
        Game.AddScore(1);
        Assert.Equal("NEW BEST: 26!", Game.popupText.text.text);
    }

    [Fact]
    public void ABlockOnTheDangerRowAtTurnEndVibratesShakesItAndShowsGameOver()
    {
        Play();
        Block block = Blocks()[0];
        block.SetHealth(100);
        block.yPosIndex = Block.Y_DANGER_INDEX;
        block.targetPos = block.transform.position = TransformUtils.PercentToXY(5f, 80f);
        var console = new StringWriter();
        System.Console.SetOut(console);
        Tap();
        for (int i = 0; i < 1200 && Game.GameRunning; i++) host.Wait(0.05f);
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("(vibration)", console.ToString());
        host.Wait(0.8f);
        Assert.True((block.transform.position - block.targetPos).magnitude > 0.001f);
        Assert.False(host.ui.gameOverPanel.isVisible);
        host.Wait(0.6f);
        Assert.True(host.ui.gameOverPanel.isVisible);
        float x = host.gameOverImage.localPosition.x;
        host.Wait(0.2f);
        Assert.NotEqual(x, host.gameOverImage.localPosition.x);
    }

    [Fact]
    public void ContinueClearsTheLowRowsAndGoesOnFromTheScoreAndPlayStartsANewGame()
    {
        Play();
        Block low = Blocks().First(b => b.yPosIndex == 0), kept = Blocks().First(b => b.yPosIndex == 1);
        low.yPosIndex = 5;
        Game.AddScore(7);
        Game.EndGame();
        host.Wait(1.5f);
        host.Do("continue");
        Assert.False(host.ui.gameOverPanel.isVisible);
        Assert.All(Blocks(), b => Assert.InRange(b.yPosIndex, 0, 3));
        Assert.Equal(2, kept.yPosIndex);
        Assert.Contains(Blocks(), b => b.yPosIndex == 0);
        Assert.Equal(7, Game.score);
        host.Wait(1.5f);
        Tap();
        host.Wait(0.1f);
        Assert.NotEmpty(Game.bullets);
        host.Do("play");
        Assert.Equal(0, Game.score);
        Assert.Equal(3, Game.Wave);
    }

    [Fact]
    public void WhilePausedThePointerNeitherAimsShootsNorFastForwards()
    {
        Play();
        host.Do("pause");
        Tap();
        host.Do("down 540 960");
        host.Wait(0.3f);
        host.Do("move 900 960");
        host.Do("up 900 960");
        host.Wait(0.3f);
        Assert.Empty(Game.bullets);
        Assert.Equal(0f, Angle());
        Assert.Contains("pause panel", host.Print());
        host.Do("resume");
        host.Wait(0.4f);
        Tap();
        host.Wait(0.5f);
        Assert.NotEmpty(Game.bullets);
        host.Do("pause");
        Tap();
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ASavedBulletTypeFiresBallsFromItsPool()
    {
        PlayerPrefs.SetInt("BulletType", (int)BulletType.FIRE);
        try
        {
            Play();
            Tap();
            host.Wait(0.1f);
            Assert.Equal(ObjectPool.BULLET_FIRE, Game.bullets.Single().gameObject.name);
        }
        finally
        {
            PlayerPrefs.SetInt("BulletType", (int)BulletType.NORMAL);
        }
    }

    [Fact]
    public void BasicsMovesBothCubesByMinusTwoTwoAndBackForever()
    {
        host = new Host("basics");
        Vector3 a = host.cubeA.position, b = host.cubeB.position, by = new Vector3(-2f, 2f, 0f);
        host.Wait(1f);
        Near(a + by, host.cubeA.position);
        Near(b + by, host.cubeB.position);
        host.Wait(1f);
        Near(a, host.cubeA.position);
        Near(b, host.cubeB.position);
        host.Wait(1f);
        Near(a + by, host.cubeA.position);
    }

    [Fact]
    public void SequencesRaisesTurnsFlattensAndSlidesForwardBackTwiceThenStops()
    {
        host = new Host("sequences");
        Transform t = host.target;
        host.Wait(1f);
        Near(new Vector3(2f, 2f, 0f), t.position);
        Assert.InRange(t.eulerAngles.y, 132f, 136f);
        host.Wait(1f);
        Near(new Vector3(4f, 2f, 0f), t.position);
        Assert.Equal(0.2f, t.localScale.y, 1);
        host.Wait(2f);
        Near(Vector3.zero, t.position);
        host.Wait(2f);
        Near(new Vector3(4f, 2f, 0f), t.position);
        host.Wait(2.5f);
        Near(Vector3.zero, t.position);
        Near(Vector3.one, t.localScale);
        host.Wait(1f);
        Near(Vector3.zero, t.position);
    }

    List<SwipeDirection> Swipe(params (int x, int y)[] ends)
    {
        var seen = new List<SwipeDirection>();
        host.controls.onSwipe += s => seen.Add(s.Direction);
        foreach (var (x, y) in ends)
        {
            host.Do("down 540 960");
            host.Do($"move {x} {y}");
            host.Do($"up {x} {y}");
        }
        return seen;
    }

    static readonly (int, int)[] FourWays = { (540, 1400), (540, 400), (100, 960), (1000, 960) };
    static readonly SwipeDirection[] FourDirections = { SwipeDirection.UP, SwipeDirection.DOWN, SwipeDirection.LEFT, SwipeDirection.RIGHT };

    [Fact]
    public void MouseSwipesAreReportedUpDownLeftAndRight()
    {
        Assert.Equal(FourDirections, Swipe(FourWays));
    }

    [Fact]
    public void TouchSwipesOnAndroidAreReportedUpDownLeftAndRight()
    {
        Application.platform = RuntimePlatform.Android;
        try
        {
            Assert.Equal(FourDirections, Swipe(FourWays));
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    [Fact]
    public void ADiagonalSwipeKeepsTheLastDirectionAndATapIsNoSwipe()
    {
        Assert.Equal(new[] { SwipeDirection.LEFT, SwipeDirection.LEFT }, Swipe((100, 960), (840, 1260), (540, 960)));
    }

    [Fact]
    public void IsGameObjectClickedFindsTheBlockUnderThePress()
    {
        Play();
        Block block = Blocks().First(b => b.yPosIndex == 0), other = Blocks().First(b => b.yPosIndex == 1);
        Vector3 p = Camera.main.WorldToScreenPoint(block.transform.position);
        host.Do($"down {p.x} {p.y}");
        Assert.True(host.controls.IsGameObjectClicked(block.gameObject));
        Assert.False(host.controls.IsGameObjectClicked(other.gameObject));
        host.Do($"up {p.x} {p.y}");
        Assert.False(host.controls.IsGameObjectClicked(block.gameObject));
        host.Do($"down {p.x} {p.y}");
        host.controls.InputLocked = true;
        host.Wait(0.1f);
        Assert.False(host.controls.IsGameObjectClicked(block.gameObject));
    }

    [Fact]
    public void ThreeDPickingFindsTheCubeUnderTheMouse()
    {
        host = new Host("basics");
        Vector3 a = Camera.main.WorldToScreenPoint(host.cubeA.position);
        host.Do($"move {a.x} {a.y}");
        Assert.Null(host.controls.Raycast3D());
        host.Do($"down {a.x} {a.y}");
        Assert.Equal(host.cubeA.gameObject, host.controls.Raycast3D());
        Assert.True(host.controls.Is3DObjectClicked(host.cubeA.gameObject));
        Assert.False(host.controls.Is3DObjectClicked(host.cubeB.gameObject));
        Assert.True(host.controls.IsAny3DObjectClicked());
        host.Do("move 540 1800");
        Assert.Null(host.controls.Raycast3D());
        Assert.False(host.controls.IsAny3DObjectClicked());
    }
}
