/*
 * Tests for the Wagons mini-game. Start builds the scene inside the callback it hands to
 * Play.MiniGame, filling WagonGame's public fields directly and its private ones through Set. The
 * tests then play through mouse drags that are projected from world points by the main camera, and
 * they advance simulated time with Host.Run. A seat is always made in two steps: TurnTo first
 * turns the train until the passenger's ticket wagon is at the front, and then the front passenger
 * is dropped onto FrontWagon. Front takes the first passenger that is still active, so a passenger
 * who has been seated and deactivated leaves the queue.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGames.Wagons;
using StandIn;
using UnityEngine;
using Xunit;

public class WagonsTests : GameTest
{
    /// <summary>
    /// The world point where the template wagon stands. It is both where the sideways turning drag
    /// starts and where passengers are dropped.
    /// </summary>
    private static readonly Vector3 FrontWagon = new Vector3(0, 0, -5);

    /// <summary>
    /// The Wagons scene: the main camera, the train (WagonGame on its turning root, the head and
    /// the template wagon at the front of the circle), three passengers on the platform and the
    /// level list (level 1: two passengers, tickets 1 and 2; level 2: tickets 6 and 7, the far side).
    /// </summary>
    private static WagonGame Start(int level)
    {
        // Names layer 9, which is the layer every passenger body is put on below. The name is set
        // before Boot runs.
        Host.LayerNames[9] = "Character";
        Play.Boot();
        return Play.MiniGame<WagonGame>(CoreData.eMiniGame.WAGONS, level, () =>
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>().transform.position = new Vector3(0, 1, -15);
            var train = new GameObject("Train");
            var game = train.AddComponent<WagonGame>();
            game.headWagonTransform = Scenes.Child(train, "Head").transform;
            game.headWagonTransform.rotation = Quaternion.Euler(0, 150, 0);
            var wagon = Scenes.Child(train, "Wagon");
            wagon.tag = "GameController";
            wagon.transform.position = FrontWagon;
            wagon.transform.rotation = Quaternion.Euler(0, 180, 0);
            // A default BoxCollider scaled by (2, 1, 1) is two units wide, so it covers FrontWagon
            // when the wagon is the drop target.
            wagon.transform.localScale = new Vector3(2, 1, 1);
            wagon.AddComponent<BoxCollider>();
            game.wagon = wagon.AddComponent<Wagon>();
            game.wagon.mRenderer = wagon.AddComponent<MeshRenderer>();
            game.wagon.doorTransform = Scenes.Child(wagon, "Door").transform;
            game.wagon.numbersGOs = Numbers(wagon);
            // Three passengers are built, but every level asks for only two (passengersCount = 2).
            game.passengers = Enumerable.Range(0, 3).Select(i =>
            {
                var passenger = new GameObject("Passenger " + i).AddComponent<Passenger>();
                var body = Scenes.Child(passenger.gameObject, "Body");
                body.layer = 9;
                body.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1, 0.5f);
                passenger.mRenderer = body.AddComponent<MeshRenderer>();
                // Each ticket gets the same nine number children as the wagon, both built by
                // Numbers.
                passenger.numbersGOs = Numbers(Scenes.Child(passenger.gameObject, "Ticket"));
                return passenger;
            }).ToList();
            var config = new GameObject("WagonConfig").AddComponent<WagonConfig>().Set("_levels",
                Enumerable.Range(0, 30).Select(l => new WagonGame.WagonLevel { passengersCount = 2, ticketNumbers = l == 1 ? new List<int> { 6, 7 } : new List<int> { 1, 2 } }).ToList());
            var platform = new GameObject("First Passenger").transform;
            platform.position = new Vector3(3, -1, -8);
            // The "First Passenger" transform at (3, -1, -8) is handed in as the platform
            // position.
            game.Set("_firstPassengerPosition", platform).Set("_wagonConfig", config).Set("_locomotivTransform", train.transform);
            new GameObject("WagonTutorial").AddComponent<WagonTutorial>().Set("_wagonGame", game);
        });
    }

    /// <summary>
    /// Builds the children "Number 0" to "Number 8" under the parent, each with a MeshRenderer, and
    /// returns them in that order.
    /// </summary>
    private static List<GameObject> Numbers(GameObject parent)
    {
        return Enumerable.Range(0, 9).Select(n =>
        {
            var number = Scenes.Child(parent, "Number " + n);
            number.AddComponent<MeshRenderer>();
            return number;
        }).ToList();
    }

    /// <summary>
    /// First throws if no passenger is active, so this is only called while someone is waiting.
    /// </summary>
    private static Passenger Front(WagonGame game) { return game.passengers.First(p => p.gameObject.activeInHierarchy); }

    /// <summary>Presses the mouse on a world point, moves it in steps to another, and lets go.</summary>
    private static void Drag(Vector3 from, Vector3 to)
    {
        Play.Drag(Camera.main.WorldToScreenPoint(from), Camera.main.WorldToScreenPoint(to), 10);
    }

    /// <summary>Turns the train by dragging the front wagon sideways until the ticket's wagon is at the front.</summary>
    private static void TurnTo(WagonGame game, int wagon)
    {
        // Drags two world units sideways for each wagon step, counted from the current logical
        // rotation. For example, if the train is already one wagon on (LogicalRotationY = -angle),
        // the ratio is -1, and turning to ticket 2 drags 2 × (2 − 1) = 2 units to the right.
        Drag(FrontWagon, FrontWagon + new Vector3(2 * (wagon + game.LogicalRotationY / game.WagonRotationAngle), 0, 0));
        // Lets the train finish turning before the next assertion or drop.
        Host.Run(1.5f);
    }

    [Fact]
    public void SeatingEachPassengerInTheWagonOfItsTicketWinsTheLevel()
    {
        var game = Start(0);
        Host.Run(1f);

        // The front wagon is number 0, which no ticket names: the passenger goes back to the platform.
        var first = Front(game);
        Drag(first.transform.position, FrontWagon);
        Host.Run(1f);
        Assert.True(first.gameObject.activeSelf);
        Assert.Equal(first.startPosition, first.transform.position);

        for (int i = 0; i < 2; i++)
        {
            var passenger = Front(game);
            TurnTo(game, passenger.TicketNumber);
            // The turn is checked to two decimal places against -angle × ticket.
            Assert.Equal(-game.WagonRotationAngle * passenger.TicketNumber, game.LogicalRotationY, 2);
            Drag(passenger.transform.position, FrontWagon);
            // RunUntil gives false if the passenger is still active after 3 seconds, and that
            // fails the assertion.
            Assert.True(Host.RunUntil(() => !passenger.gameObject.activeSelf, 3f));
            Host.Run(1f);
        }
        Assert.True(Play.UntilWon(10f));
        Play.AssertWon(CoreData.eMiniGame.WAGONS);
    }

    [Fact]
    public void TheThirdWrongDropBringsTheHintWhichSeatsTheFrontPassenger()
    {
        // Level 1 only has tickets 6 and 7, so every drop onto the untouched front wagon 0 is
        // wrong.
        var game = Start(1);
        Host.Run(1f);
        var first = Front(game);
        for (int i = 0; i < 3; i++)
        {
            // The hint must not appear before the third wrong drop.
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            Drag(first.transform.position, FrontWagon);
            Host.Run(1f);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // Return confirms the hint dialog.
        Host.Tap(KeyCode.Return);
        Assert.True(Host.RunUntil(() => !first.gameObject.activeSelf, 5f));
        // The hint both turned the train to the ticket's wagon and seated the passenger, so Front
        // now gives the next passenger.
        Assert.Equal(-game.WagonRotationAngle * first.TicketNumber, game.LogicalRotationY, 2);
        Assert.NotEqual(first, Front(game));
    }
}
