/*
 * Drives the main menu in a player process. It reads the data-folder message, checks that the
 * rotating phone and both 13_6 plates change within one second, enters and leaves both playback
 * scenes, then quits.
 */
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void MenuShowsDataFolderAnimatesOpensScenesAndQuits()
    {
        var player = new PlayerProcess();
        string output = player.Run(
            "wait 0.1", "show Canvas/SessionLocation", "show Rotating Phone", "show Rotating Phone/13_6", "show Pressure Phone/13_6",
            "wait 1", "show Rotating Phone", "show Rotating Phone/13_6", "show Pressure Phone/13_6",
            "click Canvas/Background/Annotate", "click Canvas/ReturnToMenu",
            "click Canvas/Background/Analyst", "click Canvas/ReturnToMenu",
            "click Canvas/Quit", "show Canvas");

        Assert.Equal("\"Session data is located at: " + player.Home + "/Videos\\Remotion Data\"", PlayerProcess.Shown(output, "text")[0]);
        string[] rotations = PlayerProcess.Shown(output, "rotation");
        // Rotations come in show order, so indexes 1 and 4 are Rotating Phone before and after the
        // one-second wait.
        Assert.NotEqual(rotations[1], rotations[4]);
        string[] colours = PlayerProcess.Shown(output, "material");
        // Materials come from the two 13_6 plates, so indexes 0 and 2, and 1 and 3, pair each
        // plate before and after the wait.
        Assert.NotEqual(colours[0], colours[2]);
        Assert.NotEqual(colours[1], colours[3]);
        Assert.Contains("scene \"Playback Annotate\" loaded", output);
        Assert.Contains("scene \"Playback Analyst\" loaded", output);
        // After Quit, Canvas no longer reports itself active and the process ends with exit code
        // 0.
        Assert.DoesNotContain("Canvas: active", output);
        Assert.Equal(0, player.ExitCode);
    }
}
