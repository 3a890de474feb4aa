/*
 * Checks the playback rules of the annotate scene in this process. It covers which csv rows load,
 * how the timeAnnotated table is built, scrubbing and the play button, the save prompt on leaving,
 * failed saves, time formatting and picture sizes read from file headers. Load opens the scene,
 * hands it a session folder and runs one frame. Each test then drives the scene with
 * Sessions.Click, PlayerLoop frames and pointer state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules that the playback scenes rest on, run in this process through the scene's own objects.
/// </summary>
public class PlaybackRuleTests
{
    /// <summary>
    /// Runs one frame after CloseChangeFile so the test sees the scene as it stands after an
    /// update.
    /// </summary>
    private static PhoneOrientationAndScreenFileAnnotate Load(string dir)
    {
        var playback = Sessions.Open<PhoneOrientationAndScreenFileAnnotate>("Playback Annotate");
        playback.CloseChangeFile(dir);
        PlayerLoop.Frame();
        return playback;
    }

    [Fact]
    public void LoadKeepsOnlyFiveFieldRowsWith98PressuresAndReportsAnUnusableFile()
    {
        string dir = Sessions.Write(Sessions.Temp(), 3);
        string good = File.ReadAllLines(dir + "csv.txt")[1];
        string[] fields = good.Split('|');
        // Appends three rows that must be dropped. The first has two fields, the good row with an
        // extra field has six, and the last has five fields but only 97 pressures.
        File.AppendAllLines(dir + "csv.txt", new[] { "header|row", good + "|extra", string.Join("|", fields.Take(4)) + "|" + string.Join(",", Enumerable.Repeat("1", 97)) });
        var playback = Load(dir);
        // Only the three written frames remain, and the dropped rows raise no error message.
        Assert.Equal(new[] { 0f, 0.1f, 0.2f }, (float[])Sessions.Field(playback, "_timeStamps"));
        Assert.False(Player.Find("Canvas/OKMessage").activeSelf);

        string bad = Sessions.Write(Sessions.Temp(), 1);
        // Five fields and the full pressure count, but the second field is a word rather than a
        // number. This makes the load fail and show the OK message.
        File.WriteAllText(bad + "csv.txt", "0|zero|||" + string.Join(",", Enumerable.Repeat("1", PhoneOrientationAndScreen.kNumPressures)));
        playback.CloseChangeFile(bad);
        Assert.True(Player.Find("Canvas/OKMessage").activeSelf);
        Assert.Equal("Failed to load playback...", Player.Find("Canvas/OKMessage/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void TimestampTableKeepsTheTrimLetsLaterSegmentsWinAndZeroesBySessionMinimum()
    {
        string dir = Sessions.Write(Sessions.Temp());
        // Trim is 0.25..0.75. The second emotion segment overlaps the first, and the attention
        // segment lies outside the trim.
        File.WriteAllLines(dir + "annotation.txt", new[] { "E|1|0.05,0.55", "E|4|0.35,0.45", "A|2|0.95,1", "T|0|0.25,0.75" });
        Load(dir);
        Sessions.Click("Canvas/Save");

        string[] rows = File.ReadAllLines(dir + "timeAnnotated.txt").Skip(1).ToArray();
        // The trim keeps frames 3..7; the minimum pressure lies at frame 2, outside it.
        Assert.Equal(new[] { "0.3", "0.4", "0.5", "0.6", "0.7" }, rows.Select(r => r.Split(',')[0]));
        // Where the emotion segments overlap, the later one, Frustrated, wins, and attention stays
        // Other on every row.
        Assert.Equal(new[] { "Excited,1", "Frustrated,4", "Frustrated,4", "Excited,1", "Other,0" }, rows.Select(r => string.Join(",", r.Split(',').Skip(1).Take(2))));
        Assert.All(rows, r => Assert.Equal("Other,0", string.Join(",", r.Split(',').Skip(3).Take(2))));
        // Column 19 holds the first pressure, |f - 2| / 2 for f = 3..7, so frame 3 gives 0.5 and
        // frame 7 gives 2.5. A minimum taken only inside the trim would have made frame 3 zero.
        Assert.Equal(new[] { "0.5", "1", "1.5", "2", "2.5" }, rows.Select(r => r.Split(',')[19]));
        // Saving writes the annotation lines back as they were read, trim included.
        Assert.Equal(new[] { "E|1|0.05,0.55", "E|4|0.35,0.45", "A|2|0.95,1", "T|0|0.25,0.75" }, File.ReadAllLines(dir + "annotation.txt"));
    }

    [Fact]
    public void PlayButtonShowsPlayPauseAndStopAtTheEndWhilePointerScrubs()
    {
        Load(Sessions.Write(Sessions.Temp()));
        Image play = Player.Find("Canvas/Play").GetComponent<Image>();
        Slider time = Player.Find("Canvas/TimeVisualizer").GetComponent<Slider>();
        Text indicator = Player.Find("Canvas/TimeVisualizer/Handle Slide Area/Handle/Time_Indicator").GetComponent<Text>();

        // Holding the pointer down at x 960 scrubs the time slider. After two frames it stands at
        // 0.5, and the handle's indicator shows half a second.
        PlayerLoop.SetPointer(960, 400, true);
        PlayerLoop.Frame();
        PlayerLoop.Frame();
        Assert.Equal(0.5f, time.value, 3);
        Assert.True(indicator.enabled);
        Assert.Equal("00:00.50", indicator.text);
        // Releasing the pointer hides the indicator on the next frame.
        PlayerLoop.SetPointer(960, 900, false);
        PlayerLoop.Frame();
        Assert.False(indicator.enabled);

        // Each click switches the play icon, and after the third click playback runs on its own.
        Sessions.Click("Canvas/Play");
        Assert.Equal("Play Triangle", play.sprite.name);
        Sessions.Click("Canvas/Play");
        Assert.Equal("Pause Rectangles", play.sprite.name);
        Sessions.Click("Canvas/Play");
        Assert.Equal("Play Triangle", play.sprite.name);
        // Frames are stepped for at most three seconds of game time until playback reaches the
        // end. There it shows the stop icon and rewinds the slider to 0.
        float end = Time.time + 3f;
        while (play.sprite.name != "Stop Square" && Time.time < end)
        {
            PlayerLoop.Frame();
        }
        Assert.Equal("Stop Square", play.sprite.name);
        Assert.Equal(0f, time.value);
    }

    [Fact]
    public void UnsavedChangesAskBeforeLeavingAndOnlyYesSaves()
    {
        string dir = Sessions.Write(Sessions.Temp());
        File.WriteAllLines(dir + "annotation.txt", new[] { "T|0|0,1" });
        Load(dir);
        Sessions.Click("Canvas/Annotation Buttons/Mode Buttons/New Emotion");
        Sessions.Click("Canvas/Annotation Buttons/Emotion Buttons/Done");
        // The New Emotion and Done clicks left an unsaved segment, so Load asks first. No skips
        // the save but still opens file selection.
        Sessions.Click("Canvas/Load");
        Assert.True(Player.Find("Canvas/YesNoMessage").activeSelf);
        Sessions.Click("Canvas/YesNoMessage/No");
        Assert.Equal(new[] { "T|0|0,1" }, File.ReadAllLines(dir + "annotation.txt"));
        Assert.True(Player.Find("Canvas/FileSelection").activeSelf);
        Sessions.Click("Canvas/FileSelection/Cancel");

        Sessions.Click("Canvas/Annotation Buttons/Mode Buttons/New Attention");
        Sessions.Click("Canvas/Annotation Buttons/Attention Buttons/Done");
        Sessions.Click("Canvas/ReturnToMenu");
        // Yes saves both new segments, each category 0 over 0..1, in E, A, T order, and the next
        // frame brings up the main menu.
        Sessions.Click("Canvas/YesNoMessage/Yes");
        PlayerLoop.Frame();
        Assert.Equal(new[] { "E|0|0,1", "A|0|0,1", "T|0|0,1" }, File.ReadAllLines(dir + "annotation.txt"));
        Assert.Equal("Main Menu", PlayerLoop.SceneName);
    }

    [Fact]
    public void FailedSaveIsReportedAndStillAsksBeforeLeaving()
    {
        string dir = Sessions.Write(Sessions.Temp());
        // A directory in place of annotation.txt makes the save fail.
        Directory.CreateDirectory(dir + "annotation.txt");
        Load(dir);
        Sessions.Click("Canvas/Annotation Buttons/Mode Buttons/New Emotion");
        Sessions.Click("Canvas/Annotation Buttons/Emotion Buttons/Done");
        Sessions.Click("Canvas/Save");
        Assert.Equal("Failed to save annotation file", Player.Find("Canvas/OKMessage/Text").GetComponent<Text>().text);
        // The failed save leaves the changes unsaved, so leaving still asks.
        Sessions.Click("Canvas/ReturnToMenu");
        Assert.True(Player.Find("Canvas/YesNoMessage").activeSelf);
    }

    [Fact]
    public void SecondsAreFormattedWithHoursOnlyWhenThereAreAny()
    {
        var playback = Sessions.Open<PhoneOrientationAndScreenFileAnnotate>("Playback Annotate");
        // This is a private instance method of the base class, so it is reached through
        // reflection.
        MethodInfo format = typeof(PhoneOrientationAndScreenFile).GetMethod("SecondsToFormattedString", BindingFlags.Instance | BindingFlags.NonPublic);
        // 3725.5 seconds is 1 h 2 min 5.5 s. 65.25 seconds is 1 min 5.25 s and so gets no hour
        // field.
        Assert.Equal("01:02:05.50", format.Invoke(playback, new object[] { 3725.5f }));
        Assert.Equal("01:05.25", format.Invoke(playback, new object[] { 65.25f }));
    }

    [Fact]
    public void ImageHeaderReadsPngAndJpegSizesAndRefusesOtherFiles()
    {
        string dir = Sessions.Temp();
        File.WriteAllBytes(dir + "/a.png", Sessions.Png(640, 480));
        // Hand-built JPEG bytes; the test expects 800 by 480 from them.
        byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 6, (byte)'J', (byte)'F', 0, 0, 0xFF, 0xC0, 0, 17, 8, 0x01, 0xE0, 0x03, 0x20, 3 };
        File.WriteAllBytes(dir + "/b.jpg", jpeg);
        File.WriteAllText(dir + "/c.txt", "not a picture");

        Vector2Int png = ImageHeader.GetDimensions(dir + "/a.png");
        Vector2Int jpg = ImageHeader.GetDimensions(dir + "/b.jpg");
        Assert.Equal((640, 480), (png.x, png.y));
        Assert.Equal((800, 480), (jpg.x, jpg.y));
        // A file that is neither PNG nor JPEG throws InvalidDataException.
        Assert.Throws<InvalidDataException>(() => ImageHeader.GetDimensions(dir + "/c.txt"));
    }
}
