using System;
using System.Linq;
using SmartLocalization;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does what the Unity player and the scene files would. It points the game's servers
/// at the server stand-in, gives the phone an account, loads the boot scene and runs frames (30 a
/// second of simulated time) until the main menu has run for a second, printing the log; then
/// Escape on the pack list quits the game.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Host.Reset();
        Server.Start();
        Device.AccountName = "player@example.com";
        Device.GrantedPermissions.Add(PermissionProvider.GetAccountsPermission);
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("> scene loaded: " + scene.name);

        SceneManager.LoadScene(Scenes.Boot);
        Watch("language chosen", () => LanguageManager.HasInstance && LanguageManager.Instance.CurrentlyLoadedCulture != null,
            () => LanguageManager.Instance.CurrentlyLoadedCulture.englishName);
        Watch("player id", () => Host.Log.Contains("Authentication successful"), () => WebManager.Id);
        Watch("statistics session", () => PlayerPrefs.HasKey("last_login_time"), () => "Session" + PlayerPrefs.GetInt("nSession"));
        Watch("notifications scheduled", () => Device.Notifications.Count > 0, () => string.Join(", ", Device.Notifications.Select(n => n.Title)));
        Watch("fade", () => SceneFadeTransition.Fading, () => "to " + Scenes.MainMenu);
        Watch("main menu awake", () => UnityEngine.Object.FindObjectOfType<MainMenu>() != null, () => SceneManager.GetActiveScene().name);

        if (!Host.RunUntil(() => _pending == 0, 60f))
        {
            Console.WriteLine("The main menu did not come up.");
            return 1;
        }
        Host.Run(1f);

        Console.WriteLine("> Escape on the pack list");
        Host.Tap(KeyCode.Escape);
        Host.RunUntil(() => Host.QuitRequested, 5f);
        Console.WriteLine(Host.QuitRequested ? "> the game quit" : "> the game did not quit");
        Server.Stop();
        return Host.QuitRequested && !Host.Errors.Any() ? 0 : 1;
    }

    private static int _pending;

    /// <summary>Prints a step of the start once it has happened.</summary>
    private static void Watch(string step, Func<bool> happened, Func<string> detail)
    {
        _pending++;
        bool done = false;
        Action check = null;
        check = () =>
        {
            if (done || !happened()) return;
            done = true;
            _pending--;
            Console.WriteLine("> " + step + ": " + detail());
        };
        Host.FrameEnded += check;
    }
}
