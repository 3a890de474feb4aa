/*
 * Sets up a segment slider for the emotion track. On awake it places its RectTransform in a thin
 * horizontal band of the parent, just below the attention band, and picks the emotion color set.
 * It also turns the stored category integers into EmotionChoices names.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmotionAreaDoubleSlider : DoubleSlider
{
    protected override void OnAwake()
    {
        RectTransform rect = GetComponent<RectTransform>();

        // Places this segment six positions before the end of its parent's child list, so the
        // siblings after it draw on top of it.
        rect.SetSiblingIndex(transform.parent.childCount - 6);
        rect.localScale = Vector3.one;
        // The anchors span the full width and 26% to 28% of the parent's height. The zero
        // sizeDelta set last makes the rect fill exactly that band.
        rect.anchorMin = new Vector2(0, 0.26f);
        rect.anchorMax = new Vector2(1, 0.28f);
        rect.position = Vector3.zero;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.one;
        rect.sizeDelta = new Vector2(0, 0);

        // Five colors, one for each emotion category index; the first is grey.
        _colors = new Color[] {new Color(194 / kColorMax, 194 / kColorMax, 194 / kColorMax),
                                new Color(54 / kColorMax, 179 / kColorMax, 126 / kColorMax),
                                new Color(234 / kColorMax, 213 / kColorMax, 25 / kColorMax),
                                new Color(234 / kColorMax, 138 / kColorMax, 25 / kColorMax),
                                new Color(234 / kColorMax, 37 / kColorMax, 25 / kColorMax)};
        _segmentTypeName = "Emotion";
    }

    public override string CategoryName()
    {
        return ((EmotionChoices)_category).ToString();
    }

    public override string CategoryAnnotatedName()
    {
        return ((EmotionChoices)_categoryAnnotated).ToString();
    }
}
