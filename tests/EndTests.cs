/*
 * Tests the end of a run: payouts and saving, the ad continue, pause and quit, the shot bonus, and
 * which records are kept. Helpers from Play chain a run's steps. Shoot fires, TurnOver waits out
 * the turn, Die lets an enemy reach the player, and GameOverShown waits for the game-over
 * animation. BonusInLine places a bonus where a shot at (−7, 24) will collect it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class EndTests
{
    // A bonus of that type in column 3, row 3: in line with a shot at (-7, 24).
    static BonusManager.activeBonusData BonusInLine(BonusManager.bonusTypes type)
    {
        // Forces the next spawned bonus to the given type, then turns the override off so later
        // spawns are unaffected.
        BonusManager.Inst.overrideBonuses = true;
        BonusManager.Inst.bonusOverride = type;
        BonusManager.Inst.spawnBonus(3, 0);
        BonusManager.Inst.overrideBonuses = false;
        // Index 0 is taken as the bonus just spawned, so the list is expected to hold only this
        // one.
        var bonus = BonusManager.Inst.activeBonuses[0];
        bonus.boardZ = 3;
        bonus.xform.position = new Vector3(-7, 0, 28);
        return bonus;
    }

    [Fact]
    public void EndingARunRecordsItSavesTheHighScoreAndPaysOutInTheMetaMenu()
    {
        var game = new Play().Started();
        BonusInLine(BonusManager.bonusTypes.currency);
        // Collects the bonus, finishes the turn and dies, leaving one collectible currency for the
        // run.
        game.Shoot(-7, 24).TurnOver().Die().Run("frames 1");
        Assert.Equal(1, Flow.collectibleCurrency);
        // This click comes before the game-over animation has finished, and the run stays in
        // ending.
        game.Run("click endButtonPressed", "frames 1");
        Assert.Equal(GameFlowManager.playingStates.ending, Flow.playingState);
        game.GameOverShown().Run("click endButtonPressed");
        Assert.True(game.Until(InMeta));
        // Collectible currency drains to zero in the meta menu, paying 1 into currency and 1 into
        // adCurrency.
        Assert.True(game.Until(() => Flow.collectibleCurrency == 0));
        Assert.Equal(1, Flow.currency);
        Assert.Equal(1, Flow.adCurrency);
        Assert.True(PlayerPrefs.HasKey("lastReplay"));

        new Play(game.Prefs).Booted();
        Assert.Equal(1, Flow.highScore);
        Assert.Equal(1, Flow.currency);
    }

    [Fact]
    public void ContinueShowsAnAdRevivesWithABlastAndIsOfferedOnce()
    {
        var game = new Play().Started();
        game.Die().GameOverShown();
        Assert.True(UIManager.Inst.continueImg.enabled);
        // The standing enemies within three rows are noted before the continue. The blast that
        // revives the player must kill all of them.
        var near = EnemyManager.Inst.activeEnemies.Where(e => !e.dead && e.boardZ <= 3).ToList();

        // With no ad ready, play returns to the game over without a continue.
        game.RunWithNoAdReady("click continueAdPressed", "frames 60");
        Assert.Equal(GameFlowManager.gameStates.playing, Flow.gameState);
        Assert.Equal(GameFlowManager.playingStates.ending, Flow.playingState);
        Assert.False(Flow.hasContinued);
        Assert.DoesNotContain("ad shown", game.Lines);
        game.GameOverShown();
        Assert.True(UIManager.Inst.continueImg.enabled);

        game.Run("click continueAdPressed");
        // With an ad ready the continue shows the ad, revives the player and returns to aiming.
        game.Aiming();
        Assert.Contains("ad shown", game.Lines);
        Assert.True(Flow.hasContinued);
        Assert.NotEmpty(near);
        Assert.All(near, e => Assert.True(e.dead));
        Assert.False(PlayerManager.Inst.playerDead);

        // After a second death only the game-over image shows, because the continue is offered
        // once per run.
        game.Die().GameOverShown();
        Assert.True(UIManager.Inst.gameOverImg.enabled);
        Assert.False(UIManager.Inst.continueImg.enabled);
    }

    [Fact]
    public void PauseFreezesPlayAndResumesAndQuitFromPauseEarnsNothing()
    {
        var game = new Play().Started();
        // While the finger is down the pause click does nothing, and play continues.
        game.Run("touch 280 50", "frames 1", "click pauseButtonPressed", "frames 2");
        Assert.Equal(GameFlowManager.gameStates.playing, Flow.gameState);
        // Quit is clicked before pause, which has no effect, so the later pause click is the one
        // that takes effect.
        game.Run("release", "frames 2", "click quitButtonPressed", "click pauseButtonPressed", "frames 30");
        Assert.Equal(GameFlowManager.gameStates.paused, Flow.gameState);
        Assert.Equal(0f, PlayerManager.Inst.playerAnim.speed);
        Assert.Equal(UIManager.Inst.buttonSelected, UIManager.Inst.pauseButtonImg.color);

        game.Run("click pauseButtonPressed", "frames 30");
        Assert.Equal(GameFlowManager.gameStates.playing, Flow.gameState);
        Assert.Equal(GameFlowManager.playingStates.aiming, Flow.playingState);
        Assert.Equal(1f, PlayerManager.Inst.playerAnim.speed);
        Assert.Equal(UIManager.Inst.pauseUnselected, UIManager.Inst.pauseButtonImg.color);

        // Run results are set by hand and then the run is quit from pause. Currency, adCurrency,
        // progress and the high score must all stay at 0.
        Flow.collectibleCurrency = 2;
        Flow.gameProgress1 = 3;
        Flow.currentScore = 10;
        game.Run("click pauseButtonPressed", "frames 1", "click quitButtonPressed");
        Assert.True(game.Until(InMeta));
        Assert.Equal(0, Flow.currency);
        Assert.Equal(0, Flow.adCurrency);
        Assert.Equal(0, Flow.progress1Count);
        Assert.Equal(0, Flow.highScore);
    }

    [Fact]
    public void TheShotBonusFiresThatManyShotsOnceAndNeedsMoreThanOne()
    {
        var game = new Play().Started();
        // With no shot bonus the press does not turn it on.
        game.Run("click shotBonusPress");
        Assert.False(UIManager.Inst.useShotBonus);
        var ammo = BonusInLine(BonusManager.bonusTypes.ammo);
        game.Shoot(-7, 24).TurnOver();
        Assert.Equal(2, UIManager.Inst.currentShotBonus);
        // The ammo bonus is collected: it is dead with no end effect left, and it gives a shot
        // bonus of 2.
        Assert.True(ammo.dead && ammo.endFXP == null);

        game.Run("click shotBonusPress");
        Assert.True(UIManager.Inst.useShotBonus);
        game.Run(Touch(55, 10), "frames 2");
        // With the bonus on, one aim prepares two shots.
        Assert.Equal(2, PlayerManager.Inst.numShots);
        Assert.Equal(2, PlayerManager.Inst.shots.Length);
        game.Run("release", "frames 1");
        game.TurnOver();
        // Using it spends one and turns the toggle off.
        Assert.Equal(1, UIManager.Inst.currentShotBonus);
        Assert.False(UIManager.Inst.useShotBonus);
    }

    [Fact]
    public void AdCurrencyStopsAtThreeAndOnlyBeatenRecordsAreFlagged()
    {
        var game = new Play().Booted();
        // adCurrency already at 3 must stay 3. The old high score of 5 must stay since it is not
        // beaten, while bestCombo rises from 0 to 2. No bestReplay is saved.
        Flow.adCurrency = 3;
        Flow.highScore = 5;
        Flow.bestCombo = 0;
        game.Run("click playButtonPressed");
        game.Aiming().Die().GameOverShown();
        UIManager.Inst.currentCombo = 2;
        Flow.currentBestCombo = 2;
        game.Run("click endButtonPressed");
        Assert.True(game.Until(InMeta));
        Assert.Equal(3, Flow.adCurrency);
        Assert.Equal(5, Flow.highScore);
        Assert.Equal(2, Flow.bestCombo);
        Assert.False(PlayerPrefs.HasKey("bestReplay"));
    }
}
