using System.Collections.Generic;
using System.Linq;
using MiniGames.Crosswalk;
using StandIn;
using UnityEngine;
using Xunit;

public class CrosswalkTests : GameTest
{
    /// <summary>
    /// The Crosswalk scene: the game with its mission list (level 1: an easy field with lights the
    /// player switches; Masha and Papa cross from the left, then the crossing's car light is to be
    /// turned red, twice), the scene factory with the easy field prefab and the character factory.
    /// </summary>
    private static CrosswalkGame Start(int level)
    {
        Play.Boot();
        var walker = Host.Prefab("Walker", go => go.AddComponent<CharacterView>());
        var mission = new Mission
        {
            Type = MissionType.Easy,
            Mode = MissionMode.Medium,
            Steps = new List<MissionStep>
            {
                new MissionStep { Targets = new[] { Character.Masha, Character.Papa }.Select(c => new Target { Character = c, From = Side.LeftStart, To = Side.CrosswalkEnd }).ToList() },
                new MissionStep { Targets = new List<Target>(), CrosswalkSemaphoreToRed = Side.LeftStart },
                new MissionStep { Targets = new List<Target>(), CrosswalkSemaphoreToRed = Side.LeftStart }
            }
        };
        return Play.MiniGame<CrosswalkGame>(CoreData.eMiniGame.Crosswalk, level, () =>
        {
            var factory = new GameObject("CharacterFactory").AddComponent<CharacterFactory>();
            factory.Masha = factory.Papa = walker.GetComponent<CharacterView>();
            var game = new GameObject("CrosswalkGame").AddComponent<CrosswalkGame>()
                .Set("_missionCollection", new GameObject("Missions").AddComponent<MissionCollection>().Set("_missions", Enumerable.Repeat(mission, 30).ToArray()))
                .Set("_sceneFactory", new GameObject("SceneFactory").AddComponent<SceneFactory>().Set("_easy", Field()).Set("_characterFactory", factory))
                .Set("_characterFactory", factory);
            new GameObject("CrosswalkTutorial").AddComponent<CrosswalkTutorial>().Set("_game", game);
        });
    }

    /// <summary>
    /// The easy field prefab: a car light and a walkers' light linked opposite, one crosswalk with
    /// two lines, and a road through it on which one car runs and stops before the crossing on red;
    /// a second crosswalk, from the right, under the same lights.
    /// </summary>
    private static GameField Field()
    {
        GameField field = null;
        Host.Prefab("Field", go =>
        {
            var car = Clickable<CarSemaphore>(go, "Car Light", "OnClicked");
            car.GreenColor = Scenes.Child(car.gameObject, "Green");
            car.YellowColor = Scenes.Child(car.gameObject, "Yellow");
            car.RedColor = Scenes.Child(car.gameObject, "Red");
            var walkers = Clickable<PedastrialSemaphore>(go, "Walkers Light", "OnClicked");
            walkers.GreenColor = Scenes.Child(walkers.gameObject, "Green");
            walkers.RedColor = Scenes.Child(walkers.gameObject, "Red");
            car.OppositeConnected = new Semaphore[] { walkers };
            walkers.OppositeConnected = new Semaphore[] { car };
            car.OthersConnected = walkers.OthersConnected = new Semaphore[0];

            var crosswalk = Clickable<CrosswalkInstance>(go, "Crosswalk", "OnCrosswalkClicked");
            crosswalk.StartPosition = Side.LeftStart;
            crosswalk.EndPosition = Side.CrosswalkEnd;
            crosswalk.CarSemaphore = car;
            crosswalk.PedastrialSemaphore = walkers;
            crosswalk.Set("_lines", Enumerable.Range(0, 2).Select(i => new Line { Start = Point(go, "Line Start", i, -2), End = Point(go, "Line End", i, 2) }).ToArray());
            var right = Clickable<CrosswalkInstance>(go, "Right Crosswalk", "OnCrosswalkClicked");
            right.StartPosition = Side.RightStart;
            right.EndPosition = Side.CrosswalkEnd;
            right.CarSemaphore = car;
            right.PedastrialSemaphore = walkers;

            var paths = Scenes.Child(go, "Paths").AddComponent<LevelPaths>();
            var state = car.gameObject.AddComponent<SemaphoreState>();
            state._semaphore = car;
            paths.PathContainer = new[]
            {
                new Path
                {
                    ControlPoints = new[] { Point(go, "Road From", -5, 0).gameObject, Point(go, "Road To", 5, 0).gameObject },
                    Semaphores = new[] { state },
                    CrossWalks = new[] { new CrossWalksInst { CrossWalkInstance = crosswalk, SemaphoresBezierParam = new SemaphoreBezierParam { StartSemaphoreBezierParam = 0.4f, EndSemaphoreBezierParam = 0.6f } } },
                    _semaphoreStopPlace = Scenes.Child(go, "Stop Place").AddComponent<SemaphoreStopPlace>().Set("_levelPaths", paths),
                    _nearestPlaceToSemaphore = 0.35f,
                    maxCarOnPath = 1
                }
            };
            var carPrefab = Host.Prefab("Car", c => c.AddComponent<Car>()._path = new Path { ControlPoints = new GameObject[0], Semaphores = new SemaphoreState[0], CrossWalks = new CrossWalksInst[0] });
            field = go.AddComponent<GameField>().Set("_semaphores", new Semaphore[] { car, walkers }).Set("_crosswalkInstances", new[] { crosswalk, right })
                .Set("_carsManager", Scenes.Child(go, "Cars").AddComponent<CarsManager>().Set("_carPrefabs", new[] { carPrefab }).Set("_levelPaths", paths));
        });
        return field;
    }

    /// <summary>A sprite whose tap runs the named method, as the field's event triggers do.</summary>
    private static T Clickable<T>(GameObject parent, string name, string method) where T : MonoBehaviour
    {
        var go = Scenes.Child(parent, name);
        go.AddComponent<BoxCollider2D>();
        var component = go.AddComponent<T>();
        go.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(component, method));
        return component;
    }

    private static Transform Point(GameObject parent, string name, float x, float y)
    {
        var t = Scenes.Child(parent, name + " " + x).transform;
        t.localPosition = new Vector3(x, y, 0);
        return t;
    }

    private static CrosswalkInstance Crosswalk { get { return Object.FindObjectOfType<GameField>().CrossWalks.First(); } }

    private static void Tap(Component target, float wait)
    {
        Ngui.Click(target.gameObject);
        Host.Run(wait);
    }

    private static CrosswalkInstance StartWithCarsOnGreen()
    {
        Start(0);
        Host.Run(0.5f);
        if (Crosswalk.CarSemaphore.CurrentColor != Semaphore.Color.Green)
            Tap(Crosswalk.CarSemaphore, 1f);
        return Crosswalk;
    }

    [Fact]
    public void CrossingOnGreenAndThenStoppingTheCarsWinsTheLevel()
    {
        var crosswalk = StartWithCarsOnGreen();
        Assert.Equal(2, crosswalk.Characters.Count());
        Assert.Equal(Semaphore.Color.Red, crosswalk.PedastrialSemaphore.CurrentColor);

        // The cars have green: a tap on the crossing takes nobody across.
        Tap(crosswalk, 1.5f);
        Assert.All(crosswalk.Characters, c => Assert.False(c.IsMoved));
        var start = crosswalk.Characters.Select(c => c.transform.position).ToList();

        Tap(crosswalk.CarSemaphore, 2f);
        Assert.Equal(Semaphore.Color.Red, crosswalk.CarSemaphore.CurrentColor);
        Assert.Equal(Semaphore.Color.Green, crosswalk.PedastrialSemaphore.CurrentColor);
        // A tap on the empty crossing moves nobody and leaves the others to be tapped.
        Tap(Object.FindObjectOfType<GameField>().CrossWalks.Last(), 0.5f);
        Tap(crosswalk, 0.5f);
        Assert.All(crosswalk.Characters.Zip(start), p => Assert.NotEqual(p.Second, p.First.transform.position));
        Assert.True(Host.RunUntil(() => !crosswalk.Characters.Any(), 3f));

        // The last steps have no walkers: each ends once the crossing's car light turns red after
        // taps, however many.
        Tap(crosswalk.CarSemaphore, 1f);
        Tap(crosswalk.CarSemaphore, 2f);
        Assert.False(Play.UI.WinDialog.gameObject.activeSelf);
        Tap(crosswalk.CarSemaphore, 1f);
        Assert.False(Play.UI.WinDialog.gameObject.activeSelf);
        Tap(crosswalk.CarSemaphore, 0f);

        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.Crosswalk);
    }

    [Fact]
    public void WalkersWaitForACarOnTheCrossingAndCarsWaitBeforeItOnRed()
    {
        var crosswalk = StartWithCarsOnGreen();
        Car car = null;
        Assert.True(Host.RunUntil(() => (car = Object.FindObjectOfType<Car>()) != null && car.transform.position.x > -0.9f, 10f));
        Tap(crosswalk.CarSemaphore, 0.6f);
        Assert.Equal(Semaphore.Color.Green, crosswalk.PedastrialSemaphore.CurrentColor);
        Assert.InRange(car.transform.position.x, -0.9f, 1f);
        Tap(crosswalk, 1.5f);
        Assert.All(crosswalk.Characters, c => Assert.False(c.IsMoved));

        // The next car comes round and waits before the crossing while its light is red.
        Assert.True(Host.RunUntil(() => car.isStopAtSemaphore, 10f));
        var stop = car.transform.position;
        Host.Run(2f);
        Assert.Equal(stop, car.transform.position);
        Assert.InRange(stop.x, -1.5f, -1.45f);
        Tap(crosswalk, 1.5f);
        Assert.All(crosswalk.Characters, c => Assert.True(c.IsMoved));
    }
}
