using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

public class ToolTests
{
    private static string Answers(PlayerProcess player) => Path.Combine(player.Home, "Remotion Data", "AnalystAnswers");

    /// <summary>
    /// Skips Time and the four emotion and attention columns; a trailing comma is dropped first.
    /// </summary>
    private static float[] Numbers(string row) => row.TrimEnd(',').Split(',').Skip(5).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// A session as the annotate scene leaves it, kept from tStart to tEnd, under the tools' data folder.
    /// </summary>
    private static string Session(PlayerProcess player, string name, string start, string end, string participant)
    {
        string dir = Sessions.Write(Path.Combine(player.Home, "Remotion Data", name));
        // The emotion (0.15–0.45) and attention (0.35–0.65) spans both cover 0.42 s, giving
        // "Relaxed,2,Full,3".
        File.WriteAllLines(dir + "annotation.txt", new[] { "E|2|0.15,0.45", "A|3|0.35,0.65", "T|0|0,1" });
        // Rows between the start and end times are kept.
        File.WriteAllLines(dir + "timeAnnotated.txt", new[] { "Time", start + ",x", end + ",x" });
        if (participant != null)
        {
            File.WriteAllText(dir + "PTNum.txt", participant + "\n");
        }
        return dir;
    }

    [Fact]
    public void AnalystAnswersAreScoredPerReviewerAndOverall()
    {
        var player = new PlayerProcess();
        Directory.CreateDirectory(Path.Combine(Answers(player), "r0"));
        Directory.CreateDirectory(Path.Combine(Answers(player), "r1"));
        File.WriteAllLines(Path.Combine(Answers(player), "r0", "a.txt"), new[] { "sessA", "E|1|1", "E|2|3", "A|3|3", "A|1|0" });
        File.WriteAllLines(Path.Combine(Answers(player), "r0", "b.txt"), new[] { "sessB", "E|4|4", "A|2|3" });
        File.WriteAllLines(Path.Combine(Answers(player), "r1", "a.txt"), new[] { "sessA", "E|1|2", "A|3|3" });
        // GetDirectories order is not fixed, and analysts are numbered in that order.
        bool r0First = Directory.GetDirectories(Answers(player))[0].EndsWith("r0");
        string output = player.Run("scene Compile Analyst Answers");

        // Entries ending in 0 are not counted. r0: emotion 1|1, 2|3, 4|4 gives 2/3; attention 3|3
        // right, 1|0 left out, 2|3 wrong gives 0.5. r1 scores 0 and 1.
        string[] r0 = { "Total Emotion Accuracy: " + Sessions.Number(2f / 3), "Total Attention Accuracy: 0.5" };
        string[] r1 = { "Total Emotion Accuracy: 0", "Total Attention Accuracy: 1" };
        string[][] order = r0First ? new[] { r0, r1 } : new[] { r1, r0 };
        // The overall totals pool every counted entry rather than averaging analysts: emotion 2
        // right of 4 gives 0.5, attention 2 of 3 gives 2/3.
        string[] expected = order.SelectMany((lines, i) => lines.Select(l => $"Analyst {i} {l}"))
            .Concat(new[] { "All Analyst Total Emotion Accuracy: 0.5", "All Analyst Total Attention Accuracy: " + Sessions.Number(2f / 3) }).ToArray();
        Assert.Equal(expected, File.ReadAllLines(Path.Combine(Answers(player), "AnalystAccuracy.txt")));
        Assert.Contains(expected.Last(), output);
    }

    [Fact]
    public void LaterAnswerFileForTheSameSessionReplacesTheEarlierAndReferenceZeroIsLeftOut()
    {
        var player = new PlayerProcess();
        string reviewer = Path.Combine(Answers(player), "r0");
        Directory.CreateDirectory(reviewer);
        File.WriteAllLines(Path.Combine(reviewer, "first.txt"), new[] { "sessA", "E|1|1", "A|1|1" });
        File.WriteAllLines(Path.Combine(reviewer, "second.txt"), new[] { "sessA", "E|1|2", "E|3|0", "A|2|0", "A|1|1" });
        // Which file counts as later follows GetFiles order. With second later, E|1|2 is wrong and
        // E|3|0 left out, giving 0; attention is 1 either way.
        bool secondIsLater = Directory.GetFiles(reviewer)[1].EndsWith("second.txt");
        player.Run("scene Compile Analyst Answers");

        string[] lines = File.ReadAllLines(Path.Combine(Answers(player), "AnalystAccuracy.txt"));
        Assert.Equal("Analyst 0 Total Emotion Accuracy: " + (secondIsLater ? "0" : "1"), lines[0]);
        Assert.Equal("Analyst 0 Total Attention Accuracy: 1", lines[1]);
    }

    [Fact]
    public void SessionTableIsInterpolatedIn10msStepsAndMerged()
    {
        var player = new PlayerProcess();
        Directory.CreateDirectory(Path.Combine(player.Home, "Remotion Data", "Combined"));
        string dir = Session(player, "s1", "0.4", "0.5", "7,Shop");
        player.Run("scene Compile Data Interpolated", "wait 0.2");

        string[] rows = File.ReadAllLines(dir + "timeAnnotatedV2.txt");
        Assert.StartsWith("Time,Emotion Human Readable,Emotion Machine Readable,Attention Human Readable,Attention Machine Readable,Quaternion X,", rows[0]);
        float[] times = rows.Skip(1).Select(r => float.Parse(r.Split(',')[0], CultureInfo.InvariantCulture)).ToArray();
        // 0.4 to 0.5 s in 0.01 s steps gives 10 rows, or 11 if float rounding lets the end itself
        // in.
        Assert.InRange(times.Length, 10, 11);
        Assert.All(times.Select((t, i) => t - 0.4f - i * 0.01f), d => Assert.InRange(d, -1e-5f, 1e-5f));
        // At 0.42 s: a fifth of the way from frame 4 (upright) to frame 5 (turned 180 degrees about y).
        Assert.StartsWith(rows[3].Split(',')[0] + ",Relaxed,2,Full,3,", rows[3]);
        float[] values = Numbers(rows[3]);
        // The expected values match a normalized linear blend: at a fifth that is (0, 0.2, 0,
        // 0.8), half-angle atan(0.25), about 28.07 degrees; at 0.41 s it is 2·atan(1/9), about
        // 12.68 degrees, so near 1539 degrees per second.
        float half = (float)Math.Atan(0.25);
        Assert.Equal(new[] { 0f, (float)Math.Sin(half), 0f, (float)Math.Cos(half), 0f, 2 * half * 180 / (float)Math.PI, 0f }, values.Take(7), new Tolerance());
        // The turn since 0.41 s, per second.
        Assert.Equal((2 * half - 2 * (float)Math.Atan(1.0 / 9)) * 180 / (float)Math.PI / 0.01f, values[12], 0);
        // Pressures less their minimum (at frame 2): 1 at frame 4, 1.5 at frame 5.
        Assert.All(values.Skip(14), p => Assert.Equal(1.1f, p, 4));

        string combined = Path.Combine(player.Home, "Remotion Data", "Combined");
        foreach (string file in new[] { "AllData.txt", "Shopping.txt", "Participant7.txt" })
        {
            // A single session makes AllData, its task's file (Shop goes to Shopping) and its
            // participant's file hold exactly its table.
            Assert.Equal(rows, File.ReadAllLines(Path.Combine(combined, file)));
        }
        // Only the header, as Shop sessions do not go to Gyro.
        Assert.Single(File.ReadAllLines(Path.Combine(combined, "Gyro.txt")));
    }

    [Fact]
    public void GyroTakesMazeAndDssButNotShopAndSessionsWithoutParticipantAreLeftOut()
    {
        var player = new PlayerProcess();
        string combined = Path.Combine(player.Home, "Remotion Data", "Combined");
        Directory.CreateDirectory(combined);
        string shop = Session(player, "shop", "0.1", "0.2", "1,Shop") + "timeAnnotatedV2.txt";
        string maze = Session(player, "maze", "0.3", "0.4", "1,Maze") + "timeAnnotatedV2.txt";
        string dss = Session(player, "dss", "0.5", "0.6", "1,DSS") + "timeAnnotatedV2.txt";
        string none = Session(player, "none", "0.7", "0.8", null) + "timeAnnotatedV2.txt";
        player.Run("scene Compile Data Interpolated", "wait 0.2");

        // Headers are dropped and rows sorted, so session order in combined files does not matter.
        string[] Rows(params string[] files) => files.SelectMany(f => File.ReadAllLines(f).Skip(1)).OrderBy(r => r).ToArray();
        // Without PTNum.txt the session still gets its table but reaches no combined file.
        Assert.NotEmpty(Rows(none));
        Assert.Equal(Rows(maze, dss), Rows(Path.Combine(combined, "Gyro.txt")));
        Assert.Equal(Rows(shop), Rows(Path.Combine(combined, "Shopping.txt")));
        Assert.Equal(Rows(shop, maze, dss), Rows(Path.Combine(combined, "AllData.txt")));
        Assert.Equal(Rows(shop, maze, dss), Rows(Path.Combine(combined, "Participant1.txt")));
    }

    private class Tolerance : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// Equal within 1e-3; the constant hash keeps hashing from separating values this tolerance
        /// calls equal.
        /// </summary>
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-3f;

        public int GetHashCode(float value) => 0;
    }
}
