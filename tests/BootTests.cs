/*
 * Checks the boot sequence, the prefs file written by the game, and how damaged, mismatched or
 * truncated saves load. Most tests launch one Play and change values or the file. A second Play is
 * then handed the same file path, so its boot reads what the first wrote. Saved and Rewrite treat
 * the file as lines of a key, a tab, and space-separated values.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void BootsThroughTheLevelBuildToTheMainMenu()
    {
        var game = new Play();
        game.Run("frames 90", "show");
        string[] lines = game.Lines;
        // Only the "state" lines are compared, in order, so the boot must pass through exactly
        // these four states.
        Assert.Equal(new[] { "state launching opening", "state title opening", "state making opening", "state menuIdle opening" }, lines.Where(l => l.StartsWith("state")).ToArray());
        Assert.Contains("level: tiles 4 chunks 8 meshed 8", lines);
        Assert.Contains("content1", File.ReadAllText(game.Prefs));
    }

    [Fact]
    public void ProgressChangedInTheMetaMenuIsRestoredOnTheNextLaunch()
    {
        var first = new Play();
        // The toggles are clicked after 40 frames in the meta menu, and the first game saves them.
        // The second launch's menu summary must show both toggles changed.
        first.Run("frames 90", "click metaButtonPressed", "frames 40", "click randomCharacterToggle", "click newUserToggle");
        Assert.True(UIManager.Inst.randomCharacter);
        var second = new Play(first.Prefs);
        second.Run("frames 90", "show");
        Assert.Contains("menu: left 4 selected 0 random True newUser False confirm False", second.Lines);
    }

    /// <summary>
    /// Returns the values of the first line keyed by key. First throws if no such line exists.
    /// </summary>
    static string[] Saved(string prefs, string key) =>
        File.ReadAllLines(prefs).First(l => l.StartsWith(key + "\t")).Split('\t')[1].Split(' ');

    /// <summary>
    /// Rewrites the whole file, replacing the value part of every line with that key and keeping
    /// all other lines.
    /// </summary>
    static void Rewrite(string prefs, string key, string[] values)
    {
        var lines = File.ReadAllLines(prefs).Select(l => l.StartsWith(key + "\t") ? key + "\t" + string.Join(" ", values) : l);
        File.WriteAllLines(prefs, lines);
    }

    [Fact]
    public void AnEditedEntryReadsAsZeroAndTheOthersSurvive()
    {
        var first = new Play();
        first.Run("frames 90");
        GameFlowManager.Inst.currency = 7;
        GameFlowManager.Inst.highScore = 20;
        // setPrefs writes the changed currency and high score before the file is read back.
        GameFlowManager.Inst.setPrefs();
        string[] content = Saved(first.Prefs, "content1");
        // Raises the fifth value of content1 by one. On the next launch currency reads as 0 while
        // highScore keeps 20.
        content[4] = (long.Parse(content[4]) + 1).ToString();
        Rewrite(first.Prefs, "content1", content);

        new Play(first.Prefs).Run("frames 90");
        Assert.Equal(0, GameFlowManager.Inst.currency);
        Assert.Equal(20, GameFlowManager.Inst.highScore);
    }

    [Fact]
    public void ASaveFromAnotherVersionStartsFresh()
    {
        var first = new Play();
        first.Run("frames 90");
        GameFlowManager.Inst.currency = 7;
        UIManager.Inst.characterTable[2].locked = false;
        GameFlowManager.Inst.setPrefs();

        var second = new Play(first.Prefs);
        // Set after the Play is built but before any frame runs, so the save made under the
        // earlier version is loaded under version 2. Currency, unlocks and newUser all come back
        // as on a first launch.
        GameFlowManager.Inst.saveFileVersion = 2;
        second.Run("frames 90");
        Assert.Equal(0, GameFlowManager.Inst.currency);
        Assert.True(UIManager.Inst.characterTable[2].locked);
        Assert.True(UIManager.Inst.newUser);
    }

    [Fact]
    public void MistakesInCommandsOrTheSaveAreReportedAndPlayGoesOn()
    {
        var first = new Play();
        // Host.Execute is called directly because Run throws on the first error line. Here exactly
        // two error lines are expected and the game still reaches menuIdle.
        foreach (string c in new[] { "click characterSlotDown", "frames 99999999999", "frames 90" }) first.Host.Execute(c);
        Assert.Equal(2, first.Lines.Count(l => l.StartsWith("error: ")));
        Assert.Equal(GameFlowManager.gameStates.menuIdle, GameFlowManager.Inst.gameState);
        string[] content = Saved(first.Prefs, "content1");
        // A value too large for the field; loading it must report more than one OverflowException
        // from GameFlowManager.
        content[4] = "99999999999";
        Rewrite(first.Prefs, "content1", content);

        var second = new Play(first.Prefs);
        second.Host.Execute("frames 10");
        Assert.True(second.Lines.Count(l => l.StartsWith("error: OverflowException in GameFlowManager.")) > 1);
    }

    [Fact]
    public void CharactersBeyondTheStoredUnlockSlotsStayLocked()
    {
        var first = new Play();
        first.Run("frames 90");
        foreach (var c in UIManager.Inst.characterTable) c.locked = false;
        GameFlowManager.Inst.setPrefs();
        // content2 keeps only its first three values. After reload only characters 0 and 1 are
        // unlocked.
        Rewrite(first.Prefs, "content2", Saved(first.Prefs, "content2").Take(3).ToArray());

        new Play(first.Prefs).Run("frames 90");
        Assert.Equal(new[] { false, false, true, true, true }, UIManager.Inst.characterTable.Select(c => c.locked).ToArray());
    }

    [Fact]
    public void VoxelModelsReadVisibilityAndColourFromText()
    {
        new Play().Run("frames 1");
        // The first of the three cells is visible and the other two are not. The third still gets
        // a colour, so colours are read even for hidden cells.
        VoxelHandler.Inst.modelFiles = new[] { new TextAsset("100 1 1 3\nskipped\n1 50 100 0\n0 1 1 1\n2 0 0 100\n") { name = "tiny" } };
        VoxelHandler.Inst.getModels();
        var model = VoxelHandler.Inst.models[0];
        Assert.Equal("tiny", model.name);
        Assert.Equal(new[] { true, false, false }, new[] { model.blocks[0, 0, 0], model.blocks[0, 0, 1], model.blocks[0, 0, 2] });
        Assert.Equal(new Color(0.5f, 1f, 0f), model.colours[0, 0, 0]);
        Assert.Equal(new Color(0f, 0f, 1f), model.colours[0, 0, 2]);
    }
}
