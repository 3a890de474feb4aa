using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class RecordTests : IDisposable
{
    /// <summary>
    /// Formatted with the current culture, like the pressures the player writes.
    /// </summary>
    private static readonly string kPressures = string.Join(",", Enumerable.Range(0, PhoneOrientationAndScreen.kNumPressures).Select(i => Sessions.Number(i / 4f)));

    [Fact]
    public void PhoneSessionIsRecordedStoppedByThePhoneAndOpensForAnnotation()
    {
        string phone = Sessions.Temp();
        // Extra bytes after the header make this picture much larger than the header alone; the
        // saved copy must still match byte for byte.
        File.WriteAllBytes(phone + "/a.png", Sessions.Png(60, 120).Concat(Enumerable.Range(0, 9000).Select(i => (byte)i)).ToArray());
        File.WriteAllBytes(phone + "/b.png", Sessions.Png(120, 60));
        // Each line is quaternion|pressures|orientation code|picture name.
        File.WriteAllLines(phone + "/frames.txt", new[] { $"0.5,0.25,-0.5,0.75|{kPressures}|1|a.png", $"0,0,0,1|{kPressures}|2|", $"0,1,0,0|{kPressures}|2|b.png" });
        File.WriteAllLines(phone + "/hello.txt", new[] { $"0,0,0,1|{kPressures}|1|" });
        Sessions.WriteWav(phone + "/a.wav", 4410);
        var player = new PlayerProcess();
        player.Start();

        player.Send("click Canvas/Background/Record", "click Canvas/Play", "show Canvas/OKMessage/Text");
        // Play before any phone has connected only shows this message.
        player.WaitFor("No phone is connected yet.");
        // One frame from the phone connects it before recording starts.
        PlayerProcess.Phone("frames", phone + "/hello.txt");
        player.Send("wait 0.2", "click Canvas/Play", "show Canvas/Play");
        player.WaitFor("sprite: Rec Circle");
        Parallel.Invoke(() => PlayerProcess.Phone("frames", phone + "/frames.txt"), () => PlayerProcess.Phone("audio", phone + "/a.wav"));
        player.Send("wait 0.5");
        PlayerProcess.Phone("stop");
        player.Send("wait 0.5", "show Canvas/Play");
        player.WaitFor("sprite: Stop Square");
        // Records again without sending anything, then opens a session in the annotate scene; the
        // closing show must find the message inactive.
        player.Send("click Canvas/ReturnToMenu", "click Canvas/Background/Record", "wait 0.3", "click Canvas/ReturnToMenu",
            "click Canvas/Background/Annotate", "click Canvas/Load", "click Canvas/FileSelection/Open", "wait 0.2", "show Canvas/OKMessage");
        string output = player.Finish();

        Assert.DoesNotContain("SocketException", output);
        Assert.Contains("UDP Data Connected!", output);
        Assert.Contains("Canvas/OKMessage: active False", output);
        Assert.DoesNotContain("Failed to load playback", output);
        string dir = Assert.Single(Directory.GetDirectories(player.Videos));
        // The folder is named by a time stamp to the second.
        Assert.Matches(@"/\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d$", dir);
        string[][] rows = File.ReadAllLines(dir + "/csv.txt").Select(r => r.Split('|')).ToArray();
        Assert.Equal(new[] { "0", "1", "2" }, rows.Select(r => r[0]));
        float[] seconds = rows.Select(r => float.Parse(r[1])).ToArray();
        Assert.True(seconds[0] >= 0 && seconds[0] < seconds[1] && seconds[1] < seconds[2]);
        // Pictures are saved as row index plus ".jpg" whatever their content; the frame without
        // one gets an empty path.
        Assert.Equal(new[] { dir + "/0.jpg", "", dir + "/2.jpg" }, rows.Select(r => r[2]));
        Assert.Equal(new[] { "0.5,0.25,-0.5,0.75", "0,0,0,1", "0,1,0,0" }, rows.Select(r => r[3]));
        Assert.All(rows, r => Assert.Equal(kPressures, r[4]));
        Assert.Equal(File.ReadAllBytes(phone + "/a.png"), File.ReadAllBytes(dir + "/0.jpg"));
        Assert.Equal(File.ReadAllBytes(phone + "/b.png"), File.ReadAllBytes(dir + "/2.jpg"));
        Assert.Equal(File.ReadAllBytes(phone + "/a.wav"), File.ReadAllBytes(dir + "/audio.wav"));
    }

    /// <summary>
    /// Each float's bytes reversed, which is big-endian on a little-endian host.
    /// </summary>
    private static byte[] Floats(params float[] values) => values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();

    /// <summary>
    /// Id, total and index as 4-byte big-endian ints, then each field as its 4-byte big-endian
    /// length and its bytes; a 10-byte field becomes 00 00 00 0A and the 10 bytes.
    /// </summary>
    private static byte[] Fragment(int id, int total, int index, params byte[][] fields) =>
        new[] { id, total, index }.SelectMany(Sessions.BigEndian).Concat(fields.SelectMany(f => Sessions.BigEndian(f.Length).Concat(f))).ToArray();

    /// <summary>
    /// Opens the record scene here, records into a fresh folder, sends the datagrams to its data
    /// listener and returns the rows it saved.
    /// </summary>
    private static string[] Receive(out string dir, params byte[][] datagrams)
    {
        Sessions.Open<PhoneOrientationAndScreenUDP>("Record UDP");
        PlayerLoop.Frame();
        dir = Sessions.Temp();
        UnityEngine.Object.FindObjectOfType<UdpDataListener>().StartRecording(DateTime.Now.Ticks, dir);
        using (var udp = new UdpClient())
        {
            foreach (byte[] datagram in datagrams)
            {
                udp.Send(datagram, datagram.Length, "127.0.0.1", 8010);
            }
        }
        // Runs frames for one second of game time so the listener can handle the datagrams and
        // write rows; the sleep lets real time pass between frames.
        float end = Time.time + 1f;
        while (Time.time < end)
        {
            PlayerLoop.Frame();
            System.Threading.Thread.Sleep(10);
        }
        return File.ReadAllLines(dir + "/csv.txt");
    }

    [Fact]
    public void FragmentsInOrderAreAssembledFromBigEndianFields()
    {
        byte[] pressures = Floats(Enumerable.Range(0, PhoneOrientationAndScreen.kNumPressures).Select(i => i / 4f).ToArray());
        byte[] picture = Sessions.Png(120, 60);
        // Dataset 258 comes in three fragments whose fields join in index order: orientation
        // 0.5,-0.25 then 0.125,0.75; pressures split after 200 bytes; orientation code 2 only in
        // the last; picture split after 10 bytes.
        string[] rows = Receive(out string dir,
            Fragment(258, 3, 0, Floats(0.5f, -0.25f), pressures.Take(200).ToArray(), new byte[0], picture.Take(10).ToArray()),
            Fragment(258, 3, 1, Floats(0.125f, 0.75f), pressures.Skip(200).ToArray(), new byte[0], new byte[0]),
            Fragment(258, 3, 2, new byte[0], new byte[0], Sessions.BigEndian(2), picture.Skip(10).ToArray()));

        string[] row = Assert.Single(rows).Split('|');
        Assert.Equal(new[] { "0", dir + "/0.jpg", "0.5,-0.25,0.125,0.75", kPressures }, new[] { row[0], row[2], row[3], row[4] });
        Assert.Equal(picture, File.ReadAllBytes(dir + "/0.jpg"));
        // Orientation 2 is landscape: the screen lies on its side.
        Assert.Equal(new Vector3(1.79f, 0.559f, 1f), GameObject.Find("Rotating Phone/Screen").transform.localScale);
    }

    [Fact]
    public void BrokenDatasetsAreDroppedAndTheNextOneStillArrives()
    {
        byte[] pressures = Floats(new float[PhoneOrientationAndScreen.kNumPressures]);
        byte[] Whole(float w) => Fragment(0, 1, 0, Floats(0, 0, 0, w), pressures, Sessions.BigEndian(1), new byte[0]);
        byte[] Part(int id, int index, float w) => Fragment(id, 3, index, Floats(w), pressures, Sessions.BigEndian(1), new byte[0]);
        // Only dataset 5 is whole: 1 lacks index 1, 2 repeats index 1, the last fragment of 3 has
        // three fields, and 4 is cut to 300 bytes.
        string[] rows = Receive(out _,
            Part(1, 0, 1), Part(1, 2, 1),
            Part(2, 0, 2), Part(2, 1, 2), Part(2, 1, 2), Part(2, 2, 2),
            Fragment(3, 2, 0, Floats(3), pressures, Sessions.BigEndian(1), new byte[0]), Fragment(3, 2, 1, Floats(3), pressures, Sessions.BigEndian(1)),
            Whole(4).Take(300).ToArray(),
            Whole(5));

        Assert.Equal("0,0,0,5", Assert.Single(rows).Split('|')[3]);
    }

    /// <summary>
    /// xUnit makes a new instance per test and disposes it after, so each test starts with no scene
    /// loaded.
    /// </summary>
    public void Dispose() => PlayerLoop.UnloadScene();
}
