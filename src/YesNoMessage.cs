using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Question box with Yes and No buttons. Each button hides the box and then runs its action.
/// </summary>
public class YesNoMessage : MonoBehaviour
{
    private Text _text;
    private UnityAction _yes;
    private UnityAction _no;

    private void Awake()
    {
        _text = transform.Find("Text").GetComponent<Text>();
        transform.Find("Yes").GetComponent<Button>().onClick.AddListener(() => Answer(_yes));
        transform.Find("No").GetComponent<Button>().onClick.AddListener(() => Answer(_no));
        gameObject.SetActive(false);
    }

    public void ShowMessage(string message, UnityAction yes, UnityAction no)
    {
        _text.text = message;
        _yes = yes;
        _no = no;
        gameObject.SetActive(true);
    }

    private void Answer(UnityAction action)
    {
        gameObject.SetActive(false);
        action();
    }
}
