using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the session folders under the user's Videos folder. Open hands the chosen folder to the
/// playback, Cancel hands it nothing; either hides the menu.
/// </summary>
public class FolderSelectMenu : MonoBehaviour
{
    private Dropdown _folders;
    private string _dataDirectory;
    private PhoneOrientationAndScreenFile _playback;

    private void Awake()
    {
        _folders = transform.Find("Folders").GetComponent<Dropdown>();
        _playback = FindObjectOfType<PhoneOrientationAndScreenFile>();
        transform.Find("Open").GetComponent<Button>().onClick.AddListener(OnOpenButton);
        transform.Find("Cancel").GetComponent<Button>().onClick.AddListener(OnCancelButton);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// dir is relative to the Videos folder and ends in '/'. Shows the menu with its session folders.
    /// </summary>
    public void SetDataDirectory(string dir)
    {
        _dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "/" + dir;
        Directory.CreateDirectory(_dataDirectory);
        _folders.ClearOptions();
        _folders.AddOptions(Directory.GetDirectories(_dataDirectory).Select(Path.GetFileName).OrderBy(name => name).ToList());
        gameObject.SetActive(true);
    }

    private void OnOpenButton()
    {
        if (_folders.options.Count == 0)
        {
            return;
        }
        gameObject.SetActive(false);
        _playback.CloseChangeFile(_dataDirectory + _folders.options[_folders.value].text + "/");
    }

    private void OnCancelButton()
    {
        gameObject.SetActive(false);
        _playback.CloseChangeFile(null);
    }
}
