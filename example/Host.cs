/*
 * Runs the game's components without an editor, driven by text commands. The constructor builds
 * one of three scenes out of GameObjects and components under an inactive root, wiring every field
 * a scene file would hold, then activates it. Do splits a command into a verb and numbers. wait
 * advances whole 1/60 s frames through Engine.Frame and returns Print's report, while down, move
 * and up call Pointer, which sets Input's mouse and touch state for one frame. The game commands
 * and the full report need fields only BuildGame sets, and a null game marks the other two scenes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds a scene from the real classes as a scene file would hold it, runs
/// frames of 1/60 s, feeds the pointer and the scene's buttons, and prints what is on screen.
/// </summary>
public class Host
{
    public const float Step = 1f / 60f;

    /// <summary>
    /// Set only by BuildGame; in the basics and sequences scenes game stays null, and Do and Print
    /// test that to fall back to their short forms.
    /// </summary>
    public GameManager game;
    public UIManager ui;
    public Controls controls;
    public GameObject pausePanel;
    /// <summary>
    /// BuildBasics sets cubeA and cubeB, the sequences scene sets target and BuildGame sets
    /// gameOverImage; Print's short form skips whichever are null.
    /// </summary>
    public Transform cubeA, cubeB, target, gameOverImage;

    /// <summary>
    /// scene: "game" (the default), "basics" or "sequences".
    /// </summary>
    public Host(string scene = "game")
    {
        Engine.NewScene();
        var root = new GameObject("Scene");
        // The root stays inactive while it is filled, so under Unity's activation rules no
        // component wakes before its fields are assigned; the constructor's last step activates
        // it.
        root.SetActive(false);
        // Obj places everything at z 0, so a camera 10 units back along -z faces the whole scene.
        Obj("Main Camera", root.transform).AddComponent<Camera>().transform.localPosition = new Vector3(0f, 0f, -10f);
        // Every scene gets a Controls object; only BuildGame hands it on, to GameManager.
        controls = Obj("Controls", root.transform).AddComponent<Controls>();
        // Any other scene name throws ArgumentException before the root is ever activated.
        if (scene == "game") BuildGame(root.transform);
        else if (scene == "basics") BuildBasics(root.transform);
        else if (scene == "sequences") root.AddComponent<Sequences>().target = target = Obj("Target", root.transform).transform;
        else throw new System.ArgumentException("no scene " + scene);
        root.SetActive(true);
    }

    /// <summary>
    /// Makes a named child of parent at local (x, y, 0) with local scale (sx, sy, 1).
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0f, float y = 0f, float sx = 1f, float sy = 1f)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = new Vector3(x, y, 0f);
        g.transform.localScale = new Vector3(sx, sy, 1f);
        return g;
    }

    /// <summary>
    /// Two cubes one unit either side of the centre, each with a BoxCollider, handed to a Basics
    /// component on the root.
    /// </summary>
    void BuildBasics(Transform root)
    {
        cubeA = Obj("Cube A", root, -1f, 0f).transform;
        cubeB = Obj("Cube B", root, 1f, 0f).transform;
        cubeA.gameObject.AddComponent<BoxCollider>();
        cubeB.gameObject.AddComponent<BoxCollider>();
        Basics basics = root.gameObject.AddComponent<Basics>();
        basics.cubeA = cubeA;
        basics.cubeB = cubeB;
    }

    void BuildGame(Transform root)
    {
        // The camera sees 10 units high; y percents run from the top.
        float h = 10f, w = h * Screen.width / Screen.height;
        // Turns a percent from the top into world y: with h = 10, y(10) = 5 - 1 = 4 and y(93) = 5
        // - 9.3 = -4.3.
        System.Func<float, float> y = percent => h / 2f - percent / 100f * h;

        // Prefabs sit under an inactive holder, so they never show or update; ObjectPool.Spawn
        // clones one and activates the clone.
        GameObject holder = Obj("Prefabs", root);
        holder.SetActive(false);
        var prefabs = new List<GameObject>();
        // Each prefab is named with a prefix plus the enum name, which must equal the matching
        // ObjectPool constant, because Spawn finds prefabs by exact name.
        foreach (BulletType type in System.Enum.GetValues<BulletType>())
        {
            GameObject ball = Obj("BULLET_" + type, holder.transform, 0f, 0f, 0.2f, 0.2f);
            ball.AddComponent<SpriteRenderer>();
            ball.AddComponent<CircleCollider2D>();
            Rigidbody2D body = ball.AddComponent<Rigidbody2D>();
            body.mass = 4f;
            // Bullet needs its body so Initialize can zero the velocity of a reused ball.
            ball.AddComponent<Bullet>().rigidbody = body;
            prefabs.Add(ball);
        }
        foreach (BlockType type in System.Enum.GetValues<BlockType>())
        {
            GameObject g = Obj("BLOCK_" + type, holder.transform);
            // Only the circle block gets a round collider; triangle, hexagon and rhomb blocks
            // collide as boxes.
            if (type == BlockType.CIRCLE) g.AddComponent<CircleCollider2D>();
            else g.AddComponent<BoxCollider2D>();
            Block block = g.AddComponent<Block>();
            // Block.Initialize colours bodySprite and SetHealth writes healthText, so both must be
            // wired before any block spawns.
            block.bodySprite = g.AddComponent<SpriteRenderer>();
            block.healthText = Obj("Health", g.transform).AddComponent<TextMeshPro>();
            prefabs.Add(g);
        }
        foreach (PowerUpType type in System.Enum.GetValues<PowerUpType>())
        {
            GameObject g = Obj("POWER_UP_" + type, holder.transform, 0f, 0f, 0.4f, 0.4f);
            // A trigger, so a ball passes through and Bullet.OnTriggerEnter2D collects it instead
            // of bouncing.
            g.AddComponent<CircleCollider2D>().isTrigger = true;
            g.AddComponent<PowerUp>().type = type;
            prefabs.Add(g);
        }
        // Named by the ObjectPool constants themselves, so Spawn(ObjectPool.FLOATING_TEXT) and
        // Spawn(ObjectPool.BLOCK_DAMAGE_PARTICLES) find these two.
        GameObject particles = Obj(ObjectPool.BLOCK_DAMAGE_PARTICLES, holder.transform);
        particles.AddComponent<BlockDamageParticles>().sprite = particles.AddComponent<SpriteRenderer>();
        GameObject floating = Obj(ObjectPool.FLOATING_TEXT, holder.transform);
        floating.AddComponent<FloatingText>().text = Obj("Text", floating.transform).AddComponent<TextMeshPro>();
        prefabs.Add(particles);
        prefabs.Add(floating);
        // Sitting on the root, the pool becomes ObjectPool.Instance() once the root activates and
        // its Awake runs.
        root.gameObject.AddComponent<ObjectPool>().prefabs = prefabs.ToArray();

        SoundMgr sound = Obj("SoundMgr", root).AddComponent<SoundMgr>();
        sound.audioSource = sound.gameObject.AddComponent<AudioSource>();
        sound.powerUpClip = new AudioClip { name = "power-up" };
        sound.ballPopClip = new AudioClip { name = "ball pop" };
        sound.swishClip = new AudioClip { name = "swish" };
        sound.segmentEntryClip = new AudioClip { name = "segment entry" };

        // Walls at the left, right and top of the play area, and the bottom edge below the cannon.
        Obj("Left Wall", root, -w / 2f - 0.5f, 0f, 1f, 2f * h).AddComponent<BoxCollider2D>();
        // Each side wall is 1 unit thick and 2h tall, centred half a unit outside the view, so its
        // inner face lies on the screen edge at x = ±w/2.
        Obj("Right Wall", root, w / 2f + 0.5f, 0f, 1f, 2f * h).AddComponent<BoxCollider2D>();
        // Centred half a unit above y(10) = 4, the 1-unit top wall has its lower face at 4, 10%
        // down from the top.
        Obj("Top Wall", root, 0f, y(10f) + 0.5f, 2f * w, 1f).AddComponent<BoxCollider2D>();
        // Its upper face lies at y(93) = -4.3.
        GameObject bottom = Obj("Bottom Edge", root, 0f, y(93f) - 0.5f, 2f * w, 1f);
        bottom.AddComponent<BoxCollider2D>();
        // Bullet.OnCollisionEnter2D checks this tag to report a ball that reached the bottom.
        bottom.tag = "Bottom";

        // The circle and the arrow, half a unit up, hang under the pointer wrapper, whose z
        // rotation Print reports as the cannon angle.
        game = Obj("GameManager", root).AddComponent<GameManager>();
        game.controls = controls;
        game.cannon = Obj("Cannon", root);
        game.cannonPointerWrapper = Obj("Pointer Wrapper", game.cannon.transform);
        game.cannonCircle = Obj("Circle", game.cannonPointerWrapper.transform);
        game.cannonArrow = Obj("Arrow", game.cannonPointerWrapper.transform, 0f, 0.5f);
        // One LineRenderer fills both fields; Print reads it through shootLine.
        game.shootLine = game.lineRenderer = Obj("Aim Line", root).AddComponent<LineRenderer>();
        // Block.Initialize picks one of these at random for each block it sets up.
        game.blocksColors = new[] { new Color(0.3f, 0.6f, 1f), new Color(0.4f, 0.9f, 0.4f), new Color(1f, 0.8f, 0.2f), new Color(0.8f, 0.4f, 1f) };
        // Print marks a block as warning when its sprite colour equals this exactly.
        game.warningColor = new Color(1f, 0.1f, 0.1f);
        game.scoreText = Obj("Score", root).AddComponent<TextMeshProUGUI>();
        GameObject popup = Obj("Popup", root);
        game.popupText = popup.AddComponent<PopupText>();
        game.popupText.text = popup.AddComponent<TextMeshProUGUI>();
        // Hidden at start; PopupText.Initialize shows it and its Update hides it again, and Print
        // lists the text only while it is active.
        popup.SetActive(false);
        Transform hud = Obj("HUD", root).transform;
        // Twenty images, Ball 1 to Ball 20; Print lists the alpha of the active ones in array
        // order.
        game.uiBalls = Enumerable.Range(1, 20).Select(i => Obj("Ball " + i, hud).AddComponent<Image>()).ToArray();
        game.doublePowerIcon = Obj("Double Power", hud).AddComponent<Image>();
        game.hourglassIcon = Obj("Hourglass", hud).AddComponent<Image>();
        // Both power-up icons start at alpha 0.
        game.doublePowerIcon.color = game.hourglassIcon.color = new Color(1f, 1f, 1f, 0f);
        pausePanel = Obj("Pause Panel", root);
        game.gamePausePanel = pausePanel.AddComponent<UIPanel>();
        // Hidden at start; the pause command shows it and resume hides it.
        pausePanel.SetActive(false);

        ui = Obj("UIManager", root).AddComponent<UIManager>();
        // UIManager.GameEnded reads gameManager.score to update the best score.
        ui.gameManager = game;
        GameObject panel = Obj("Game Over Panel", root);
        ui.gameOverPanel = panel.AddComponent<UIPanel>();
        gameOverImage = Obj("Game Over Image", panel.transform).transform;
        gameOverImage.gameObject.AddComponent<GameOverImage>().gameOverImage = gameOverImage.gameObject.AddComponent<Image>();
        // Hidden at start; UIManager.GameEnded shows it, play and continue hide it, and Print
        // reads it through UIPanel.isVisible.
        panel.SetActive(false);
    }

    public void Wait(float seconds)
    {
        // Rounds to whole frames: 1 s gives 60 frames, 0.5 s gives 30, and anything under half a
        // frame, or negative, gives none.
        for (int i = (int)System.Math.Round(seconds / Step); i > 0; i--) Engine.Frame(Step);
    }

    /// <summary>
    /// One frame with the pointer at (x, y) pixels from the bottom left: the mouse on a desktop,
    /// the first touch on a phone.
    /// </summary>
    public void Pointer(TouchPhase phase, float x, float y)
    {
        var p = new Vector2(x, y);
        // Touches are fed only when PlatformUtils reports Android or iPhone; elsewhere the mouse
        // alone carries the input.
        bool touch = !PlatformUtils.isWindows();
        Input.mousePosition = p;
        // Began presses and Ended releases; Moved keeps the held state, so a move with nothing
        // pressed only moves the mouse.
        if (phase != TouchPhase.Moved) Input.mouseHeld = phase == TouchPhase.Began;
        // During this frame there is one touch while held, or on the release frame with phase
        // Ended; a move while released gives none.
        if (touch) Input.touches = Input.mouseHeld || phase == TouchPhase.Ended ? new[] { new Touch { position = p, phase = phase } } : new Touch[0];
        Engine.Frame(Step);
        // After the frame a held touch stays as Stationary, so later frames, as in a wait, still
        // see the finger down.
        if (touch) Input.touches = Input.mouseHeld ? new[] { new Touch { position = p, phase = TouchPhase.Stationary } } : new Touch[0];
    }

    /// <summary>
    /// Runs one command; what it prints is returned.
    /// </summary>
    public string Do(string line)
    {
        string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        // Words after the verb parse as invariant-culture floats, so "0.5" reads the same in any
        // locale; a non-number throws FormatException, and too few numbers throw
        // IndexOutOfRangeException.
        float[] n = w.Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        switch (w[0])
        {
            // Only wait prints; the pointer commands return nothing and work in every scene.
            case "wait": Wait(n[0]); return Print();
            case "down": Pointer(TouchPhase.Began, n[0], n[1]); return "";
            case "move": Pointer(TouchPhase.Moved, n[0], n[1]); return "";
            case "up": Pointer(TouchPhase.Ended, n[0], n[1]); return "";
        }
        // The remaining commands need the game scene's fields, so the basics and sequences scenes
        // treat them as unknown.
        if (game == null) return "unknown command: " + line + "\n";
        switch (w[0])
        {
            case "play":
                ui.gameOverPanel.gameObject.SetActive(false);
                game.RestartGame();
                game.UnlockInputsIn();
                return "";
            case "continue":
                ui.gameOverPanel.gameObject.SetActive(false);
                game.ContinueGame();
                game.UnlockInputsIn();
                return "";
            case "pause":
            case "resume":
                // pause shows the panel and passes true to TogglePause; resume hides it and passes
                // false.
                pausePanel.SetActive(w[0] == "pause");
                game.TogglePause(w[0] == "pause");
                return "";
        }
        return "unknown command: " + line + "\n";
    }

    static string Px(Vector3 world)
    {
        // Projects a world point through Camera.main and keeps pixel x and y rounded to whole
        // numbers, dropping depth.
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return $"({p.x:0}, {p.y:0})";
    }

    /// <summary>
    /// Two decimals with a dot in any locale: 0.5f gives "0.50".
    /// </summary>
    static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// One line for each visible thing.
    /// </summary>
    public string Print()
    {
        var s = new StringBuilder($"-- {F(Time.time)} s, time scale {F(Time.timeScale)}\n");
        if (game == null)
        {
            // The short report lists only the cubes and target the scene built.
            foreach (Transform t in new[] { cubeA, cubeB, target }.Where(t => t != null))
                s.Append($"{t.gameObject.name} at {t.position} angles {t.eulerAngles} scale {t.localScale}\n");
            return s.ToString();
        }
        s.Append($"score {game.scoreText.text}\n");
        // Line breaks in the popup become spaces, so each item stays on one line.
        if (game.popupText.gameObject.activeSelf) s.Append($"popup \"{game.popupText.text.text.Replace("\n", " ")}\"\n");
        LineRenderer line = game.shootLine;
        // The wrapper's z angle is read by ClampAngle as -180 to 180, so 350 degrees prints as
        // -10.00.
        s.Append($"cannon {F(MathUtils.ClampAngle(game.cannonPointerWrapper.transform.eulerAngles.z, -180f, 180f))} deg");
        // Only when the first two points differ in x or y, since the Vector2 comparison drops z;
        // point 1 is printed first.
        if ((Vector2)line.GetPosition(0) != line.GetPosition(1)) s.Append($", aim line {Px(line.GetPosition(1))} to {Px(line.GetPosition(0))}");
        s.Append("\nHUD balls " + string.Join(" ", game.uiBalls.Where(b => b.gameObject.activeSelf).Select(b => F(b.color.a))));
        s.Append($", double power {F(game.doublePowerIcon.color.a)}, hourglass {F(game.hourglassIcon.color.a)}\n");
        // Highest blocks first, ties by x from the left; Substring(6) drops "BLOCK_". Unity's
        // FindObjectsOfType leaves inactive, despawned objects out.
        foreach (Block b in Object.FindObjectsOfType<Block>().OrderByDescending(b => b.transform.position.y).ThenBy(b => b.transform.position.x))
        {
            string warning = b.bodySprite.color.Equals(game.warningColor) ? " warning" : "";
            s.Append($"block {b.gameObject.name.Substring(6)} \"{b.healthText.text}\" row {b.yPosIndex} at {Px(b.transform.position)}{warning}\n");
        }
        // Substring(7) drops "BULLET_" from the ball's name.
        foreach (Bullet b in Object.FindObjectsOfType<Bullet>()) s.Append($"ball {b.gameObject.name.Substring(7)} at {Px(b.transform.position)}\n");
        foreach (PowerUp p in Object.FindObjectsOfType<PowerUp>()) s.Append($"power-up {p.type} at {Px(p.transform.position)}\n");
        // Floating texts below alpha 0.01 count as faded out and are skipped.
        foreach (FloatingText f in Object.FindObjectsOfType<FloatingText>().Where(f => f.text.color.a >= 0.01f))
            s.Append($"floating \"{f.text.text}\" at {Px(f.text.transform.position)} alpha {F(f.text.color.a)}\n");
        if (pausePanel.activeSelf) s.Append("pause panel\n");
        if (ui.gameOverPanel.isVisible)
            s.Append($"game over panel, image x {F(gameOverImage.localPosition.x)} angle {F(gameOverImage.eulerAngles.z)} scale {F(gameOverImage.localScale.x)}\n");
        return s.ToString();
    }
}
