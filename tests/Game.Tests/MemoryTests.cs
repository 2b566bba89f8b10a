using System.Collections.Generic;
using System.Linq;
using MiniGames.Memory;
using StandIn;
using UnityEngine;
using Xunit;

public class MemoryTests : GameTest
{
    /// <summary>The Memory scene: card templates under one parent and a layout of renderers per level.</summary>
    private static MemoryGame Start(int level, int templates = 4, int slots = 4)
    {
        Play.Boot();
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

    [Fact]
    public void MatchingEveryPairWinsTheLevel()
    {
        var game = Start(0);
        foreach (var pair in game.Cards.GroupBy(c => c.name).ToList())
            foreach (var card in pair)
            {
                Pointer.Click(card);
                Host.Run(0.5f);
            }
        Assert.True(Play.UntilWon(5f));
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.MEMORY, 0));
        Assert.Equal(CoreData.eLevelStatus.OPEN, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.MEMORY, 1));
        Assert.Empty(Host.Errors);
    }
}
