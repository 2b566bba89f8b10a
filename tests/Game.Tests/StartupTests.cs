using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
    [Fact]
    public void TheBootChainReachesTheMainMenuWithThePlayersAccount()
    {
        Server.Start();
        Device.AccountName = "player@example.com";
        Device.GrantedPermissions.Add(PermissionProvider.GetAccountsPermission);
        Scenes.Register();

        SceneManager.LoadScene(Scenes.Boot);
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 30f));
        Host.Run(1f);

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Equal("player@example.com", CoreData.Instance.GetPlayerData().playerId);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnsupportedScreenShapeBlocksPlayUntilTheScreenFits()
    {
        var blockWindow = new GameObject("Block Window");
        blockWindow.SetActive(false);
        Spawn<IncorrectAspectRatio>("IncorrectAspectRatio", c => c.Set("_blockWindow", blockWindow));
        Host.Step();
        Assert.False(blockWindow.activeSelf);

        Host.ScreenWidth = 1280;
        Host.ScreenHeight = 1024;
        Host.Step();
        Assert.True(blockWindow.activeSelf);

        Host.ScreenWidth = 800;
        Host.ScreenHeight = 1280;
        Host.Step();
        Assert.True(blockWindow.activeSelf);

        Host.ScreenWidth = 1920;
        Host.ScreenHeight = 1080;
        Host.Step();
        Assert.False(blockWindow.activeSelf);
    }
}
