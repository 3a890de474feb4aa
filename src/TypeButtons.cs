using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the panels that edit one type of segment. The panel shows only while a segment is
/// edited; its Done button stores the segment.
/// </summary>
public abstract class TypeButtons : MonoBehaviour
{
    protected DoubleSlider _segmentPrefab;

    private List<DoubleSlider> _segments = new List<DoubleSlider>();
    private DoubleSlider _segment;
    private Transform _canvas;
    private PhoneOrientationAndScreenFile _playback;

    protected abstract void OnAwake();

    private void Awake()
    {
        _canvas = GameObject.Find("Canvas").transform;
        _playback = FindObjectOfType<PhoneOrientationAndScreenFile>();
        transform.Find("Done").GetComponent<Button>().onClick.AddListener(SaveSegment);
        OnAwake();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Stored segments, in the order they were stored or loaded.
    /// </summary>
    public List<DoubleSlider> Segments => _segments;

    /// <summary>
    /// Sets the edited segment's category and adds it to the segment's choices.
    /// </summary>
    public void ChangeCategory(int category)
    {
        _segment.Category = category;
        _segment.CategoryChoices.Add(category);
    }

    public void NewSegment()
    {
        EditSegment(CreateSegment(0f, 1f), true);
    }

    /// <summary>
    /// Shows this panel for the segment; annotating also frees its bounds and hides the mode buttons.
    /// </summary>
    public void EditSegment(DoubleSlider segment, bool annotating)
    {
        _segment = segment;
        gameObject.SetActive(true);
        _playback.CurrentSegment = segment;
        if (annotating)
        {
            segment.Locked = false;
            _playback.ShowModeButtons(false, false);
        }
    }

    public void SaveSegment()
    {
        if (!_segments.Contains(_segment))
        {
            _segments.Add(_segment);
        }
        _segment.Locked = true;
        EndEditing();
    }

    public void DeleteSegment(DoubleSlider segment)
    {
        _segments.Remove(segment);
        Destroy(segment.gameObject);
        EndEditing();
    }

    public void ClearAllSegments()
    {
        foreach (DoubleSlider segment in _segments)
        {
            Destroy(segment.gameObject);
        }
        _segments.Clear();
    }

    /// <summary>
    /// Adds a stored, locked segment. With hideCategory the category is kept only as the annotated
    /// one and the segment shows as unlabelled.
    /// </summary>
    public void LoadSegment(int category, bool hideCategory, float left, float right)
    {
        DoubleSlider segment = CreateSegment(left, right);
        segment.CategoryAnnotated = category;
        segment.Category = hideCategory ? 0 : category;
        _segments.Add(segment);
    }

    private DoubleSlider CreateSegment(float left, float right)
    {
        DoubleSlider segment = Instantiate(_segmentPrefab, _canvas);
        segment.SetBounds(left, right);
        return segment;
    }

    private void EndEditing()
    {
        gameObject.SetActive(false);
        _playback.CurrentSegment = null;
        _playback.ShowModeButtons(true, true);
    }
}
