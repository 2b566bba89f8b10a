using System.Linq;
using MiniGames.Kitchen;
using StandIn;
using UnityEngine;
using Xunit;

public class KitchenTests : GameTest
{
    /// <summary>
    /// Ten items, one per type. Only the ball is TOY, so a level with toyQuest has exactly one item
    /// for the bin. The order matters: the tutorial takes index 0 as the apple and index 2 as the
    /// ball.
    /// </summary>
    private static readonly (string name, KitchenItem.eType type)[] Food =
    {
        ("apple", KitchenItem.eType.FRUIT), ("pear", KitchenItem.eType.FRUIT), ("ball", KitchenItem.eType.TOY),
        ("milk", KitchenItem.eType.DAIRY), ("juice", KitchenItem.eType.DRINK), ("cake", KitchenItem.eType.SWEETNESS),
        ("ham", KitchenItem.eType.MEAT), ("bread", KitchenItem.eType.PRODUCT), ("carrot", KitchenItem.eType.VEGETABLE),
        ("plum", KitchenItem.eType.BERRY)
    };

    /// <summary>
    /// The Kitchen scene: the fridge table with eight anchors and its item prefab, the kid and the
    /// bin (2-D drop areas), two progress bars, the heroes, the quest bubble and the level list:
    /// level 0 asks for the fruits and the toy in any order, level 1 for the fruits in order, level 2
    /// for every food but the carrot and the plum.
    /// </summary>
    private static KitchenGame Start(int level)
    {
        Play.Boot();
        return Play.MiniGame<KitchenGame>(CoreData.eMiniGame.KITCHEN, level, () =>
        {
            var root = Scenes.UiRoot();
            Scenes.Child(root, "Drag Root").AddComponent<UIDragDropRoot>();
            var table = Scenes.Child(root, "Fridge").AddComponent<KitchenUITable>();
            // Eight anchors sit 100 apart along x at y 300, from -350 for anchor 0 to 350 for
            // anchor 7. The fridge shows one item per anchor, so eight at once.
            table.anchor = Enumerable.Range(0, 8).Select(i =>
            {
                var a = Scenes.Child(root, "Anchor " + i).transform;
                a.localPosition = new Vector3(i * 100 - 350, 300, 0);
                return a;
            }).ToList();
            var prefab = Host.Prefab("Fridge Item", go =>
            {
                go.AddComponent<BoxCollider>();
                go.AddComponent<KitchenDragDropItem>().icon = Scenes.Child(go, "Icon").AddComponent<UISprite>();
            });
            var fridge = root.AddComponent<Refrigerator>().Set("_prefab", prefab).Set("_table", table);

            var game = Scenes.Child(root, "Kitchen").AddComponent<KitchenGame>();
            var manager = game.gameObject.AddComponent<KitchenLevelManager>();
            manager.itemsContainer = Scenes.Child(game.gameObject, "Items");
            manager.kitchenItems = Food.Select(f =>
            {
                var item = Scenes.Child(manager.itemsContainer, f.name).AddComponent<KitchenItem>();
                item.gameObject.AddComponent<UISprite>().spriteName = f.name;
                item.type = f.type;
                item.ClipKey = "Kitchen.Item." + f.name;
                return item;
            }).ToList();
            manager.itemsContainer.SetActive(false);
            // Thirty levels are built, but only 0, 1 and 2 differ. Every later level takes level
            // 0's settings.
            manager.levels = Enumerable.Range(0, 30).Select(l =>
            {
                var data = Scenes.Child(game.gameObject, "Level " + l).AddComponent<KitchenLevelData>();
                data.fruitQuest = true;
                data.toyQuest = l != 1;
                data.dairy = data.drinkQuest = data.sweetnessQuest = data.meatQuest = data.productQuest = l == 2;
                data.orderIsImportent = l == 1;
                // Level 1 asks for four foods and nothing for the bin. Every other level asks for
                // two foods and one item for the bin, which is what the two bars count in the
                // level 0 test.
                data.edibleInQuest = l == 1 ? 4 : 2;
                data.noEdibleInQuest = l == 1 ? 0 : 1;
                return data;
            }).ToList();

            var bin = Scenes.Child(root, "Bin").AddComponent<KitchenTrashBin>();
            bin.Set("_possiblePositions", Enumerable.Range(0, 3).Select(i => Scenes.Child(bin.gameObject, "Place " + i).transform).ToArray());
            var heroes = Scenes.Child(root, "Heroes").AddComponent<KitchenHeroManager>();
            heroes.masha = Hero(heroes.gameObject, "Masha");
            heroes.sasha = Hero(heroes.gameObject, "Sasha");
            heroes.cat = Hero(heroes.gameObject, "Cat");
            var quest = Scenes.Child(root, "Quest").AddComponent<KitchenQuestShow>();
            quest.Set("_speechBubble", Scenes.Child(quest.gameObject, "Bubble"))
                .Set("_catWish", Scenes.Child(quest.gameObject, "Wish").AddComponent<UISprite>());

            game.Set("_levelManager", manager).Set("_refrigerator", fridge).Set("_trashBin", bin)
                .Set("_kitchenHeroManager", heroes).Set("_kitchenQuestShow", quest)
                .Set("_eatableProgressBar", Bar(root, "Food Bar")).Set("_noEatableProgressBar", Bar(root, "Bin Bar"))
                .Set("_childDropArea", Area(root, "Kid", true, new Vector3(500, -200, 0)))
                .Set("_trashDropArea", Area(root, "Bin Area", false, new Vector3(-500, -200, 0)));
            new GameObject("KitchenTutorial").AddComponent<KitchenTutorial>().Set("_kitchenGame", game)
                .Set("_apple", manager.kitchenItems[0]).Set("_ball", manager.kitchenItems[2]);
        });
    }

    private static HeroManager Hero(GameObject parent, string name)
    {
        var hero = Scenes.Child(parent, name).AddComponent<HeroManager>();
        hero.sNormal = Scenes.Child(hero.gameObject, "Normal");
        hero.sGood = Scenes.Child(hero.gameObject, "Good");
        hero.sBad = Scenes.Child(hero.gameObject, "Bad");
        hero.sEatUp = Scenes.Child(hero.gameObject, "Eat Up");
        return hero;
    }

    private static KitchenProgressBar Bar(GameObject root, string name)
    {
        var bar = Scenes.Child(root, name).AddComponent<KitchenProgressBar>();
        var cells = Scenes.Child(bar.gameObject, "Cells").AddComponent<UITable>();
        for (int i = 0; i < 5; i++) Scenes.Child(cells.gameObject, "Cell " + i).AddComponent<UISprite>();
        return bar.Set("_table", cells).Set("_left", Scenes.Child(bar.gameObject, "Left").AddComponent<UISprite>())
            .Set("_right", Scenes.Child(bar.gameObject, "Right").AddComponent<UISprite>());
    }

    private static Transform Area(GameObject root, string name, bool kid, Vector3 position)
    {
        var area = Scenes.Child(root, name);
        area.transform.localPosition = position;
        // Each drop area is a 200 by 200 2-D collider around the given position. DropOn aims at
        // the area's centre.
        area.AddComponent<BoxCollider2D>().size = new Vector2(200, 200);
        area.AddComponent<DragArea>().IsKid = kid;
        return area.transform;
    }

    private static KitchenDragDropItem[] Fridge()
    {
        // Lists the table's children in order. An item the game accepts drops out of this list; a
        // rejected one stays in it.
        return Object.FindObjectOfType<KitchenUITable>().GetChildList().Select(t => t.GetComponent<KitchenDragDropItem>()).ToArray();
    }

    private static void DropOn(KitchenDragDropItem item, string area)
    {
        Ngui.Drag(item.gameObject, GameObject.Find(area).transform.position);
        // One second lets the drop and any return or refill settle before the bars and the fridge
        // are read.
        Host.Run(1f);
    }

    private static int Filled(KitchenGame game, string bar)
    {
        // _active counts the filled cells of a bar; each bar has five cells.
        return Get<int>(Get<KitchenProgressBar>(game, bar), "_active");
    }

    [Fact]
    public void FeedingTheQuestFoodAndBinningTheToyWinsTheLevel()
    {
        var game = Start(0);
        // The quest is being read out before the game turns alive, so the checks wait for IsAlive.
        Assert.True(Get<KitchenQuestShow>(game, "_kitchenQuestShow").IsQuestReading);
        Assert.True(Host.RunUntil(() => game.IsAlive, 10f));
        Assert.Equal(8, Fridge().Length);

        // A food outside the quest fed to the kid goes back to its own anchor and fills nothing.
        var milk = Fridge().First(i => !i.Item.IsQuest);
        DropOn(milk, "Kid");
        Assert.Contains(milk, Fridge());
        Assert.Equal(milk.Table.anchor[milk.AnchorNumber].position, milk.transform.position);
        Assert.Equal(0, Filled(game, "_eatableProgressBar"));

        // The fridge is read afresh on each move, since every accepted item leaves it. Two fruits
        // go to the kid and the toy goes to the bin.
        for (int moves = 0; moves < 3; moves++)
        {
            var item = Fridge().First(i => i.Item.IsQuest);
            DropOn(item, item.Item.type == KitchenItem.eType.TOY ? "Bin Area" : "Kid");
        }
        Assert.True(Play.UntilWon(5f));
        Assert.Equal(2, Filled(game, "_eatableProgressBar"));
        Assert.Equal(1, Filled(game, "_noEatableProgressBar"));
        Play.AssertWon(CoreData.eMiniGame.KITCHEN);
    }

    [Fact]
    public void WithFewOtherFoodsTheQuestFoodsTheFridgeCannotShowAreKeptForRefills()
    {
        var game = Start(2);
        Assert.True(Host.RunUntil(() => game.IsAlive, 10f));
        var shown = Fridge().Select(i => i.Item).ToArray();
        // On level 2 only the carrot and the plum are outside the quest. The slot freed by a feed
        // is refilled with a quest food not shown before, and the fridge still holds eight.
        var fed = Fridge().First(i => i.Item.IsQuest && i.Item.type != KitchenItem.eType.TOY);
        DropOn(fed, "Kid");
        Assert.Equal(1, Filled(game, "_eatableProgressBar"));
        Assert.Equal(8, Fridge().Length);
        Assert.DoesNotContain(fed, Fridge());
        Assert.Contains(Fridge(), i => i.Item.IsQuest && !shown.Contains(i.Item));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AnOrderedLevelIsWonByFeedingEachAskedFoodInTurn()
    {
        var game = Start(1);
        Assert.True(Host.RunUntil(() => game.IsAlive, 10f));
        var fridge = Get<Refrigerator>(game, "_refrigerator");
        // On an ordered level RandomQuestItem is the food asked for now. It moves on after each
        // correct feed, and none of these feeds counts as a mistake.
        for (int fed = 1; fed <= 4; fed++)
        {
            var asked = fridge.RandomQuestItem.Value;
            DropOn(asked, "Kid");
            Assert.Equal(0, Get<int>(game, "_mistakesMade"));
            Assert.Equal(fed, Filled(game, "_eatableProgressBar"));
            Assert.NotEqual(asked, fridge.RandomQuestItem.Value);
        }
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.KITCHEN, 1);
    }

    [Fact]
    public void OnAnOrderedLevelAnotherFoodIsAMistakeAndTheHintFeedsTheAskedOne()
    {
        var game = Start(1);
        Assert.True(Host.RunUntil(() => game.IsAlive, 10f));
        var asked = Get<Refrigerator>(game, "_refrigerator").RandomQuestItem.Value;
        // Exactly one other quest food is on show beside the asked one.
        var other = Fridge().Single(i => i.Item.IsQuest && i != asked);
        // Three wrong feeds bring the hint. None of them fills a cell.
        for (int i = 0; i < 3; i++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            DropOn(other, "Kid");
            Assert.Equal(0, Filled(game, "_eatableProgressBar"));
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // Return answers Yes. The hint then feeds the asked food, not the one dropped wrongly.
        Host.Tap(KeyCode.Return);
        Host.Run(1f);
        Assert.Equal(1, Filled(game, "_eatableProgressBar"));
        Assert.DoesNotContain(asked, Fridge());
        Assert.Contains(other, Fridge());

        // After a feed the idle hint feeds the food asked next, the fridge's last quest food, and
        // then the quest food brought back in its place. Yes is taken once the dialog has slid in.
        for (int fed = 2; fed <= 3; fed++)
        {
            asked = Get<Refrigerator>(game, "_refrigerator").RandomQuestItem.Value;
            Assert.True(Host.RunUntil(() => Play.UI.HintDialog.gameObject.activeSelf, 30f));
            Host.Run(1f);
            Host.Tap(KeyCode.Return);
            Host.Run(1f);
            Assert.Equal(fed, Filled(game, "_eatableProgressBar"));
            Assert.DoesNotContain(asked, Fridge());
            var shown = Fridge().Where(i => i.gameObject.activeSelf).ToArray();
            Assert.Equal(8, shown.Length);
            Assert.Contains(Get<Refrigerator>(game, "_refrigerator").RandomQuestItem.Value, shown.Where(i => i.Item.IsQuest));
        }
        Assert.Empty(Host.Errors);
    }
}
