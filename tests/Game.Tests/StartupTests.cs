using StandIn;
using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
    [Fact]
    public void UnsupportedScreenShapeBlocksPlayUntilTheScreenFits()
    {
        var blockWindow = new GameObject("Block Window");
        blockWindow.SetActive(false);
        Spawn<IncorrectAspectRatio>("IncorrectAspectRatio", c => Set(c, "_blockWindow", blockWindow));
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
