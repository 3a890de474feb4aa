/*
 * Sets up a segment slider for the attention track. On awake it places its RectTransform in a thin
 * horizontal band of the parent and picks the attention color set. It also turns the stored
 * category integers into AttentionChoices names.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttentionAreaDoubleSlider : DoubleSlider
{
    protected override void OnAwake()
    {
        RectTransform rect = GetComponent<RectTransform>();

        // Places this segment six positions before the end of its parent's child list, so the
        // siblings after it draw on top of it.
        rect.SetSiblingIndex(transform.parent.childCount - 6);
        rect.localScale = Vector3.one;
        // The anchors span the full width and 33% to 35% of the parent's height. The zero
        // sizeDelta set last makes the rect fill exactly that band.
        rect.anchorMin = new Vector2(0, 0.33f);
        rect.anchorMax = new Vector2(1, 0.35f);
        rect.position = Vector3.zero;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.one;
        rect.sizeDelta = new Vector2(0, 0);

        // Four colors, one for each attention category index; the first is grey.
        _colors = new Color[] {new Color(194 / kColorMax, 194 / kColorMax, 194 / kColorMax),
                                new Color(169 / kColorMax, 206 / kColorMax, 243 / kColorMax),
                                new Color(66 / kColorMax, 133 / kColorMax, 202 / kColorMax),
                                new Color(2 / kColorMax, 52 / kColorMax, 103 / kColorMax)};
        _segmentTypeName = "Attention";
    }

    public override string CategoryName()
    {
        return ((AttentionChoices)_category).ToString();
    }
    public override string CategoryAnnotatedName()
    {
        return ((AttentionChoices)_categoryAnnotated).ToString();
    }
}
