/// <summary>
/// State of the play button; the value indexes its sprite array (Stop, Play, Pause, Record).
/// </summary>
public enum PlaybackState
{
    Stop, Play, Pause, Record
}
