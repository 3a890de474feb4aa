/*
 * On awake, finds the emotion legend object under the scene's Canvas.
 */
using UnityEngine;

public class EmotionLegend : Legend
{
    protected override void OnAwake()
    {
        _legend = GameObject.Find("Canvas").transform.Find("Emotion Legend").gameObject;
    }

}
