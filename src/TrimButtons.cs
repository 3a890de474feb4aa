using UnityEngine;

/// <summary>
/// Edits the one trim segment of a session.
/// </summary>
public class TrimButtons : TypeButtons
{
    protected override void OnAwake()
    {
        _segmentPrefab = Resources.Load<DoubleSlider>("Prefabs/Trim Area");
    }

    /// <summary>
    /// Edits the trim segment, making one over the whole clip if there is none.
    /// </summary>
    public void CreateOneSegment()
    {
        if (Segments.Count > 0)
        {
            EditSegment(Segments[0], true);
        }
        else
        {
            NewSegment();
        }
    }
}
