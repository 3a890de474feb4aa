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
    /// <summary>
    /// Walks up from the test binaries to the first folder that holds "player", so paths work from
    /// any build output folder.
    /// </summary>
    public static readonly string RepoRoot = FindRoot();

    public PlayerProcess()
    {
        // A fresh HOME per instance keeps data saved by one run out of another.
        Home = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
    }

    public string Home { get; }

    public string Videos => Path.Combine(Home, "Videos", "Remotion Data");

    public int ExitCode { get; private set; }

    private readonly StringBuilder _output = new StringBuilder();
    private Process _process;

    public string Run(params string[] commands)
    {
        Start();
        Send(commands);
        return Finish();
    }

    public void Start()
    {
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, "player", "bin", "Debug", "net48", "Player.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["HOME"] = Home;
        // Mono then resolves paths without regard to case or separator style.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        _process = Process.Start(start);
        // The handler runs on another thread, so appends and Output share one lock. At end of
        // stream Data is null and adds an empty line.
        _process.OutputDataReceived += (sender, e) => { lock (_output) { _output.AppendLine(e.Data); } };
        _process.BeginOutputReadLine();
    }

    public void Send(params string[] commands)
    {
        foreach (string command in commands)
        {
            _process.StandardInput.WriteLine(command);
        }
        // Flushing hands the commands to the player at once, which WaitFor depends on.
        _process.StandardInput.Flush();
    }

    /// <summary>
    /// Waits until the player has printed the text.
    /// </summary>
    public void WaitFor(string text)
    {
        var clock = Stopwatch.StartNew();
        while (!Output.Contains(text))
        {
            // Fails after 30 s, showing all output so far.
            Assert.True(clock.Elapsed.TotalSeconds < 30, "the player never printed " + text + ":\n" + Output);
            System.Threading.Thread.Sleep(50);
        }
    }

    public string Output
    {
        get { lock (_output) { return _output.ToString(); } }
    }

    /// <summary>
    /// Ends the input and waits for the player to end.
    /// </summary>
    public string Finish()
    {
        // Closing input ends the commands; the player is then expected to exit by itself.
        _process.StandardInput.Close();
        Assert.True(_process.WaitForExit(120000), "the player did not end");
        // The untimed wait after the timed one also waits for redirected output to reach its end,
        // so Output holds every line before it is read.
        _process.WaitForExit();
        ExitCode = _process.ExitCode;
        _process.Dispose();
        return Output;
    }

    /// <summary>
    /// Runs the phone stand-in to its end.
    /// </summary>
    public static void Phone(params string[] args)
    {
        string exe = Path.Combine(RepoRoot, "stubs", "Phone", "bin", "Debug", "net48", "Phone.exe");
        using (Process phone = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false }))
        {
            Assert.True(phone.WaitForExit(60000), "the phone did not end");
            Assert.Equal(0, phone.ExitCode);
        }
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
            // Trimming the separator makes GetDirectoryName return the parent rather than the same
            // folder. If no ancestor holds "player", the root's parent is null and Path.Combine
            // throws.
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        }
        return dir;
    }
}
