using Xunit;

public class SmokeTests
{
    [Fact]
    public void BootsToTheMenu()
    {
        string output = Boot.Start();
        Assert.Contains("Start stage", output);
        Assert.True(Boot.Level.levelUiController.MainMenu.gameObject.activeSelf);
    }
}
