/*
 * Wires the main menu's buttons to scene loads and to quitting, and shows where session data is
 * stored. It also animates two phone models as a decorative pressure display. Awake caches the 98
 * plate materials of the rotating phone and of the "Pressure Phone" in the same order. Update can
 * then write one color to each matching pair every frame while rocking the rotating phone back and
 * forth.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    void Awake()
    {
        // ########################################################################################
        // # UI setup
        // ########################################################################################

        transform.Find("Background/Record").GetComponent<Button>().onClick.AddListener(() => SceneManager.LoadScene("Record UDP"));
        transform.Find("Background/Annotate").GetComponent<Button>().onClick.AddListener(() => SceneManager.LoadScene("Playback Annotate"));
        transform.Find("Background/Analyst").GetComponent<Button>().onClick.AddListener(() => SceneManager.LoadScene("Playback Analyst"));
        transform.Find("Quit").GetComponent<Button>().onClick.AddListener(Application.Quit);

        // The Videos folder is joined with a single backslash, so the path shown uses a
        // Windows-style separator.
        transform.Find("SessionLocation").GetComponent<Text>().text = "Session data is located at: " + Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\Remotion Data";

        // ########################################################################################
        // # Pressure setup
        // ########################################################################################
        Transform copiedPressure = GameObject.Find("Pressure Phone").transform;
        _rotPhone = GameObject.Find("Rotating Phone").transform;
        for (int i = 0; i < 14; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                // Children are named "row_col" in a grid of 14 rows by 7 columns, and i * 7 + j
                // flattens the grid row by row. For example, child "2_3" lands at index 17, and
                // indices 0 to 97 are each filled once.
                _myMaterials[i * 7 + j] = _rotPhone.Find($"{i}_{j}").GetComponent<Renderer>().material;
                _copyMaterials[i * 7 + j] = copiedPressure.Find($"{i}_{j}").GetComponent<Renderer>().material;
            }
        }
    }

    // Fun with panning and pressures
    void Update()
    {
        // The Z angle swings between -10 and +10 degrees. With kRotSpeed at 2, one full swing
        // takes about 3.14 seconds (2π / 2).
        _rotPhone.rotation = Quaternion.Euler(0, 180, kMaxRotation * Mathf.Sin(Time.time * kRotSpeed));

        for (int i = 0; i < kNumPressures; i++)
        {
            // The phase grows with the plate index, so the plates drift out of step. Color.Lerp
            // clamps t to 0..1, so a negative cosine holds a plate at pure yellow. Plate 0 has
            // cos(0) = 1 and stays red.
            Color lerpColor = Color.Lerp(Color.yellow, Color.red, Mathf.Cos(Time.time * kColorSpeed * i / 7));
            _myMaterials[i].color = lerpColor;
            _copyMaterials[i].color = lerpColor;
        }
    }

    Transform _rotPhone;
    Material[] _myMaterials = new Material[kNumPressures];
    Material[] _copyMaterials = new Material[kNumPressures];
    Color _lerpColor = Color.red;

    private const int kNumPressures = 7 * 14;
    private const float kRotSpeed = 2f;
    private const float kColorSpeed = 0.1f;
    private const float kMaxRotation = 10f;
}
