using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the timeline segments: a coloured band between a Left and a Right slider, each bound a
/// 0..1 fraction of the clip. Selecting or moving a side tells the playback.
/// </summary>
public abstract class DoubleSlider : MonoBehaviour
{
    protected const float kColorMax = 255f;
    protected Color[] _colors;
    protected string _segmentTypeName;
    protected int _category;
    protected int _categoryAnnotated;

    private List<int> _categoryChoices = new List<int>();
    private Image _image;
    private Slider _left;
    private Slider _right;

    protected abstract void OnAwake();
    public abstract string CategoryName();
    public abstract string CategoryAnnotatedName();

    private void Awake()
    {
        _image = GetComponent<Image>();
        OnAwake();

        PhoneOrientationAndScreenFile playback = FindObjectOfType<PhoneOrientationAndScreenFile>();
        _left = transform.Find("Left").GetComponent<Slider>();
        _right = transform.Find("Right").GetComponent<Slider>();
        _left.onValueChanged.AddListener(value => playback.ClipSelected(this, true));
        _right.onValueChanged.AddListener(value => playback.ClipSelected(this, false));
        _left.GetComponent<Button>().onClick.AddListener(() => playback.ClipSelected(this, true));
        _right.GetComponent<Button>().onClick.AddListener(() => playback.ClipSelected(this, false));
        Locked = true;
        Category = 0;
    }

    /// <summary>
    /// Sets both bounds without telling the playback.
    /// </summary>
    public void SetBounds(float left, float right)
    {
        _left.SetValueWithoutNotify(left);
        _right.SetValueWithoutNotify(right);
    }

    /// <summary>
    /// A locked segment's bounds cannot be dragged; its sides can still be selected.
    /// </summary>
    public bool Locked
    {
        set
        {
            _left.interactable = !value;
            _right.interactable = !value;
        }
    }

    public string SegmentTypeName => _segmentTypeName;

    public int Category
    {
        get => _category;
        set
        {
            _category = value;
            _image.color = _colors[value];
        }
    }

    public int CategoryAnnotated
    {
        get => _categoryAnnotated;
        set => _categoryAnnotated = value;
    }

    /// <summary>
    /// Each category picked for this segment, in order.
    /// </summary>
    public List<int> CategoryChoices => _categoryChoices;

    public float ScaledLeft => _left.value;

    public float ScaledRight => _right.value;
}
