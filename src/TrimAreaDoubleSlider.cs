using UnityEngine;

/// <summary>
/// Timeline segment that marks the part of the session to keep, in the band below emotion.
/// </summary>
public class TrimAreaDoubleSlider : DoubleSlider
{
    protected override void OnAwake()
    {
        RectTransform rect = GetComponent<RectTransform>();

        rect.SetSiblingIndex(transform.parent.childCount - 6);
        rect.localScale = Vector3.one;
        rect.anchorMin = new Vector2(0, 0.19f);
        rect.anchorMax = new Vector2(1, 0.21f);
        rect.position = Vector3.zero;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.one;
        rect.sizeDelta = new Vector2(0, 0);

        // The trim segment has no categories, so one colour.
        _colors = new Color[] { new Color(120 / kColorMax, 120 / kColorMax, 120 / kColorMax) };
        _segmentTypeName = "Trim";
    }

    public override string CategoryName()
    {
        return _segmentTypeName;
    }

    public override string CategoryAnnotatedName()
    {
        return _segmentTypeName;
    }
}
