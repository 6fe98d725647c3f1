/*
 * Tests that a played game replays shot for shot, that the attract replay plays, and that replay
 * text is parsed. Hits turns the predicted hits into a string to compare. WatchReplay records that
 * string at each start of shooting until the replay returns to menuIdle. Loaded reaches private
 * replay fields by reflection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class ReplayTests
{
    /// <summary>
    /// Each hit prints its type, id, "!" on a kill, and its x and z rounded. Equal strings mean the
    /// same path.
    /// </summary>
    static string Hits() => string.Join(" ", PlayerManager.Inst.shots.SelectMany(s => s.hits).Select(h =>
        $"{h.hitType}{h.hitID}{(h.kill ? "!" : "")}@{Mathf.RoundToInt(h.hitPoint.x)},{Mathf.RoundToInt(h.hitPoint.z)}"));

    // Runs the menu's next replay and returns the hits of each shot it fires.
    static List<string> WatchReplay(Play game)
    {
        var shots = new List<string>();
        // Fails if the menu never starts the replay within Until's default of 3000 frames.
        Assert.True(game.Until(() => Flow.gameState == GameFlowManager.gameStates.menuReplay));
        var last = Flow.playingState;
        game.Until(() =>
        {
            // A shot is recorded only when the state changes into shooting, so each shot is
            // counted once.
            if (Flow.playingState == GameFlowManager.playingStates.shooting && last != Flow.playingState) shots.Add(Hits());
            last = Flow.playingState;
            return Flow.gameState == GameFlowManager.gameStates.menuIdle;
        }, 6000);
        return shots;
    }

    [Fact]
    public void TheMenuReplaysTheLastGameShotForShotAlsoAfterARestart()
    {
        // Each shot aims one unit right of and four units short of the nearest standing enemy.
        var game = new Play(null, "replayed").Started();
        var played = new List<string>();
        for (int t = 0; t < 3; t++)
        {
            var target = EnemyManager.Inst.activeEnemies.Where(e => !e.dead && !e.buried).OrderBy(e => e.boardZ).First();
            game.Shoot(target.xform.position.x + 1, target.xform.position.z - 4);
            played.Add(Hits());
            game.TurnOver();
        }
        game.Die().GameOverShown().Run("click endButtonPressed");
        game.Until(() => Flow.gameState == GameFlowManager.gameStates.menuMeta && !UIManager.Inst.transitionON);
        game.Run("click metaButtonPressed");

        Assert.Equal(played, WatchReplay(game));
        // A new launch from the same prefs file must replay the same three shots.
        Assert.Equal(played, WatchReplay(new Play(game.Prefs).Booted()));
    }

    [Fact]
    public void WithNoSavedGameTheAttractModeReplayPlays()
    {
        var game = new Play().Booted();
        // With no saved game the replay seed is "attract", and that replay fires 8 shots.
        Assert.Equal("attract", Flow.replaySeed);
        Assert.Equal(8, WatchReplay(game).Count);
    }

    /// <summary>
    /// Stores the given replay under lastReplay, loads it, sets replaySeed from the load result,
    /// and returns the private replayShots list.
    /// </summary>
    static IList Loaded(string replay)
    {
        PlayerPrefs.SetString("lastReplay", replay);
        Flow.replaySeed = PlayerManager.Inst.loadReplay(false);
        return (IList)typeof(PlayerManager).GetField("replayShots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerManager.Inst);
    }

    [Fact]
    public void ReplaysParseShotsAnglesAndRevives()
    {
        new Play().Booted();
        // A replay with no shots loads as an empty list and the seed "noReplay".
        Assert.Empty(Loaded("seed 0 0 null null 1"));
        Assert.Equal("noReplay", Flow.replaySeed);

        var shots = Loaded("seed 2 0 null null 1 375 0 -1 0 0 2 3599 0 ");
        Assert.Equal("seed", Flow.replaySeed);
        Assert.Equal(2, PlayerManager.Inst.playerID);
        Assert.Equal(2, shots.Count);
        // Angles are stored as whole tenths of a degree: 375 reads as 37.5 and 3599 as 359.9.
        Assert.Equal(37.5f, (float)shots[0].GetType().GetField("angle").GetValue(shots[0]));
        Assert.Equal(359.9f, (float)shots[1].GetType().GetField("angle").GetValue(shots[1]), 3);
        // The revive flag is also read from this replay.
        Assert.True((bool)typeof(PlayerManager).GetField("replayRes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerManager.Inst));
    }
}
