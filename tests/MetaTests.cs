/*
 * Tests the meta menu: the character strip, buying characters, progress bars and paying ad
 * currency. Tap acts like a finger, pressing a slot, optionally dragging, then lifting with frames
 * for the strip to settle. SlotOf finds where a character now sits. InMetaMenu sets currency
 * before entering, so the menu sees that value.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static PlayExtensions;

public class MetaTests
{
    static Play InMetaMenu(int currency = 0)
    {
        var game = new Play().Booted();
        Flow.currency = currency;
        game.Run("click metaButtonPressed");
        game.Until(InMeta);
        return game;
    }

    /// <summary>
    /// Array.FindIndex returns −1 when the character is not shown.
    /// </summary>
    static int SlotOf(int character) => Array.FindIndex(UIManager.Inst.characterDisplay, d => d.charID == character);

    // A finger pressed on a slot, optionally dragged, then lifted.
    static void Tap(Play game, int slot, float drag = 0)
    {
        // The touch comes first so the slot press has a finger position to drag from.
        game.Run("touch 300 500", "click characterSlotDown " + slot, "frames 2");
        // Invariant formatting keeps the coordinate in the decimal form the command parser reads.
        if (drag != 0) game.Run(FormattableString.Invariant($"touch {300 + drag} 500"), "frames 2");
        game.Run("release", "frames 30");
    }

    [Fact]
    public void TheMetaMenuScrollsSelectsAndSellsCharacters()
    {
        var game = InMetaMenu(currency: 4);
        // The strip starts with character 4 at the left. A drag of −250 moves it to 0.
        Assert.Equal(4, UIManager.Inst.leftChar);
        Tap(game, 0, drag: -250);
        Assert.Equal(0, UIManager.Inst.leftChar);
        Assert.Equal(new[] { 0, 1, 2 }, UIManager.Inst.characterDisplay.Select(d => d.charID).ToArray());

        // Character 1 is locked, so tapping it asks for confirmation. Confirming takes 4 down to
        // 1, unlocks it and selects it.
        Tap(game, SlotOf(1));
        Assert.True(UIManager.Inst.requiresConfirm);
        game.Run("click purchaseConfirmPressed", "frames 2");
        Assert.Equal(1, Flow.currency);
        Assert.False(UIManager.Inst.characterTable[1].locked);
        Assert.Equal(1, UIManager.Inst.selectedChar);

        Tap(game, SlotOf(0));
        Assert.Equal(0, UIManager.Inst.selectedChar);
        // Leaving the meta menu saves; the relaunch below reads the unlock and currency back.
        game.Run("click metaButtonPressed");
        Assert.True(game.Until(() => Flow.gameState == GameFlowManager.gameStates.menuIdle));

        new Play(game.Prefs).Booted();
        Assert.False(UIManager.Inst.characterTable[1].locked);
        Assert.Equal(1, Flow.currency);
    }

    [Fact]
    public void PurchasesNeedTheCurrencyAndConfirmation()
    {
        var game = InMetaMenu(currency: 5);
        Tap(game, 0, drag: -250);
        Tap(game, SlotOf(2));
        // Cancelling keeps the currency and the lock and clears the confirmation.
        game.Run("click purchaseCancelPressed", "frames 2");
        Assert.Equal(5, Flow.currency);
        Assert.True(UIManager.Inst.characterTable[2].locked);
        Assert.False(UIManager.Inst.requiresConfirm);

        Flow.currency = 2;
        game.Run("frames 2");
        // With currency 2, tapping locked character 2 neither asks for confirmation nor selects
        // it.
        Tap(game, SlotOf(2));
        Assert.False(UIManager.Inst.requiresConfirm);
        Assert.Equal(0, UIManager.Inst.selectedChar);
    }

    [Fact]
    public void TheStripWrapsBothWays()
    {
        var game = InMetaMenu();
        Tap(game, 0, drag: -250);
        Assert.Equal(0, UIManager.Inst.leftChar);
        // Dragging back the other way wraps from 0 to 4, so the strip shows 4, 0, 1.
        Tap(game, 0, drag: 250);
        Assert.Equal(4, UIManager.Inst.leftChar);
        Assert.Equal(new[] { 4, 0, 1 }, UIManager.Inst.characterDisplay.Select(d => d.charID).ToArray());
    }

    [Fact]
    public void OnlyAFullProgressBarCanBeCollected()
    {
        var game = new Play().Booted();
        // Bar 1 is one short of full and bar 2 is full. calculateProgress updates the bars before
        // the menu opens.
        Flow.progress1Count = Flow.p1PerCurrency - 1;
        Flow.progress2Count = Flow.p2PerCurrency;
        UIManager.Inst.calculateProgress();
        game.Run("click metaButtonPressed");
        game.Until(InMeta);
        // Both collects are clicked. Only bar 2 pays and resets, and bar 1 keeps its count.
        game.Run("frames 60", "click collect1Pressed", "click collect2Pressed", "frames 60", "show");
        Assert.Equal(1, Flow.currency);
        Assert.Equal(Flow.p1PerCurrency - 1, Flow.progress1Count);
        Assert.Equal(0, Flow.progress2Count);
        Assert.Contains("bars: 0.8 0", game.Lines);
    }

    [Fact]
    public void WatchingAnAdPaysTheAdCurrencyIntoCurrency()
    {
        var game = InMetaMenu();
        // adCurrency is 0, so no ad is shown.
        game.Run("click watchAdPressed", "frames 60");
        Assert.DoesNotContain("ad shown", game.Lines);

        Flow.adCurrency = 2;
        // With no ad ready the menu stays open and adCurrency is kept.
        game.RunWithNoAdReady("click watchAdPressed", "frames 60");
        Assert.True(InMeta());
        Assert.Equal(2, Flow.adCurrency);

        game.Run("click watchAdPressed");
        // Once shown, the ad moves the 2 ad currency into currency.
        Assert.True(game.Until(() => Flow.adCurrency == 0 && InMeta()));
        Assert.Contains("ad shown", game.Lines);
        Assert.Equal(2, Flow.currency);
    }
}
