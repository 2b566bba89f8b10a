/*
 * Tests the Memory mini game on a scene built in code. Load hands Play.MiniGame a builder for the
 * card templates and thirty level layouts of slot renderers, then gets the running MemoryGame
 * back. MatchAll clicks every pair still closed, grouping the cards by name. The tests cover
 * winning, a layout with an odd slot, the hint that follows three wrong pairs, and whether every
 * template gets dealt.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGames.Memory;
using StandIn;
using UnityEngine;
using Xunit;

public class MemoryTests : GameTest
{
    /// <summary>The Memory scene: card templates under one parent and a layout of renderers per level.</summary>
    internal static MemoryGame Load(int level, int templates = 4, int slots = 4)
    {
        return Play.MiniGame<MemoryGame>(CoreData.eMiniGame.MEMORY, level, () =>
        {
            var game = new GameObject("MemoryGame").AddComponent<MemoryGame>();
            var deck = new GameObject("Cards");
            game.cards = Enumerable.Range(0, templates).Select(i =>
            {
                var card = Scenes.Child(deck, "card " + i);
                card.AddComponent<BoxCollider>();
                card.AddComponent<Animation>();
                return card;
            }).ToList();
            deck.SetActive(false);
            // All thirty layouts get the same number of slots, placed 2 units apart along x.
            game.levels = Enumerable.Range(0, 30).Select(l =>
            {
                var layout = new GameObject("Level " + l);
                for (int i = 0; i < slots; i++)
                    Scenes.Child(layout, "Slot " + i).AddComponent<MeshRenderer>().transform.position = new Vector3(i * 2, 0, 0);
                return layout;
            }).ToList();
            new GameObject("MemoryTutorial").AddComponent<MemoryTutorial>().Set("_memoryGame", game);
        });
    }

    /// <summary>Clicks, card by card, every pair not yet matched.</summary>
    internal static void MatchAll(MemoryGame game)
    {
        var opened = Get<List<GameObject>>(game, "_openedCards");
        // Cards already in _openedCards are skipped, and the rest are grouped by name into pairs.
        // ToList fixes the groups before the clicks start, and each click gets half a second.
        foreach (var pair in game.Cards.Except(opened).GroupBy(c => c.name).ToList())
            foreach (var card in pair)
            {
                Pointer.Click(card);
                Host.Run(0.5f);
            }
    }

    [Fact]
    public void MatchingEveryPairWinsTheLevel()
    {
        Play.Boot();
        MatchAll(Load(0));
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.MEMORY, saved: d => d.memoryLevelStatuses);
    }

    [Fact]
    public void ALayoutWithAnOddSlotIsDealtAndWon()
    {
        Play.Boot();
        var game = Load(0, slots: 5);
        // With five slots, four cards are dealt (two pairs) and one slot stays empty.
        Assert.Equal(4, game.Cards.Count());
        MatchAll(game);
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.MEMORY);
    }

    [Fact]
    public void AWrongPairFlipsBackAndTheThirdBringsTheHintThatOpensAPair()
    {
        Play.Boot();
        var game = Load(0);
        var opened = Get<List<GameObject>>(game, "_openedCards");
        var first = game.Cards.First();
        var other = game.Cards.First(c => c.name != first.name);
        // Each mistake opens the first card and a card with a different name. The wrong animation
        // plays, nothing is left opened, and the extra second lets the cards turn back before the
        // next try.
        for (int mistake = 0; mistake < 3; mistake++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            Pointer.Click(first);
            Host.Run(0.5f);
            Pointer.Click(other);
            Host.Run(0.5f);
            Assert.True(other.GetComponent<Animation>().IsPlaying("card_wrong"));
            Assert.Empty(opened);
            Host.Run(1f);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        Play.Click("Button Yes");
        Host.Run(2f);
        // Accepting the hint opens two cards with the same name.
        Assert.Equal(2, opened.Count);
        Assert.Equal(opened[0].name, opened[1].name);
    }

    /// <summary>
    /// Random.Range's upper bound is exclusive: with Count - 1 the last template was never dealt
    /// while a level needs fewer pairs than there are templates, and the shuffle never moved the
    /// last card (the second copy of the last template picked), which always took the last slot.
    /// </summary>
    [Fact]
    public void EveryTemplateCanBeDealtAndEveryCardMoved()
    {
        Play.Boot();
        var dealt = new HashSet<string>();
        bool lastMoved = false;
        // Level 0 with four slots uses two of the four templates per deal, so eight fresh deals
        // are needed for the union to reach all four names. A deal whose last card is not named
        // after game.cards[1] sets lastMoved.
        for (int deal = 0; deal < 8; deal++)
        {
            var game = Load(0);
            dealt.UnionWith(game.Cards.Select(c => c.name));
            lastMoved |= !game.Cards.Last().name.StartsWith(game.cards[1].name);
        }
        Assert.Equal(4, dealt.Count);
        Assert.True(lastMoved);
    }
}
