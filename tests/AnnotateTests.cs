/*
 * Runs the annotate scene in a separate player process. The script creates one emotion and one
 * attention segment, sets their handles with slides, saves, then loads the same session again. The
 * test checks both written files and the segments restored by the reload.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class AnnotateTests
{
    private const string kEmotion = "click Canvas/Annotation Buttons/Emotion Buttons/";
    private const string kAttention = "click Canvas/Annotation Buttons/Attention Buttons/";

    /// <summary>
    /// Pressures less their minimum, as the session writes them: |f - 2| / 2 on every plate.
    /// </summary>
    private static string Pressures(int frame) => string.Concat(Enumerable.Repeat("," + Sessions.Number(Math.Abs(frame - 2) / 2f), PhoneOrientationAndScreen.kNumPressures));

    [Fact]
    public void AnnotatorMarksSegmentsSavesBothFilesAndGetsThemBack()
    {
        var player = new PlayerProcess();
        string dir = Sessions.Write(Path.Combine(player.Videos, "2026-03-01_09-00-00"));
        string output = player.Run(
            "click Canvas/Background/Annotate", "click Canvas/Load", "click Canvas/FileSelection/Open", "wait 0.1",
            "click Canvas/Annotation Buttons/Mode Buttons/New Emotion", kEmotion + "Excited",
            "slide Canvas/Emotion Area(Clone)/Left 0.25", "slide Canvas/Emotion Area(Clone)/Right 0.55", kEmotion + "Done",
            "click Canvas/Annotation Buttons/Mode Buttons/New Attention", kAttention + "Half", kAttention + "Full",
            "slide Canvas/Attention Area(Clone)/Left 0.05", "slide Canvas/Attention Area(Clone)/Right 0.35", kAttention + "Done",
            "click Canvas/Save", "click Canvas/Load", "click Canvas/FileSelection/Open", "wait 0.1",
            "show Canvas/Emotion Area(Clone)", "show Canvas/Attention Area(Clone)");

        // Pressing Full after Half leaves Full, category 3, on the attention segment. The
        // untouched trim is written last as 0..1.
        Assert.Equal(new[] { "E|1|0.25,0.55", "A|3|0.05,0.35", "T|0|0,1" }, File.ReadAllLines(dir + "annotation.txt"));
        string[] rows = File.ReadAllLines(dir + "timeAnnotated.txt");
        Assert.StartsWith("Time,Emotion Human Readable,Emotion Machine Readable,Attention Human Readable,Attention Machine Readable,Quaternion X,", rows[0]);
        Assert.EndsWith(",Pressure 13-5,Pressure 13-6,", rows[0]);
        // The trim spans the clip, whose last frame is left out; emotion covers frames 3..6, attention 1..4.
        Assert.Equal(10, rows.Length);
        for (int f = 0; f < 9; f++)
        {
            string labels = (f >= 3 && f <= 6 ? "Excited,1," : "Other,0,") + (f >= 1 && f <= 4 ? "Full,3," : "Other,0,");
            // Only frame 5 of the written session carries a turned first rotation, a half turn
            // about Y.
            string rotation = f == 5 ? "0,1,0,0,0,180,0," : "0,0,0,1,0,0,0,";
            // Each row is the time, the two label pairs, two groups of quaternion and Euler
            // angles, then the pressures. For frame 5 every pressure is |5 - 2| / 2 = 1.5.
            Assert.Equal(Sessions.Number(f / 10f) + "," + labels + rotation + "0,0,0,1,0,0,0" + Pressures(f), rows[f + 1]);
        }
        // Saving before the second Load means no unsaved-changes prompt appears.
        Assert.DoesNotContain("Do you want to save", output);
        // The reloaded areas show the slid handle positions and the chosen categories.
        Assert.Equal(new[] { "0.25", "0.05" }, PlayerProcess.Shown(output, "ScaledLeft"));
        Assert.Equal(new[] { "0.55", "0.35" }, PlayerProcess.Shown(output, "ScaledRight"));
        Assert.Equal(new[] { "1", "3" }, PlayerProcess.Shown(output, "Category"));
    }
}
