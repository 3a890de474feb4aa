using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Writes small recorded sessions, and opens scenes in this process for the rule tests.
/// </summary>
public static class Sessions
{
    /// <summary>
    /// Frame f at f/10 s, identity rotation but frame 5 turned 180 degrees about y, pressure i at
    /// i + |f - 2| / 2, a picture on every third frame and one second of sound.
    /// </summary>
    public static string Write(string folder, int frames = 10)
    {
        Directory.CreateDirectory(folder);
        var rows = Enumerable.Range(0, frames).Select(f =>
            $"{f}|{f / 10f}|{(f % 3 == 0 ? $"D:/phone/{f}.jpg" : "")}|{(f == 5 ? "0,1,0,0" : "0,0,0,1")}|" +
            string.Join(",", Enumerable.Range(0, PhoneOrientationAndScreen.kNumPressures).Select(i => i + Math.Abs(f - 2) / 2f)));
        File.WriteAllLines(folder + "/csv.txt", rows);
        for (int f = 0; f < frames; f += 3)
        {
            File.WriteAllBytes($"{folder}/{f}.jpg", Png(4, 8));
        }
        WriteWav(folder + "/audio.wav", 44100);
        return folder + "/";
    }

    public static void WriteWav(string path, int samples)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + samples * 2);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(44100);
            writer.Write(88200);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
        }
    }

    /// <summary>
    /// The header of a PNG picture of that size (enough for reading its size).
    /// </summary>
    public static byte[] Png(int width, int height) =>
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }
            .Concat(BigEndian(width)).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray();

    public static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

    public static string Temp()
    {
        string folder = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Number(float value) => value.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Opens a scene in this process and returns its component of type T.
    /// </summary>
    public static T Open<T>(string scene) where T : UnityEngine.Object
    {
        Scenes.Register();
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame();
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public static void Click(string path) => Player.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    public static object Field(object target, string name)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (field != null)
            {
                return field.GetValue(target);
            }
        }
        throw new MissingFieldException(name);
    }
}
