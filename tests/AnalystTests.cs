/*
 * Checks the analyst side of playback. One test drives a separate player process through scripted
 * clicks and reads the answers file it saves. The other two open the Playback Analyst scene in
 * this process through Sessions and inspect its DoubleSlider segments and its prompt on leaving.
 * All three start from a session folder written by Sessions, with the same annotation lines put
 * into annotation.txt.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AnalystTests
{
    /// <summary>
    /// Each line is kind|category|left,right: two emotion segments, one attention segment, and a
    /// trim over the whole clip that the analyst scene turns into no segment.
    /// </summary>
    private static readonly string[] kAnnotation = { "E|1|0.1,0.4", "E|4|0.5,0.9", "A|2|0.2,0.7", "T|0|0,1" };

    [Fact]
    public void AnalystLabelsHiddenSegmentsAndSavesTheAnswers()
    {
        var player = new PlayerProcess();
        string dir = Sessions.Write(Path.Combine(player.Videos, "2026-03-02_10-30-00"));
        File.WriteAllLines(dir + "annotation.txt", kAnnotation);
        string output = player.Run(
            "click Canvas/Background/Analyst", "wait 0.1", "show Canvas/OKMessage/Text", "click Canvas/OKMessage/OK",
            "click Canvas/Load", "click Canvas/FileSelection/Open", "wait 0.1", "show Rotating Phone/Screen",
            "click Canvas/Emotion Area(Clone)[0]/Left", "click Canvas/Annotation Buttons/Emotion Buttons/Bored",
            "click Canvas/Annotation Buttons/Emotion Buttons/Excited", "click Canvas/Attention Area(Clone)/Left",
            "click Canvas/Annotation Buttons/Attention Buttons/Half", "click Canvas/Attention Area(Clone)/Right", "click Canvas/Save");

        // The first shown text is the instruction message that the Analyst button opens with,
        // before OK dismisses it.
        Assert.StartsWith("\"Press the Folder button", PlayerProcess.Shown(output, "text")[0]);
        Assert.Equal("(0, 0, 0)", PlayerProcess.Shown(output, "localScale").Last());
        string[] files = Directory.GetFiles(Path.Combine(player.Home, "Remotion Data", "Analysis Answers"));
        // Exactly one answers file is saved, named by day, three-letter month, year and time,
        // followed by _analyst.
        Assert.Matches(@"/\d\d-\w{3}-\d{4}_\d\d-\d\d-\d\d_analyst\.txt$", Assert.Single(files));
        // The session row follows the header. The first emotion segment lists its two choices in
        // click order (Bored as 3, then Excited as 1), and the last choice is its final one. The
        // untouched second segment falls back to Other, with no choices and an empty tail. The
        // trim line gets no row.
        Assert.Equal(new[]
        {
            "Data Type,Actual Value Human Readable,Actual Value Machine Readable,Analyst Final Choice Human Readable, Analyst Final Choice Machine Readable,Segment Left,Segment Right,Num Choices, Choice 1 and onwards...",
            "2026-03-02_10-30-00",
            "E,Excited,1,Excited,1,0.1,0.4,2,3,1",
            "E,Frustrated,4,Other,0,0.5,0.9,0,",
            "A,Half,2,Half,2,0.2,0.7,1,2",
        }, File.ReadAllLines(files[0]));
    }

    [Fact]
    public void LoadingHidesEachCategoryAndIgnoresTheTrim()
    {
        string dir = Sessions.Write(Sessions.Temp());
        File.WriteAllLines(dir + "annotation.txt", kAnnotation);
        Sessions.Open<PhoneOrientationAndScreenFileAnalyst>("Playback Analyst").CloseChangeFile(dir);

        DoubleSlider[] segments = Object.FindObjectsOfType<DoubleSlider>();
        Assert.Equal(new[] { "Emotion", "Emotion", "Attention" }, segments.Select(s => s.SegmentTypeName));
        // Loading hides every annotated category: Category starts at 0, while CategoryAnnotated
        // keeps the number read from the file.
        Assert.All(segments, s => Assert.Equal(0, s.Category));
        Assert.Equal(new[] { 1, 4, 2 }, segments.Select(s => s.CategoryAnnotated));
        Assert.Equal(new[] { "Excited", "Frustrated", "Half" }, segments.Select(s => s.CategoryAnnotatedName()));
    }

    [Fact]
    public void SelectingAnotherLeftStoresThePreviousSegmentOnlyWhenItHasACategory()
    {
        string dir = Sessions.Write(Sessions.Temp());
        File.WriteAllLines(dir + "annotation.txt", kAnnotation);
        Sessions.Open<PhoneOrientationAndScreenFileAnalyst>("Playback Analyst").CloseChangeFile(dir);
        GameObject attentionButtons = Player.Find("Canvas/Annotation Buttons/Attention Buttons");

        // Selecting a segment's Left handle shows the button group for its kind, and selecting one
        // of another kind hides that group again.
        Sessions.Click("Canvas/Attention Area(Clone)/Left");
        Assert.True(attentionButtons.activeSelf);
        Sessions.Click("Canvas/Emotion Area(Clone)[0]/Left");
        Assert.False(attentionButtons.activeSelf);
        // No category was picked for the first segment, so leaving asks nothing.
        Sessions.Click("Canvas/ReturnToMenu");
        Assert.False(Player.Find("Canvas/YesNoMessage").activeSelf);

        Sessions.Open<PhoneOrientationAndScreenFileAnalyst>("Playback Analyst").CloseChangeFile(dir);
        Sessions.Click("Canvas/Emotion Area(Clone)[0]/Left");
        Sessions.Click("Canvas/Annotation Buttons/Emotion Buttons/Relaxed");
        // Selecting the next emotion segment stores Relaxed on the first one, so leaving now asks
        // to save.
        Sessions.Click("Canvas/Emotion Area(Clone)[1]/Left");
        Sessions.Click("Canvas/ReturnToMenu");
        Assert.True(Player.Find("Canvas/YesNoMessage").activeSelf);
    }
}
