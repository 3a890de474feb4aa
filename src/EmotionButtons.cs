/*
 * Connects the Excited, Relaxed, Bored and Frustrated child buttons so each switches the active
 * emotion category. It then loads the prefab used to create emotion segments. Each child must
 * exist under exactly that name.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmotionButtons : TypeButtons
{
    protected override void OnAwake()
    {
        Transform t;

        t = transform.Find("Excited");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)EmotionChoices.Excited));

        t = transform.Find("Relaxed");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)EmotionChoices.Relaxed));

        t = transform.Find("Bored");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)EmotionChoices.Bored));

        t = transform.Find("Frustrated");
        t.GetComponent<Button>().onClick.AddListener(() => ChangeCategory((int)EmotionChoices.Frustrated));

        // Resources.Load returns null if no asset exists at this path.
        _segmentPrefab = Resources.Load<DoubleSlider>("Prefabs/Emotion Area");
    }

}
