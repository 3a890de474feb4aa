/*
 * Accepts TCP connections on port 8012 on all interfaces and turns a "stop" line from the
 * connected client into an event on Unity's main thread. The Listen loop runs through
 * Loom.RunAsync and only sets a volatile flag. Update polls the flag and clears it before raising
 * the event, so handlers never run on the network thread.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class TcpConnection : MonoBehaviour
{
    // ########################################################################################
    // # networking
    // ########################################################################################

    private const int kPort = 8012;
    private TcpListener _listener;
    private volatile bool _stopReceived;

    public delegate void OnStopReceived();
    /// <summary>
    /// Subscribers are told, on the main thread, when the phone sends a "stop" line.
    /// </summary>
    public event OnStopReceived OnStopReceivedEvent;

    void Start()
    {
        _listener = new TcpListener(IPAddress.Any, kPort);
        _listener.Start();
        Loom.RunAsync(Listen);
    }

    void Update()
    {
        if (_stopReceived)
        {
            // The flag is cleared before invoking, so a stop arriving during the handlers fires
            // again next frame. Several stop lines between two frames produce one event.
            _stopReceived = false;
            OnStopReceivedEvent?.Invoke();
        }
    }

    void OnDestroy()
    {
        _listener?.Stop();
    }

    // One phone at a time; ends when the listener is stopped.
    private void Listen()
    {
        try
        {
            while (true)
            {
                // Accepting blocks until a client connects. The next client is accepted only after
                // this one closes its stream and ReadLine returns null.
                using (TcpClient client = _listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Trim accepts "stop" with surrounding spaces or a trailing carriage
                        // return. Every other line is ignored.
                        if (line.Trim() == "stop")
                        {
                            _stopReceived = true;
                        }
                    }
                }
            }
        }
        catch (SocketException)
        {
        }
        catch (System.ObjectDisposedException)
        {
        }
    }
}
