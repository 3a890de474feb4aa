/*
 * Toggles recording of the phone's stream. Play starts both UDP listeners writing into a new
 * timestamped session folder with one shared start time; a second press or the TCP connection's
 * stop event ends it. With no listener connected it shows a message instead. Destroying the object
 * tells the listeners to stop.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Record scene: shows the phone's frames live, and the play button records them with the phone's
/// sound into a new session folder until it is pressed again or the phone sends a stop.
/// </summary>
public class PhoneOrientationAndScreenUDP : PhoneOrientationAndScreen
{
    private UdpListener[] _listeners;

    protected override void OnAwake()
    {
        // Both listeners and the TCP connection must be on this same object.
        _listeners = new UdpListener[] { GetComponent<UdpDataListener>(), GetComponent<UdpAudioListener>() };
        GetComponent<TcpConnection>().OnStopReceivedEvent += StopRecording;
        _playbackImage.sprite = _playbackImages[(int)PlaybackState.Stop];
    }

    protected override void OnPlaybackButton()
    {
        if (_playbackState == PlaybackState.Record)
        {
            StopRecording();
        }
        else if (!Array.Exists(_listeners, listener => listener.Connected))
        {
            _okMessage.Message = "No phone is connected yet.\n\nStart streaming on the phone, then press Record.";
        }
        else
        {
            // The time-of-day part uses dashes, not colons, since Windows folder names cannot hold
            // ':'.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + kRecordDir + "/" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            Directory.CreateDirectory(dir);
            // One tick value goes to both listeners, so their timestamps share an origin.
            long startTime = DateTime.Now.Ticks;
            foreach (UdpListener listener in _listeners)
            {
                listener.StartRecording(startTime, dir);
            }
            Debug.Log("Recording to " + dir);
            _playbackState = PlaybackState.Record;
            _playbackImage.sprite = _playbackImages[(int)PlaybackState.Record];
        }
    }

    private void StopRecording()
    {
        // A stop from the phone while not recording does nothing.
        if (_playbackState != PlaybackState.Record)
        {
            return;
        }
        foreach (UdpListener listener in _listeners)
        {
            listener.StopRecording();
        }
        Debug.Log("Recording stopped");
        _playbackState = PlaybackState.Stop;
        _playbackImage.sprite = _playbackImages[(int)PlaybackState.Stop];
    }

    protected override void OnOnDestroy()
    {
        foreach (UdpListener listener in _listeners)
        {
            listener.Stop = true;
        }
    }
}
