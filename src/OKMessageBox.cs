using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box with one OK button. Hidden until a message is set; OK hides it again.
/// </summary>
public class OKMessageBox : MonoBehaviour
{
    private Text _text;

    private void Awake()
    {
        _text = transform.Find("Text").GetComponent<Text>();
        transform.Find("OK").GetComponent<Button>().onClick.AddListener(() => gameObject.SetActive(false));
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the box with this text.
    /// </summary>
    public string Message
    {
        set
        {
            _text.text = value;
            gameObject.SetActive(true);
        }
    }
}
