// Stand-in for the community helper Loom: only RunAsync, which runs an action on a new background thread.
using System;
using System.Threading;

public class Loom
{
    public static Thread RunAsync(Action action)
    {
        var thread = new Thread(() => action()) { IsBackground = true };
        thread.Start();
        return thread;
    }
}
