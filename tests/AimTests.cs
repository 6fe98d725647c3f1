/*
 * Drives the game through the Play harness to check the shooting phase. It covers the start of a
 * run, the arrow that snaps and predicts its hits, and shots that fire nothing. The
 * predictHitEnemy rules for helmets, shields, buried enemies and passed rows are called directly.
 * The private lane choice is reached by reflection. Each test builds its own Play, but the
 * managers are shared static instances, so each test first sets up the state it reads.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class AimTests
{
    [Fact]
    public void ThePlayButtonStartsOneGameWithTheSelectedCharacter()
    {
        var game = new Play().Booted();
        // Play is clicked twice, three frames apart, yet the Single assertion below needs exactly
        // one startGame line, so the second click must not start another run.
        game.Run("click playButtonPressed", "frames 3", "click playButtonPressed");
        game.Aiming();
        Assert.Single(game.Lines, "state startGame opening");
        Assert.Contains("state playing aiming", game.Lines);
        Assert.True(EnemyManager.Inst.activeEnemies.Count > 0);
        Assert.Equal(UIManager.Inst.selectedChar, PlayerManager.Inst.playerID);
        Assert.Equal(UIManager.Inst.characterTable[0].weapon, PlayerManager.Inst.weapon);
        // A new run puts the player's forward marker at board z 0; Touch relies on that z to map
        // board points to the screen.
        Assert.Equal(0f, PlayerManager.Inst.playerForward.position.z);
    }

    [Fact]
    public void AimingSnapsTheArrowPredictsTheHitAndReleaseFires()
    {
        var game = new Play().Started();
        // Picks the enemy in the nearest row (lowest boardZ); if several share it, the first in
        // the list is taken.
        var target = EnemyManager.Inst.activeEnemies.First(e => e.boardZ == EnemyManager.Inst.activeEnemies.Min(o => o.boardZ));
        // Aims four units short of the target along z. With forward at z 0, a target at (0, 28)
        // becomes the command "touch 280 270" (280 + 5·0, 550 + 5·(24 − 80)).
        game.Run(Touch(target.xform.position.x, target.xform.position.z - 4), "frames 2");
        // Scaled by replayAccuracy, the arrow's yaw must be a whole number, so the aim snaps to
        // steps of 1/replayAccuracy degrees.
        float angle = PlayerManager.Inst.shotArrow.localEulerAngles.y * PlayerManager.Inst.replayAccuracy;
        Assert.True(Mathf.Abs(angle - Mathf.RoundToInt(angle)) < 0.01f);
        // The predicted path opens with a start hit and closes with a stop hit. hitID on an enemy
        // hit is an index into activeEnemies.
        var hits = PlayerManager.Inst.shots[0].hits;
        Assert.Equal(PlayerManager.hitTypes.start, hits[0].hitType);
        Assert.Equal(PlayerManager.hitTypes.stop, hits.Last().hitType);
        Assert.Contains(hits, h => h.hitType == PlayerManager.hitTypes.enemy && EnemyManager.Inst.activeEnemies[h.hitID] == target);
        game.Run("release", "frames 1");
        Assert.Equal(GameFlowManager.playingStates.shooting, Flow.playingState);
    }

    [Fact]
    public void AnAimMovedOffTheBoardFiresNothing()
    {
        var game = new Play().Started();
        // Touch(20, 60) gives a ready shot with a predicted path before the finger moves away.
        game.Run(Touch(20, 60), "frames 2");
        Assert.True(PlayerManager.Inst.shotReady);
        Assert.NotEmpty(PlayerManager.Inst.shots[0].hits);
        // "touch 280 50" maps back to board z −20 (50 = 550 + 5·(z − 80)), behind the player.
        // Releasing there must clear shotReady and leave the turn in aiming.
        game.Run("touch 280 50", "frames 3", "release", "frames 3");
        Assert.False(PlayerManager.Inst.shotReady);
        Assert.Equal(GameFlowManager.playingStates.aiming, Flow.playingState);
    }

    [Fact]
    public void AfterAnAimWhosePathHitsNothingTheNextAimFires()
    {
        // A fresh seed with no Booted or Started helper. Fixed frame counts take it through boot
        // and into the run.
        var game = new Play(null, "s2");
        game.Run("frames 120", "click playButtonPressed", "frames 120");
        // Five warm-up turns, each aiming far up the screen at y 1050 and waiting 300 frames for
        // the turn to play out.
        for (int i = 0; i < 5; i++) game.Run("touch 280 1050", "frames 3", "release", "frames 300");
        int score = Flow.currentScore;
        // An aim at the same point scores nothing and the turn stays in aiming.
        game.Run("touch 280 1050", "frames 3", "release", "frames 300");
        Assert.Equal(score, Flow.currentScore);
        Assert.Equal(GameFlowManager.playingStates.aiming, Flow.playingState);
        // A nearer aim then fires, and its completed turn must raise the score above the saved
        // value.
        game.Run("touch 280 600", "frames 5", "release", "frames 1");
        Assert.Equal(GameFlowManager.playingStates.shooting, Flow.playingState);
        game.TurnOver();
        Assert.True(Flow.currentScore > score);
    }

    /// <summary>
    /// Asks for the hit result on one enemy for a shot arriving with the given normal, without
    /// running a turn.
    /// </summary>
    static PlayerManager.hitResult Hit(EnemyManager.activeEnemyData e, Vector3 normal) =>
        EnemyManager.Inst.predictHitEnemy(e.obj, normal, e.xform.position, true, false, false);

    [Fact]
    public void HelmetsAbsorbOneHitShieldsBlockFrontalHitsAndOnlyStandingEnemiesAreHit()
    {
        new Play().Started();
        var enemies = EnemyManager.Inst.activeEnemies;
        var e = enemies[0];
        e.helmetON = true;
        // The same call is made twice: the first reports only the helmet, and the second kills, so
        // a helmet takes exactly one hit.
        Assert.True(Hit(e, Vector3.right).helmetHit);
        Assert.True(Hit(e, Vector3.right).kill);

        e = enemies[1];
        e.shieldON = true;
        // A normal of −z counts as frontal and the shield blocks it. The opposite normal, +z,
        // kills.
        var frontal = Hit(e, new Vector3(0, 0, -1));
        Assert.True(frontal.shieldHit && !frontal.kill);
        Assert.True(Hit(e, new Vector3(0, 0, 1)).kill);

        e = enemies[2];
        e.buried = true;
        Assert.False(Hit(e, Vector3.right).kill);
        e = enemies[3];
        // An enemy moved to row 1 is passed through rather than killed.
        e.boardZ = 1;
        var passed = Hit(e, Vector3.right);
        Assert.True(passed.passThrough && !passed.kill);
    }

    /// <summary>
    /// Clears all bonuses and places one at row 2 in each given column. It then calls the private
    /// getPlayerPosX by reflection and returns the playerResultX it stores. The bonus list is left
    /// holding the given columns.
    /// </summary>
    static float LaneChoice(params int[] bonusColumns)
    {
        BonusManager.Inst.activeBonuses.Clear();
        foreach (int c in bonusColumns) BonusManager.Inst.activeBonuses.Add(new BonusManager.activeBonusData { boardX = c, boardZ = 2 });
        typeof(PlayerManager).GetMethod("getPlayerPosX", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(PlayerManager.Inst, null);
        return (float)typeof(PlayerManager).GetField("playerResultX", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerManager.Inst);
    }

    [Fact]
    public void ThePlayerSidestepsWithinTheLanesLeftFreeByBonuses()
    {
        new Play().Started();
        Assert.Equal(0f, PlayerManager.Inst.playerXform.position.x);
        // Bonuses in columns 3 and 5 put the player at x 7. Bonuses in 3 and 4 put it at x 21.
        Assert.Equal(7f, LaneChoice(3, 5));
        Assert.Equal(21f, LaneChoice(3, 4));
        float free = LaneChoice();
        // With no bonuses, the choice only has to stay within ±maxPush.
        Assert.InRange(free, -PlayerManager.Inst.maxPush, PlayerManager.Inst.maxPush);
    }
}
