using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Key button for a colour legend: the legend starts hidden and each click shows or hides it.
/// </summary>
public abstract class Legend : MonoBehaviour
{
    protected GameObject _legend;

    protected abstract void OnAwake();

    private void Awake()
    {
        OnAwake();
        _legend.SetActive(false);
        GetComponent<Button>().onClick.AddListener(() => _legend.SetActive(!_legend.activeSelf));
    }
}
