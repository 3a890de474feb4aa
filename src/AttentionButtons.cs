/*
 * Connects the None, Half and Full child buttons so each switches the active attention category.
 * It then loads the prefab used to create attention segments.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttentionButtons : TypeButtons
{
    protected override void OnAwake()
    {
        Transform t;

        t = transform.Find("None");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)AttentionChoices.None));

        t = transform.Find("Half");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)AttentionChoices.Half));

        t = transform.Find("Full");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)AttentionChoices.Full));

        // Resources.Load returns null if no asset exists at this path.
        _segmentPrefab = Resources.Load<DoubleSlider>("Prefabs/Attention Area");
    }

}
