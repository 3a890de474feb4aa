using UnityEngine;
using System.Net.Sockets;

public class TcpConnection : MonoBehaviour
{
    // ########################################################################################
    // # networking
    // ########################################################################################

    public delegate void OnStopReceived();
    /// <summary>
    /// Subscribers are told when a stop is received. This class only declares the event.
    /// </summary>
    public event OnStopReceived OnStopReceivedEvent;
}
