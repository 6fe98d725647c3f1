/*
 * Drives the game from text commands. Program creates one GameHost and passes it each input line
 * until Execute returns false. The constructor sends engine report lines to the same writer,
 * points saved progress at a file, builds the scene from the Data folder beside the executable
 * and, when a seed is given, fixes the random state. Execute splits a line into words and Run
 * dispatches them. Any exception becomes one error line, so a bad command does not end the
 * session. Frames steps the engine and prints state changes, and Show prints a snapshot read from
 * the managers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The engine's player: builds the scene, runs frames at 30 a second and carries out commands
/// (frames N, touch X Y, release, click HANDLER [ARG], show, quit). It prints a line whenever the
/// game state or playing state changes, and whatever the stand-ins report.
/// </summary>
public class GameHost
{
    readonly TextWriter output;
    /// <summary>
    /// Starts empty, so the first frame always prints a state line. After that it holds the last
    /// gameState and playingState pair that was printed.
    /// </summary>
    string lastState = "";

    public GameHost(string prefsPath, string seed, TextWriter output)
    {
        this.output = output;
        // Set before the scene is built, so any line reported while the scene is built also
        // reaches the output.
        EngineLoop.Report = line => output.WriteLine(line);
        PlayerPrefs.UseFile(prefsPath);
        string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        Scene.Build(data);
        if (seed != null)
        {
            // Without --seed, the defaults from Scene.BuildFlow stay in place: seed "street" with
            // useRandomSeed on.
            UnityEngine.Random.InitState(seed.GetHashCode());
            GameFlowManager.Inst.seed = seed;
            GameFlowManager.Inst.useRandomSeed = false;
        }
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Frame();
            string state = GameFlowManager.Inst.gameState + " " + GameFlowManager.Inst.playingState;
            // The state is compared after every single frame, so a state that lasts only one frame
            // is still printed. For example, "frames 10" with one change in it prints one line.
            if (state != lastState) output.WriteLine("state " + state);
            lastState = state;
        }
    }

    /// <summary>Carries out one command line; false once the command is quit.</summary>
    public bool Execute(string line)
    {
        // Splitting on spaces with empty entries removed lets repeated spaces through: "touch  10
        // 20" gives three words. A blank line gives no words and is ignored.
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try { Run(words); }
        catch (Exception e)
        {
            // MethodInfo.Invoke wraps a handler's own exception in TargetInvocationException, so
            // the inner exception's message is printed when there is one. Newlines are flattened
            // to keep each error on one output line. A missing argument (words[1] out of range)
            // and an unparsable number also end up here.
            output.WriteLine("error: " + line.Trim() + ": " + (e.InnerException ?? e).Message.Replace(Environment.NewLine, " "));
        }
        // Run does nothing for quit, so the result is simply false and the read loop in Program
        // stops.
        return words[0] != "quit";
    }

    void Run(string[] words)
    {
        switch (words[0])
        {
            case "quit":
                break;
            case "frames":
                Frames(int.Parse(words[1]));
                break;
            case "touch":
                // Invariant culture makes "12.5" parse with a dot, whatever the machine's locale.
                Input.SetFinger(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                break;
            case "release":
                Input.SetFinger(null);
                break;
            case "click":
                Click(words[1], words.Length > 2 ? words[2] : null);
                break;
            case "show":
                Show();
                break;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    void Click(string handler, string arg)
    {
        // Only public instance methods of UIButtonManager match, by exact, case-sensitive name. An
        // overloaded name throws an ambiguous-match error, which Execute reports.
        MethodInfo m = typeof(UIButtonManager).GetMethod(handler, BindingFlags.Public | BindingFlags.Instance);
        if (m == null) { output.WriteLine("no handler " + handler); return; }
        // A one-parameter handler gets ARG parsed as an int, so "click HANDLER 2" passes 2.
        // Without ARG, int.Parse(null) throws and Execute reports it. Parameterless handlers get
        // null arguments.
        object[] args = m.GetParameters().Length == 1 ? new object[] { int.Parse(arg) } : null;
        m.Invoke(UIButtonManager.Inst, args);
    }

    /// <summary>
    /// Gives the dump one short number format: 12.345 prints as 12.35 and 7.0 as 7, with a dot in
    /// every locale.
    /// </summary>
    static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    void Show()
    {
        GameFlowManager g = GameFlowManager.Inst;
        UIManager u = UIManager.Inst;
        PlayerManager p = PlayerManager.Inst;
        output.WriteLine("gameState: " + g.gameState);
        output.WriteLine("playingState: " + g.playingState);
        output.WriteLine("score: " + g.currentScore);
        output.WriteLine("highScore: " + g.highScore);
        output.WriteLine("bestCombo: " + g.bestCombo);
        output.WriteLine("combo: " + u.currentCombo);
        output.WriteLine("currency: " + g.currency);
        output.WriteLine("adCurrency: " + g.adCurrency);
        output.WriteLine("collectibles: " + g.collectibleCurrency);
        output.WriteLine("shotBonus: " + u.currentShotBonus + (u.useShotBonus ? " on" : " off"));
        output.WriteLine("progress1: " + g.progress1Count);
        output.WriteLine("progress2: " + g.progress2Count);
        // playerID indexes characterTable directly. An id outside its five entries throws, and
        // Show stops with an error line after the lines already printed.
        output.WriteLine("character: " + p.playerID + " " + u.characterTable[p.playerID].name);
        output.WriteLine("weapon: " + p.weapon);
        output.WriteLine("playerX: " + F(p.playerXform.position.x));
        output.WriteLine("playerZ: " + F(p.playerForward.position.z));
        output.WriteLine("gameOverImg: " + u.gameOverImg.enabled);
        output.WriteLine("continueImg: " + u.continueImg.enabled);
        output.WriteLine("pauseButton: " + u.pauseButtonImg.color);
        output.WriteLine("foldout: " + F(u.aBDFoldout.anchoredPosition.y));
        var enemies = EnemyManager.Inst.activeEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            // Each enemy line shows its board cell, its world position and the type name looked up
            // by e.type in baseEnemies. Flags follow for dead, buried, and an enabled helmet or
            // shield renderer.
            output.WriteLine($"enemy {i}: col {e.boardX} row {e.boardZ} x {F(e.xform.position.x)} z {F(e.xform.position.z)} {EnemyManager.Inst.baseEnemies[e.type].name}"
                + (e.dead ? " dead" : "") + (e.buried ? " buried" : "") + (e.helmet.enabled ? " helmet" : "") + (e.shield.enabled ? " shield" : ""));
        }
        var bonuses = BonusManager.Inst.activeBonuses;
        for (int i = 0; i < bonuses.Count; i++)
        {
            var b = bonuses[i];
            output.WriteLine($"bonus {i}: col {b.boardX} row {b.boardZ} {b.type} x {F(b.xform.position.x)} z {F(b.xform.position.z)}" + (b.dead ? " dead" : ""));
        }
        // Each shot with hits prints them in order. Each hit shows its type, then #id for enemy
        // and bonus hits only, then ! when it killed, then the hit point's x and z; for example
        // enemy#3!(10,42).
        if (p.shots != null)
            for (int s = 0; s < p.shots.Length; s++)
                if (p.shots[s]?.hits != null)
                    output.WriteLine($"shot {s}: " + string.Join(" ", p.shots[s].hits.Select(h =>
                        h.hitType + (h.hitType == PlayerManager.hitTypes.enemy || h.hitType == PlayerManager.hitTypes.bonus ? "#" + h.hitID : "")
                        + (h.kill ? "!" : "") + $"({F(h.hitPoint.x)},{F(h.hitPoint.z)})")));
        var chunks = VoxelManager.Inst.chunks;
        // The meshed count covers chunks whose mesh already has vertices.
        output.WriteLine($"level: tiles {EnvManager.Inst.tiles.Length} chunks {chunks.Count} meshed {chunks.Count(c => c.mesh.vertices.Length > 0)}");
        for (int c = 0; c < chunks.Count; c++)
        {
            // Counts blocks the chunk's model has but the chunk no longer has, scanning the whole
            // chunkDim box. A chunk with nothing removed prints no line. "queued" means its index
            // is still in chunkQueue.
            int gone = 0;
            var model = VoxelHandler.Inst.models[chunks[c].modelID];
            foreach (int x in Enumerable.Range(0, chunks[c].chunkDim.x))
                foreach (int y in Enumerable.Range(0, chunks[c].chunkDim.y))
                    foreach (int z in Enumerable.Range(0, chunks[c].chunkDim.z))
                        if (model.blocks[x, y, z] && !chunks[c].blocks[x, y, z]) gone++;
            if (gone > 0) output.WriteLine($"chunk {c}: {gone} blocks gone" + (VoxelManager.Inst.chunkQueue.Contains(c) ? " queued" : " meshed"));
        }
        output.WriteLine($"menu: left {u.leftChar} selected {u.selectedChar} random {u.randomCharacter} newUser {u.newUser} confirm {u.requiresConfirm}");
        output.WriteLine("locked: " + string.Join(" ", Enumerable.Range(0, u.characterTable.Length).Where(i => u.characterTable[i].locked)));
        output.WriteLine($"bars: {F(u.progressBarXform1.localScale.x)} {F(u.progressBarXform2.localScale.x)}");
        DecalManager d = DecalManager.Inst;
        int painted = 0;
        // Counts pixels, over all floor textures, that differ from baseTexCol, the colour Scene
        // fills them with. An untouched floor of four 32 by 40 textures gives 0 out of 5120.
        foreach (Texture2D t in d.baseTex)
            for (int y = 0; y < t.height; y++)
                for (int x = 0; x < t.width; x++)
                    if (t.GetPixel(x, y) != d.baseTexCol) painted++;
        output.WriteLine("painted: " + painted);
        AudioManager a = AudioManager.Inst;
        // One entry per mix slot: "-" when its source is idle, "ambient" when it plays an ambient
        // clip, otherwise the clip followed by * if it is dominant.
        output.WriteLine("sounds: " + string.Join(" ", a.audioMix.Select(m => !m.source.isPlaying ? "-" : m.ambient ? "ambient" : m.clip + (m.dominant ? "*" : ""))));
        output.WriteLine("music: " + F(a.UIMusic.volume) + (a.UIMusic.isPlaying ? " playing" : " stopped"));
    }
}
