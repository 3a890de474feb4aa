/*
 * On awake, finds the attention legend object under the scene's Canvas.
 */
using UnityEngine;

public class AttentionLegend : Legend
{
    protected override void OnAwake()
    {
        _legend = GameObject.Find("Canvas").transform.Find("Attention Legend").gameObject;
    }

}
