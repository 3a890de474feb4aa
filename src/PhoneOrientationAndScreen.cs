/*
 * Base for scenes that replay a phone. It rotates a phone model, shows screen images on two
 * screens, and colors 98 pressure plates. One screen sits on the rotating model and the other on
 * the fixed "Picture Phone"; the plates are on the model and are copied on the "Pressure Phone".
 * Awake finds the scene objects, caches materials, hooks up the canvas buttons and loads the
 * playback sprites, and only then calls OnAwake, so subclasses can use these references.
 * Subclasses drive each frame through Rotation, ScreenFile or ScreenDisplay, and Pressures.
 * OnDestroy closes the CSV streams before calling OnOnDestroy.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class PhoneOrientationAndScreen : MonoBehaviour
{
    // csv, audio, and text file variables
    protected StreamReader _csvReader;
    protected StreamWriter _csvWriter;
    protected string _line;
    protected string _fileDir;
    protected const string kRecordDir = "/Remotion Data";
    protected const string kFileNameAnnotation = "/annotation.txt";
    protected const string kFileNameTimestampAnnotated = "/timeAnnotated.txt";
    public const string kFileNameAudio = "/audio.wav";
    public const string kFileNameData = "/csv.txt";

    // playback of images and sound
    protected AudioSource _audioPlayer;
    protected AudioClip _audioClip;
    protected byte[] _imageBytes;
    protected Texture2D _displayTex;
    protected Material _displayMat;
    protected Transform _displayTransform;

    // No rot playback
    protected Material _noRotDisplayMat;
    protected Transform _noRotDisplayTransform;
    protected Transform _pressureTransform;

    // player pressure handling (kinda unrelated to playback and recording, they are here for my conviecnce)
    protected Material[] _myMaterials = new Material[kNumPressures];
    protected Material[] _copyMaterials = new Material[kNumPressures];
    protected Color _lerpColor = Color.red;
    /// <summary>
    /// 98 matches the 14 by 7 grid that Awake fills.
    /// </summary>
    public const int kNumPressures = 98;

    protected bool _hideScreen;
    protected OrientationState _imageOrientation = OrientationState.Portrait;

    protected Transform _canvas;
    protected OKMessageBox _okMessage;
    protected YesNoMessage _yesNoMessage;
    protected Button _playbackButton;
    protected Image _playbackImage;
    protected Sprite[] _playbackImages;

    protected bool _stop;

    protected bool _unsavedChanges;

    protected PlaybackState _playbackState;

    private void Awake()
    {
        // output ip just for convience
        Debug.Log(IPManager.GetIP(ADDRESSFAM.IPv4));

        // ########################################################################################
        // # Audio set-up
        // ########################################################################################

        _audioPlayer = GameObject.Find("Main Camera").GetComponent<AudioSource>();

        // ########################################################################################
        // # Display set-up
        // ########################################################################################

        _displayTex = new Texture2D(10, 10);
        _displayTransform = transform.Find("Screen");
        _displayMat = _displayTransform.GetComponent<MeshRenderer>().materials[0];
        _noRotDisplayTransform = GameObject.Find("Picture Phone/Screen").transform;
        _noRotDisplayMat = _noRotDisplayTransform.GetComponent<MeshRenderer>().materials[0];

        // ########################################################################################
        // # Pressure set-up
        // ########################################################################################

        _pressureTransform = GameObject.Find("Pressure Phone").transform;
        for (int i = 0; i < 14; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                // Plates under this object and their copies under the Pressure Phone share an
                // index, so the Pressures setter can color each pair together.
                _myMaterials[i * 7 + j] = transform.Find($"{i}_{j}").GetComponent<Renderer>().material;
                _copyMaterials[i * 7 + j] = _pressureTransform.Find($"{i}_{j}").GetComponent<Renderer>().material;
            }
        }

        // ########################################################################################
        // # Canvas control set-up
        // ########################################################################################

        _canvas = GameObject.Find("Canvas").transform;
        _okMessage = _canvas.Find("OKMessage").GetComponent<OKMessageBox>();
        _yesNoMessage = _canvas.Find("YesNoMessage").GetComponent<YesNoMessage>();
        
        // The ?. lets scenes that have no ReturnToMenu or QuitProgram object skip the listener. A
        // found object without a Button component would still fail.
        _canvas.Find("ReturnToMenu")?.GetComponent<Button>().onClick.AddListener(OnReturnToMenuButton);

        _canvas.Find("QuitProgram")?.GetComponent<Button>().onClick.AddListener(Application.Quit);

        _playbackButton = _canvas.Find("Play").GetComponent<Button>();
        _playbackButton.onClick.AddListener(OnPlaybackButton);
        _playbackImage = _playbackButton.GetComponent<Image>();

        // The array order sets the sprite indices subclasses use: 0 stop, 1 play, 2 pause, 3
        // record.
        _playbackImages = new Sprite[] {
            Resources.Load<Sprite>("Images/Stop Square"),
            Resources.Load<Sprite>("Images/Play Triangle"),
            Resources.Load<Sprite>("Images/Pause Rectangles"),
            Resources.Load<Sprite>("Images/Rec Circle")
        };

        OnAwake();
    }

    protected abstract void OnAwake();

    private void OnDestroy()
    {
        _stop = true;

        // close the reader and writer so they do not cause IO excpetions
        if(_csvReader != null)
        {
            _csvReader.Close();
        }

        if(_csvWriter != null)
        {
            _csvWriter.Close();
        }

        // Runs after the base has closed both streams.
        OnOnDestroy();
    }

    protected virtual void OnOnDestroy() { }

    // return to main menu functionality
    void OnReturnToMenuButton()
    {
        if(_unsavedChanges)
        {
            // "Yes" calls the virtual SaveFile and then loads the menu; "No" loads it without
            // saving. The base SaveFile is empty, so data is saved only when a subclass overrides
            // it.
            _yesNoMessage.ShowMessage("Do you want to save before returning to the menu?", SaveAndReturnToMenu, () => SceneManager.LoadScene("Main Menu"));
        }
        else
        {
            SceneManager.LoadScene("Main Menu");
        }
    }

    private void SaveAndReturnToMenu()
    {
        SaveFile();
        SceneManager.LoadScene("Main Menu");
    }

    protected virtual void SaveFile()
    {
    }

    protected abstract void OnPlaybackButton();

    // SETTERS
    public Quaternion Rotation { set => transform.rotation = (Quaternion.Euler(270, 90, 0)) * value; }

    // sets the screen file
    protected string ScreenFile { 
        set {
            // A path ending in "/" or a blank path only swaps in a fresh 10x10 texture. The
            // materials still point at the old texture, so the previous image stays on screen.
            if(value.EndsWith("/") || value.Trim().Equals(String.Empty))
            {
                _displayTex = new Texture2D(10, 10);
                return;
            }
            // The dimensions come from the file header before any bytes are read. A 1920x1080
            // image is wider than tall and becomes Landscape. A square image fails the x > y test
            // and counts as Portrait.
            var dims = ImageHeader.GetDimensions(value);
            _displayTex = new Texture2D(dims.x, dims.y);
            if(dims.x > dims.y)
                _imageOrientation = OrientationState.Landscape;
            else
                _imageOrientation = OrientationState.Portrait;
            ScreenDisplay = File.ReadAllBytes(value);
        } }

    // sets the screen display
    public byte[] ScreenDisplay
    {
        set
        {
            // LoadImage replaces the texture's size and pixels with the decoded image, so the
            // placeholder size does not limit it.
            ImageConversion.LoadImage(_displayTex, value);
            _displayMat.mainTexture = _displayTex;
            _displayMat.color = Color.white;

            _noRotDisplayMat.mainTexture = _displayTex;
            _noRotDisplayMat.color = Color.white;

            // Square and Other share the Portrait layout. Landscape turns both screens 90 degrees,
            // stretches them, and moves the side phones from x ±7.1 to ±6.8. When _hideScreen is
            // set, the screens get zero scale but their rotations and positions still update.
            switch (_imageOrientation)
            {
                case OrientationState.Portrait:
                case OrientationState.Other:
                case OrientationState.Square:
                    _displayTransform.localRotation = Quaternion.identity;
                    _displayTransform.localScale = _hideScreen ? Vector3.zero : Vector3.one;

                    _noRotDisplayTransform.localRotation = Quaternion.identity;
                    _noRotDisplayTransform.localScale = _hideScreen ? Vector3.zero : Vector3.one;

                    // The parent here is the fixed picture phone. Its position mirrors the
                    // pressure phone's across x = 0.
                    _noRotDisplayTransform.parent.rotation = Quaternion.Euler(0f, 180f, 0f);
                    _noRotDisplayTransform.parent.localScale = new Vector3(30f, 26f, 30f);
                    _noRotDisplayTransform.parent.position = new Vector3(-7.1f, 2.4f, 0f);
                    
                    _pressureTransform.rotation = Quaternion.Euler(90f, 90f, 90f);
                    _pressureTransform.localScale = new Vector3(30f, 30f, 26f);
                    _pressureTransform.position = new Vector3(7.1f, 2.4f, 0f);

                    break;
                
                case OrientationState.Landscape:
                    _displayTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    _displayTransform.localScale = _hideScreen ? Vector3.zero : new Vector3(1.79f, 0.559f, 1f);

                    _noRotDisplayTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    _noRotDisplayTransform.localScale = _hideScreen ? Vector3.zero : new Vector3(1.79f, 0.559f, 1f);

                    _noRotDisplayTransform.parent.rotation = Quaternion.Euler(0f, 180f, 270f);
                    _noRotDisplayTransform.parent.localScale = new Vector3(30f, 26f, 30f);
                    _noRotDisplayTransform.parent.position = new Vector3(-6.8f, 2.4f, 0f);

                    _pressureTransform.rotation = Quaternion.Euler(0f, 90f, 90f);
                    _pressureTransform.localScale = new Vector3(30f, 30f, 26f);
                    _pressureTransform.position = new Vector3(6.8f, 2.4f, 0f);

                    break;
            }
        }
    }

    // Update the colors of the pressure plates.
    public float[] Pressures
    {
        set {
            for (int e = 0; e < kNumPressures; e++) {
                // Each value is a lerp factor clamped to 0..1: 0 gives yellow, 1 gives red and 0.5
                // gives orange. The array needs at least 98 entries, or indexing past its end
                // throws.
                _lerpColor = Color.Lerp(Color.yellow, Color.red, value[e]);
                _myMaterials[e].color = _lerpColor;
                _copyMaterials[e].color = _lerpColor;
            }
        }
    }

    /// <summary>
    /// Only stores the value. The layout changes on the next ScreenDisplay assignment.
    /// </summary>
    public OrientationState ImageOrientation { set { _imageOrientation = value; } }
}
