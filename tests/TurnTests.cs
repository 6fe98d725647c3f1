/*
 * Drives whole game turns through the Play harness and checks the results on the shared manager
 * singletons. Each test boots or starts a game, then edits manager state such as enemy positions,
 * bonuses and weapon overrides. It then plays input with Shoot, TurnOver, Run or Until and asserts
 * on board rows, positions, score, audio and the harness's recorded lines. The setup edits come
 * after Started or Booted returns, so they act on the game those calls set up.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class TurnTests
{
    /// <summary>
    /// Picks the live, unburied enemy with the lowest boardZ. First throws if no such enemy is
    /// left.
    /// </summary>
    static EnemyManager.activeEnemyData Nearest() =>
        EnemyManager.Inst.activeEnemies.Where(e => !e.dead && !e.buried).OrderBy(e => e.boardZ).First();

    // Moves a live enemy to a board column and row, standing where the game would put it.
    static EnemyManager.activeEnemyData Place(EnemyManager.activeEnemyData e, int col, int row)
    {
        e.boardX = col;
        e.boardZ = row;
        // Column 3 gives x = 0*14-7 = -7 and column 4 gives x = 7. Row 1 sits level with the
        // player's forward z, and each further row adds 14.
        e.xform.position = new Vector3((col - 3) * 14 - 7, 0, PlayerManager.Inst.playerForward.position.z + (row - 1) * 14);
        return e;
    }

    [Fact]
    public void AShotKillsTheEnemyItIsAimedAtAndRaisesTheCombo()
    {
        var game = new Play().Started();
        var target = Nearest();
        // Aims along the target's x, 4 units short of it in z.
        game.Shoot(target.xform.position.x, target.xform.position.z - 4);
        Assert.True(game.Until(() => target.dead));
        Assert.Equal(1, UIManager.Inst.currentCombo);
        Assert.Contains(AudioManager.Inst.audioMix, m => m.clip == 0 || m.clip == 2);
    }

    [Fact]
    public void ATurnStepsEveryoneOneRowSpawnsARowAndScores()
    {
        var game = new Play().Started();
        // Takes each enemy's row before the turn so the test can check that every one of them
        // moved exactly one row closer.
        var rows = EnemyManager.Inst.activeEnemies.ToDictionary(e => e, e => e.boardZ);
        game.Shoot(55, 10).TurnOver();
        Assert.Equal(1, Flow.currentScore);
        Assert.Equal(14f, PlayerManager.Inst.playerForward.position.z);
        Assert.All(rows.Keys, e => Assert.Equal(rows[e] - 1, e.boardZ));
        Assert.Contains(EnemyManager.Inst.activeEnemies, e => e.boardZ == EnemyManager.Inst.spawnZ);
        // The turn must pass through these states in this order, so the test checks the last four
        // recorded lines.
        Assert.Equal(new[] { "state playing shooting", "state playing moving", "state playing wrapping", "state playing aiming" }, game.Lines.Skip(game.Lines.Length - 4));
    }

    [Fact]
    public void ABarrelBlastKillsAroundItAndSetsOffAnotherBarrel()
    {
        var game = new Play().Started();
        BonusManager.Inst.overrideBonuses = true;
        BonusManager.Inst.bonusOverride = BonusManager.bonusTypes.barrel;
        BonusManager.Inst.spawnBonus(3, 0);
        BonusManager.Inst.spawnBonus(2, 0);
        var barrels = BonusManager.Inst.activeBonuses;
        foreach (var b in barrels)
        {
            // Barrel columns 3 and 2 give x = -7 and x = -21.
            b.boardZ = 3;
            b.xform.position = new Vector3((b.boardX - 3) * 14 - 7, 0, 28);
        }
        var enemies = EnemyManager.Inst.activeEnemies;
        var nearFirst = Place(enemies[2], 4, 3);
        // Column 1 sits next to the column-2 barrel only, so this enemy dies only if the first
        // blast sets off the second barrel.
        var nearSecond = Place(enemies[3], 1, 3);
        // Aims at the column-3 barrel, 4 short of its z of 28.
        game.Shoot(-7, 24);
        // The wait's result is ignored; the asserts below decide the outcome.
        game.Until(() => nearSecond.dead, 300);
        Assert.True(nearFirst.dead && nearSecond.dead);
        Assert.True(barrels.All(b => b.dead));
    }

    [Fact]
    public void HittingAVoxelChunkClearsBlocksAndRequeuesItsMesh()
    {
        new Play().Booted();
        var chunk = VoxelManager.Inst.chunks[0];
        Vector3 face = chunk.xform.position + new Vector3(1, 0.5f, 0.5f);
        VoxelManager.Inst.hitChunk(chunk.coll, face, Vector3.right);
        Assert.False(chunk.blocks[1, 3, 35]);
        Assert.Contains(0, VoxelManager.Inst.chunkQueue);
    }

    [Fact]
    public void ANewRowHoldsAtMostTheRowLimitWithTheBonusInOneOfItsSlots()
    {
        new Play().Started();
        EnemyManager.Inst.maxRowSpawns = 2;
        EnemyManager.Inst.progressionFactor = 200;
        BonusManager.Inst.bonusZ = 0;
        int before = EnemyManager.Inst.activeEnemies.Count;
        // Calls the private spawner by reflection. If the method is renamed, GetMethod returns
        // null and Invoke throws.
        typeof(EnemyManager).GetMethod("findSpawn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(EnemyManager.Inst, new object[] { false, 0 });
        var newRow = EnemyManager.Inst.activeEnemies.Skip(before).ToList();
        var bonus = BonusManager.Inst.activeBonuses.Single();
        // With a row limit of 2 and the bonus taking one slot, only one enemy may spawn.
        Assert.Single(newRow);
        Assert.NotEqual(bonus.boardX, newRow[0].boardX);
    }

    [Fact]
    public void TheTenthStepWrapsTheWorldBack140()
    {
        var game = new Play().Booted();
        // Nine earlier moves make the next step the tenth, which is the wrapping step.
        PlayerManager.Inst.startMoveCount = 9;
        game.Run("click playButtonPressed");
        game.Aiming();
        var enemy = Nearest();
        float z = enemy.xform.position.z;
        float[] tiles = EnvManager.Inst.tiles.Select(t => t.xform.position.z).ToArray();
        game.Shoot(55, 10).TurnOver();
        Assert.Equal(14f - 140, PlayerManager.Inst.playerForward.position.z);
        Assert.Equal(z - 140, enemy.xform.position.z, 3);
        // Tiles at the first tile's z jump ahead by 420, three times 140. Every other tile falls
        // back 140.
        Assert.Equal(tiles.Select(t => t == Scene.FirstTileZ ? t + 420 : t - 140).ToArray(), EnvManager.Inst.tiles.Select(t => t.xform.position.z).ToArray());
    }

    [Fact]
    public void AnEnemyReachingTheFirstRowEndsTheGame()
    {
        var game = new Play().Started();
        Place(Nearest(), 4, 2);
        // No shot is fired, so the test only waits for the enemy to walk onto the player's row.
        PlayerManager.Inst.skipShot = true;
        Assert.True(game.Until(() => Flow.playingState == GameFlowManager.playingStates.ending, 600));
        Assert.True(PlayerManager.Inst.playerDead);
        Assert.Equal(0, Flow.currentScore);
    }

    [Fact]
    public void AnArchersMissileHittingThePlayerEndsTheGame()
    {
        var game = new Play().Started();
        var archer = Place(EnemyManager.Inst.activeEnemies[0], 3, 4);
        // Shifts the archer from x = -7 to x = 0.
        archer.xform.position += new Vector3(7, 0, 0);
        archer.type = 1;
        PlayerManager.Inst.skipShot = true;
        Assert.True(game.Until(() => PlayerManager.Inst.playerDead, 600));
        // Rows are taken after the player dies, to show that no enemy moves after that.
        var rows = EnemyManager.Inst.activeEnemies.ToDictionary(e => e, e => e.boardZ);
        Assert.True(game.Until(() => Flow.playingState == GameFlowManager.playingStates.ending, 600));
        Assert.Equal(new[] { "state playing enemyAction", "state playing ending" }, game.Lines.Skip(game.Lines.Length - 2));
        Assert.All(rows.Keys, e => Assert.Equal(rows[e], e.boardZ));
        Assert.Equal(1, Flow.currentScore);
        Assert.Contains(AudioManager.Inst.audioMix, m => m.clip == 22);
    }

    [Fact]
    public void SkillShotsAddTheirWeaponsEffect()
    {
        var game = new Play().Booted();
        PlayerManager.Inst.overrideWeapon = true;
        PlayerManager.Inst.weapon = PlayerManager.weaponTypes.scigun;
        game.Run("click playButtonPressed");
        game.Aiming();
        // Sets the score before the turn so the next shot counts as a skill shot.
        Flow.currentScore = 5;
        game.Shoot(55, 10).TurnOver();
        Assert.True(PlayerManager.Inst.skillShot);
        var enemies = EnemyManager.Inst.activeEnemies;
        var target = Place(enemies[0], 3, 4);
        // The neighbour sits one column over and is not aimed at, so its death shows the weapon's
        // extra effect.
        var neighbour = Place(enemies[1], 2, 4);
        game.Shoot(-7, 40);
        Assert.True(game.Until(() => neighbour.dead, 300));
        Assert.True(target.dead);

        PlayerManager.Inst.weapon = PlayerManager.weaponTypes.dual;
        game.TurnOver().Run(Touch(0, 100), "frames 2");
        Assert.Equal(2, PlayerManager.Inst.numShots);
    }
}
