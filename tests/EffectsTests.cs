/*
 * Checks the menu foldout, the store link, rain and ambience, floor splats, and how sounds are
 * placed. Sounds go into the game's slot mix (audioMix) and the two UI sources. Most tests watch
 * results through Play's output lines or the AudioManager sources after running frames. Painted
 * reads the decal count from the "show" output.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class EffectsTests
{
    // The store button's handler: the one "...Pressed" handler that is not named below.
    static readonly string Store = "click " + typeof(UIButtonManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
        .Select(m => m.Name).Single(n => n.EndsWith("Pressed") && !new[] { "pauseButton", "quitButton", "playButton", "metaButton", "endButton", "collect1", "collect2", "alsoByDev", "watchAd", "continueAd", "purchaseConfirm", "purchaseCancel" }.Contains(n.Substring(0, n.Length - 7)));

    [Fact]
    public void TheFoldoutSlidesOpenAndShutAndTheStoreLinkOpensOnlyFromTheMenu()
    {
        var game = new Play().Booted();
        game.Run("click alsoByDevPressed", "frames 30");
        // Thirty frames slide the foldout to y −300, and a second click slides it back to 0.
        Assert.Equal(-300f, UIManager.Inst.aBDFoldout.anchoredPosition.y);
        game.Run("click alsoByDevPressed", "frames 30");
        Assert.Equal(0f, UIManager.Inst.aBDFoldout.anchoredPosition.y);
        game.Run(Store);
        Assert.Single(game.Lines, l => l.StartsWith("open URL "));

        game.Run("click playButtonPressed");
        // During aiming, neither the store click nor the foldout click has any effect: the URL
        // count stays at one and the foldout stays at 0.
        game.Aiming().Run(Store, "click alsoByDevPressed", "frames 30");
        Assert.Single(game.Lines, l => l.StartsWith("open URL "));
        Assert.Equal(0f, UIManager.Inst.aBDFoldout.anchoredPosition.y);
    }

    /// <summary>
    /// "show" prints the count. Substring(9) drops the nine characters of "painted: ".
    /// </summary>
    static int Painted(Play game)
    {
        game.Run("show");
        return int.Parse(game.Lines.Last(l => l.StartsWith("painted: ")).Substring(9));
    }

    [Fact]
    public void AKillSplatsTheFloorAndARunPlaysAmbienceRainAndNoMusic()
    {
        var game = new Play().Booted();
        game.Run("frames 40");
        Assert.Equal(1f, AudioManager.Inst.UIMusic.volume);
        Assert.True(AudioManager.Inst.UIMusic.isPlaying);
        // Forces rain before the run starts, so rain must be playing once aiming begins.
        EnvManager.Inst.rainChance = 100;
        game.Run("click playButtonPressed");
        game.Aiming().Run("frames 30");
        Assert.Equal(0f, AudioManager.Inst.UIMusic.volume);
        Assert.False(AudioManager.Inst.UIMusic.isPlaying);
        Assert.True(AudioManager.Inst.rainSource.isPlaying);
        Assert.Contains(AudioManager.Inst.audioMix, m => m.ambient && m.source.isPlaying);

        var target = EnemyManager.Inst.activeEnemies.OrderBy(e => e.boardZ).First();
        // Shoots four units short of the nearest enemy, then waits for it to die and for the splat
        // to land.
        game.Shoot(target.xform.position.x, target.xform.position.z - 4);
        Assert.True(game.Until(() => target.dead));
        game.Run("frames 60");
        Assert.True(Painted(game) > 0);
    }

    [Fact]
    public void GameSoundsTakeTheLeastRecentlyUsedSlotButLeaveDominantOnes()
    {
        new Play().Started();
        var mix = AudioManager.Inst.audioMix;
        // Clip 22 goes in first, then clips 1 to 6 into the six slots. That is seven sounds for
        // six slots. Clip 1 is the one dropped and 22 stays, though it is the oldest.
        AudioManager.Inst.playPriorityGameSound(22, 0);
        for (int i = 1; i <= mix.Length; i++) AudioManager.Inst.playPriorityGameSound(i, 0);
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 22 }, mix.Select(m => m.clip).OrderBy(c => c).ToArray());

        AudioManager.Inst.playUISound(1);
        // The second UI sound goes to the sub source and leaves the first on UIAudio.
        AudioManager.Inst.playUISound(2);
        Assert.Equal(1, AudioManager.Inst.UIAudio.clip);
        Assert.Equal(2, AudioManager.Inst.UISubSource.clip);
    }

    [Fact]
    public void FootstepsPlayInAWalkSkidsKeepToOneSlotAndAnEmergenceIsHeard()
    {
        var game = new Play().Started();
        var mix = AudioManager.Inst.audioMix;
        // The farthest enemy is buried and set to emerge one row nearer, so it comes up during the
        // turn.
        var emerging = EnemyManager.Inst.activeEnemies.OrderByDescending(e => e.boardZ).First();
        emerging.buried = true;
        emerging.emergeOnZ = emerging.boardZ - 1;
        // The target is to the right of x 10, so the player has to walk there.
        var target = EnemyManager.Inst.activeEnemies.Where(e => e.xform.position.x > 10).OrderBy(e => e.boardZ).First();
        game.Shoot(target.xform.position.x, target.xform.position.z - 4);
        bool footsteps = false, emerged = false;
        var skidSlots = new System.Collections.Generic.HashSet<int>();
        game.Until(() =>
        {
            for (int i = 0; i < mix.Length; i++)
                if (mix[i].source.isPlaying && (mix[i].clip == 24 || mix[i].clip == 25)) skidSlots.Add(i);
            // A footstep (clip 18) counts only in slot 0 while the state is moving.
            footsteps |= Flow.playingState == GameFlowManager.playingStates.moving && mix[0].clip == 18 && mix[0].source.isPlaying;
            emerged |= mix.Any(m => m.clip == 19 && m.source.isPlaying);
            return emerged;
        }, 600);
        Assert.True(footsteps);
        // Every skid played in slot 1 and no other.
        Assert.Equal(new[] { 1 }, skidSlots.ToArray());
        Assert.True(emerged);
    }

    [Fact]
    public void SplatsPaintOnlyOnAFloor()
    {
        var game = new Play().Booted();
        // At x 300 the splat falls off the floor and paints nothing. At x 0 it paints.
        DecalManager.Inst.splatHere(new Vector3(300, 1, 20), new Color(1, 0, 0));
        Assert.Equal(0, Painted(game));
        DecalManager.Inst.splatHere(new Vector3(0, 1, 20), new Color(1, 0, 0));
        Assert.True(Painted(game) > 0);
    }
}
