using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs Player.exe as a user would, with HOME in a fresh folder, typing the given commands.
/// </summary>
public sealed class PlayerProcess
{
    public static readonly string RepoRoot = FindRoot();

    public PlayerProcess()
    {
        Home = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
    }

    public string Home { get; }

    public string Videos => Path.Combine(Home, "Videos", "Remotion Data");

    public int ExitCode { get; private set; }

    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, "player", "bin", "Debug", "net48", "Player.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["HOME"] = Home;
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        var output = new StringBuilder();
        using (Process process = Process.Start(start))
        {
            process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.BeginOutputReadLine();
            foreach (string command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(120000), "the player did not end");
            process.WaitForExit();
            ExitCode = process.ExitCode;
        }
        return output.ToString();
    }

    /// <summary>
    /// The values printed for a member by each "show", in order.
    /// </summary>
    public static string[] Shown(string output, string member) =>
        output.Split('\n').Where(l => l.StartsWith("    " + member + ": ")).Select(l => l.Substring(member.Length + 6).TrimEnd('\r')).ToArray();

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "player")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        }
        return dir;
    }
}
