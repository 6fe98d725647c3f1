using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>Runs the game through the host, as the README's start command does.</summary>
public class Play
{
    readonly StringWriter output = new StringWriter();
    public readonly GameHost Host;
    public readonly string Prefs;

    public Play(string prefs = null, string seed = "test")
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".prefs");
        Host = new GameHost(Prefs, seed, output);
    }

    public string[] Lines => output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();

    public void Run(params string[] commands)
    {
        foreach (string c in commands) Host.Execute(c);
        NoErrors();
    }

    // A script error is reported by the engine stand-in and play goes on; a test fails on it.
    void NoErrors()
    {
        string error = Lines.FirstOrDefault(l => l.StartsWith("error: "));
        if (error != null) throw new InvalidOperationException(error);
    }

    /// <summary>Runs frames until the condition holds, at most the given number.</summary>
    public bool Until(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Host.Frames(1);
            NoErrors();
        }
        return condition();
    }
}

public static class PlayExtensions
{
    public static GameFlowManager Flow => GameFlowManager.Inst;

    public static bool InMeta() => Flow.gameState == GameFlowManager.gameStates.menuMeta && !UIManager.Inst.transitionON;

    public static Play Booted(this Play game)
    {
        game.Until(() => Flow.gameState == GameFlowManager.gameStates.menuIdle && !UIManager.Inst.transitionON);
        return game;
    }

    public static Play Aiming(this Play game)
    {
        game.Until(() => Flow.gameState == GameFlowManager.gameStates.playing && Flow.playingState == GameFlowManager.playingStates.aiming);
        game.Run("frames 1");
        return game;
    }

    public static Play Started(this Play game)
    {
        game.Booted().Run("click playButtonPressed");
        return game.Aiming();
    }

    /// <summary>The touch command for a board point, with the camera at rest (README mapping).</summary>
    public static string Touch(float x, float z) =>
        FormattableString.Invariant($"touch {280 + 5 * x} {550 + 5 * (z - PlayerManager.Inst.playerForward.position.z - 80)}");

    public static Play Shoot(this Play game, float x, float z)
    {
        game.Run(Touch(x, z), "frames 2", "release", "frames 1");
        return game;
    }

    /// <summary>Runs the commands while the ads stand-in has no ad ready.</summary>
    public static void RunWithNoAdReady(this Play game, params string[] commands)
    {
        UnityEngine.Advertisements.Advertisement.ready = false;
        try { game.Run(commands); }
        finally { UnityEngine.Advertisements.Advertisement.ready = true; }
    }

    /// <summary>Runs until the shot and the turn after it are over.</summary>
    public static Play TurnOver(this Play game)
    {
        game.Until(() => Flow.playingState != GameFlowManager.playingStates.shooting);
        return game.Aiming();
    }
}

public static class Fates
{
    /// <summary>Brings the nearest enemy to row 2 and skips the shot, so the next step kills the player.</summary>
    public static Play Die(this Play game)
    {
        var e = EnemyManager.Inst.activeEnemies.Where(o => !o.dead && !o.buried).OrderBy(o => o.boardZ).First();
        e.boardZ = 2;
        e.xform.position = new UnityEngine.Vector3(e.xform.position.x, 0, PlayerManager.Inst.playerForward.position.z + 14);
        PlayerManager.Inst.skipShot = true;
        game.Until(() => GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending);
        return game;
    }

    /// <summary>Waits for the game-over animation to finish.</summary>
    public static Play GameOverShown(this Play game)
    {
        game.Until(() => GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending && UIManager.Inst.gameOverImg.enabled && !UIManager.Inst.gameOverAnim.isPlaying);
        return game;
    }
}
