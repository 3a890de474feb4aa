/*
 * Plays back a recorded session alongside its audio. A pipe-separated data file is parsed into
 * parallel arrays of timestamps, image paths, rotations and pressure readings, and a coroutine
 * then loads the audio clip. Every seek goes through OnTimeChanged, which turns a 0–1 clip
 * fraction into a start-time reference, a frame index found by binary search, an audio position
 * and the displayed rotation, screen image and pressures. PlaybackCOR then advances that frame
 * from Time.time while the play button cycles through Stop, Play and Pause. Subclasses supply
 * awake setup, segment selection, extra loading and saving, and SaveTimestampAnnotated writes one
 * CSV row per frame with segment labels and baseline-corrected pressures.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public abstract class PhoneOrientationAndScreenFile : PhoneOrientationAndScreen
{
    protected float _clipLength;                    // current length of the audio clip
    protected string _clipLengthString = string.Empty;
    /// <summary>
    /// The Time.time value at which clip position zero would have started. Time.time minus this
    /// gives the current position in seconds, so seeking and resuming rewrite this value instead of
    /// storing a position.
    /// </summary>
    protected float _playbackStartTime;
    /// <summary>
    /// Start of the selected range as a 0–1 fraction of the clip, unlike _playbackEndTime, which is
    /// in seconds.
    /// </summary>
    protected float _clipStartTime;
    protected float _playbackEndTime;
    protected float _currentTime;
    /// <summary>
    /// Index into the four parallel arrays below. OnTimeChanged sets it by search, and PlaybackCOR
    /// only moves it forward.
    /// </summary>
    protected int _frame;

    /// <summary>
    /// Parallel arrays with one entry per accepted data row, in file order. The binary searches on
    /// _timeStamps assume that order is ascending.
    /// </summary>
    protected float[] _timeStamps;
    protected string[] _imgPaths;
    protected Quaternion[] _rots;
    protected float[][] _pressures;

    protected GameObject _modeButtons;
    /// <summary>
    /// Left edge and width of the time hover area as anchor fractions, used to map the pointer's
    /// screen x to a clip fraction.
    /// </summary>
    private Vector2 _timeLeftAndWidth = Vector2.one;

    protected Button _changeFile;
    protected FolderSelectMenu _fileMenu;
    private const string kDataFolder = "Remotion Data/";

    protected Slider _timeVisuals;                  // moves horizontally in line with the clip time
    protected Text _timeText;                       // current location in the clip in formatted time
    protected DoubleSlider _currentSegment;
    protected bool _paused = true;                  // don't want playback to continue in slider when paused

    protected Image _Handle;
    protected Text _Time_Indicator;
    private Ray Ray;
    private RaycastHit Hit;
    private GraphicRaycaster m_Raycaster;
    private PointerEventData m_PointerEventData;
    private EventSystem m_EventSystem;
    /// <summary>
    /// Set only once the audio clip has loaded. Until then the play button does nothing.
    /// </summary>
    protected bool _everythingLoaded;

    protected abstract void OnOnAwake();
    protected abstract void OnClipSelected(DoubleSlider selected, bool left);

    protected override void OnAwake()
    {
        _changeFile = _canvas.Find("Load").GetComponent<Button>();
        _changeFile.onClick.AddListener(OnChangeFileButton);
        _fileMenu = _canvas.Find("FileSelection").GetComponent<FolderSelectMenu>();
        RectTransform hoverRect = _canvas.Find("Time Hover Area").GetComponent<RectTransform>();
        _timeLeftAndWidth = new Vector2(hoverRect.anchorMin.x, hoverRect.anchorMax.x - hoverRect.anchorMin.x);
        _timeVisuals = _canvas.Find("TimeVisualizer").GetComponent<Slider>();
        _timeText = _canvas.Find("TimeText").GetComponent<Text>();

        _modeButtons = _canvas.Find("Annotation Buttons/Mode Buttons").gameObject;
        // Runs after the shared lookups above, so subclasses can use _modeButtons, but before the
        // handle, time label and raycaster are fetched.
        OnOnAwake();

        _Handle = _canvas.Find("TimeVisualizer/Handle Slide Area/Handle").GetComponent<Image>();
        _Time_Indicator = _canvas.Find("TimeVisualizer/Handle Slide Area/Handle/Time_Indicator").GetComponent<Text>();
        m_Raycaster = _canvas.GetComponent<GraphicRaycaster>();
        m_EventSystem = _canvas.GetComponent<EventSystem>();
        _Time_Indicator.enabled = false;
    }

    /// <summary>
    /// Each frame, raycasts the pointer against the canvas UI. While the pointer is over the time
    /// hover area, the handle's time label is shown, and holding the left mouse button seeks.
    /// </summary>
    private void Update()
    {
        m_PointerEventData = new PointerEventData(m_EventSystem);
        m_PointerEventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        m_Raycaster.Raycast(m_PointerEventData, results);

        bool enabled = false;
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.name == "Time Hover Area")
            {
                enabled = true;
                _Time_Indicator.text = SecondsToFormattedString(_audioPlayer.time);
                if (Input.GetMouseButton(0))
                {
                    // Maps the pointer to a clip fraction. With anchors 0.1–0.9 (left 0.1, width
                    // 0.8) and the pointer at half the screen width, (0.5 − 0.1) / 0.8 = 0.5, the
                    // middle of the clip.
                    OnTimeChanged((m_PointerEventData.position.x / Screen.width - _timeLeftAndWidth.x) / _timeLeftAndWidth.y);
                }
            }
        }
        // Hidden on any frame where no raycast hit is the hover area.
        _Time_Indicator.enabled = enabled;
    }

    /// <summary>
    /// Reads the folder's data file into the parallel arrays. Each line must split on '|' into five
    /// fields (field 0 unused, then timestamp, image path, quaternion and pressure list) with
    /// exactly kNumPressures pressures, or it is skipped. A parse error, or a file with no accepted
    /// rows, throws; the catch logs it and shows a failure message.
    /// </summary>
    protected virtual void LoadPlaybackFiles(string folder)
    {
        _fileDir = folder;
        // Cleared before anything is read, so playback stays blocked until the new audio clip
        // finishes loading.
        _everythingLoaded = false;
        try
        {
            _csvReader = new StreamReader(_fileDir + kFileNameData);
            Debug.Log(_fileDir + kFileNameData);
            List<float> timeStamps = new List<float>();
            List<string> imgPaths = new List<string>();
            List<Quaternion> rots = new List<Quaternion>();
            List<float[]> pressures = new List<float[]>();
            while ((_line = _csvReader.ReadLine()) != null)
            {
                var row = _line.Split('|');
                if (row.Length == 5)
                {
                    string[] pressureStrings = row[4].Split(',');
                    if (pressureStrings.Length == kNumPressures)
                    {
                        timeStamps.Add(float.Parse(row[1]));
                        // Only the last path segment is kept and joined to the session folder. For
                        // example, 'x/y/img.png/' trims to 'x/y/img.png' and yields 'img.png'.
                        string[] imageStrings = row[2].TrimEnd('/').Split('/');
                        imgPaths.Add(_fileDir + "/" + imageStrings[imageStrings.Length - 1]);
                        string[] quaternionStrings = row[3].Split(',');
                        rots.Add(new Quaternion(float.Parse(quaternionStrings[0]), float.Parse(quaternionStrings[1]),
                            float.Parse(quaternionStrings[2]), float.Parse(quaternionStrings[3])));
                        float[] pressure = new float[kNumPressures];
                        for (int i = 0; i < kNumPressures; ++i)
                        {
                            pressure[i] = float.Parse(pressureStrings[i]);
                        }
                        pressures.Add(pressure);
                    }
                }
            }
            _timeStamps = timeStamps.ToArray();
            _imgPaths = imgPaths.ToArray();
            _rots = rots.ToArray();
            _pressures = pressures.ToArray();
            // Indexing entry 0 throws when no row was accepted, which sends control to the catch
            // before the audio load starts.
            Rotation = _rots[0];
            ScreenFile = _imgPaths[0];
            Pressures = _pressures[0];
            // The audio loads asynchronously. The clip length, the first seek and
            // _everythingLoaded are set when the coroutine completes.
            StartCoroutine(GetAudioClip("file://" + _fileDir + kFileNameAudio, AudioType.WAV));
        }
        catch (Exception x)
        {
            Debug.Log(x);
            _okMessage.Message = "Failed to load playback...";
        }
        finally
        {
            _csvReader?.Close();
        }
        // Runs whether or not loading succeeded, so subclasses reset their segment state for the
        // new folder either way.
        OnLoadPlaybackFileExtras();
    }

    protected virtual void OnLoadPlaybackFileExtras() { }

    /// <summary>
    /// Writes one CSV row per data frame between the trim segment's edges. Each row has a
    /// human-readable and a numeric label column for each segment list, the rotation as a
    /// quaternion and as Euler angles, and every pressure minus that channel's minimum across all
    /// frames. Segment and trim edges are 0–1 fractions, scaled by the clip length before being
    /// matched to frames.
    /// </summary>
    protected void SaveTimestampAnnotated(string filename, List<DoubleSlider>[] segments, DoubleSlider trim)
    {
        try
        {
            _csvWriter = new StreamWriter(filename);
            // Rows are segment lists and columns are frames. Int arrays start at 0, which the
            // output writes as 'Other', so frames covered by no segment get that label.
            int[,] classification = new int[segments.Length, _timeStamps.Length];
            string[,] classificationName = new string[segments.Length, _timeStamps.Length];
            for (int j = 0; j < segments.Length; ++j)
            {
                for (int i = 0; i < segments[j].Count; ++i)
                {
                    // Array.BinarySearch returns the complement of the insertion point for a
                    // missing value, so negating and subtracting 1 gives the first frame later
                    // than the time. An exact hit returns a positive index, which turns negative
                    // here and is turned back into that index.
                    int left = -System.Array.BinarySearch(_timeStamps, _clipLength * segments[j][i].ScaledLeft) - 1;
                    // Example with timestamps [0, 0.5, 1.0]: a time of 0.7 gives ~2 = −3, then 2.
                    // An exact 0.5 gives 1, then −2, then 1. A time of 5 gives 3, which is clamped
                    // to the last index, 2.
                    left = left < 0 ? -left - 1 : left < _timeStamps.Length ? left : _timeStamps.Length - 1;
                    int right = -System.Array.BinarySearch(_timeStamps, _clipLength * segments[j][i].ScaledRight) - 1;
                    right = right < 0 ? -right - 1 : right < _timeStamps.Length ? right : _timeStamps.Length - 1;
                    int segType = segments[j][i].Category;
                    string segName = segments[j][i].CategoryName();
                    // The range is inclusive. Where segments in one list overlap, the later
                    // segment's label overwrites the earlier one on shared frames.
                    for (int k = left; k <= right; ++k)
                    {
                        classification[j,k] = segType;
                        classificationName[j,k] = segName;
                    }
                }
            }
            int trimLeft = -System.Array.BinarySearch(_timeStamps, _clipLength * trim.ScaledLeft) - 1;
            trimLeft = trimLeft < 0 ? -trimLeft - 1 : trimLeft < _timeStamps.Length ? trimLeft : _timeStamps.Length - 1;
            int trimRight = -System.Array.BinarySearch(_timeStamps, _clipLength * trim.ScaledRight) - 1;
            trimRight = trimRight < 0 ? -trimRight - 1 : trimRight < _timeStamps.Length ? trimRight : _timeStamps.Length - 1;

            // get minimum pressures over all frames
            float[] minPressures = new float[kNumPressures];
            // Holds the channels whose minimum is still being searched. A channel that reaches
            // exactly 0 is removed and no longer scanned, and the inner scan stops once all are
            // removed.
            List<int> keepChecking = new List<int>();
            for (int i = 0; i < kNumPressures; ++i)
            {
                // The running minimum starts at 9999 so the first lower reading replaces it.
                minPressures[i] = 9999f;
                keepChecking.Add(i);
            }
            for (int i = 0; i < _timeStamps.Length; ++i)
            {
                for (int j = 0; j < keepChecking.Count; ++j)
                {
                    int pressureIndex = keepChecking[j];
                    if (_pressures[i][pressureIndex] < minPressures[pressureIndex])
                    {
                        minPressures[pressureIndex] = _pressures[i][pressureIndex];
                        if (minPressures[pressureIndex] == 0)
                        {
                            keepChecking.RemoveAt(j);
                            // Steps back so the element that RemoveAt shifted into slot j is not
                            // skipped.
                            --j;
                        }
                    }
                    if (keepChecking.Count == 0)
                    {
                        break;
                    }
                }
            }

            string writeLine = "Time,";
            for (int j = 0; j < segments.Length; ++j)
            {
                // Header names come from each list's first segment, so every list in segments
                // needs at least one element. An empty list throws here, and the catch below logs
                // it.
                writeLine += segments[j][0].SegmentTypeName + " Human Readable," + segments[j][0].SegmentTypeName + " Machine Readable,";
            }
            writeLine += "Quaternion X,Quaternion Y,Quaternion Z,Quaternion W,Euler X,Euler Y,Euler Z,Quat Diff X,Quat Diff Y,Quat Diff Z,Quat Diff W,Euler Diff X,Euler Diff Y,Euler Diff Z,";
            for (int i = 0; i < 14; ++i)
            {
                for (int j = 0; j < 7; ++j)
                {
                    writeLine += "Pressure " + i + "-" + j + ",";
                }
            }
            _csvWriter.WriteLine(writeLine);
            // trimRight is exclusive, so the frame found for the trim's right edge is not written.
            for (int i = trimLeft; i < trimRight; ++i)
            {
                writeLine = _timeStamps[i] + ",";
                for (int j = 0; j < segments.Length; ++j)
                {
                    writeLine += (classification[j,i] == 0 ? "Other" : classificationName[j,i]) + "," + classification[j,i] + ",";
                }
                writeLine += _rots[i].x + "," + _rots[i].y + "," + _rots[i].z + "," + _rots[i].w + ",";
                Vector3 eulerCurrent = _rots[i].eulerAngles;

                writeLine += eulerCurrent.x + "," + eulerCurrent.y + "," + eulerCurrent.z + ",";

                if (i == 0)
                {
                    writeLine += "0,0,0,1,0,0,0";
                }
                else
                {
                    writeLine += "0,0,0,1,0,0,0";
                }
                for (int j = 0; j < kNumPressures; ++j)
                {
                    // Each pressure is shifted by its channel minimum, so a channel's lowest
                    // reading across the frames prints as 0.
                    writeLine += "," + (_pressures[i][j] - minPressures[j]);
                }
                _csvWriter.WriteLine(writeLine);
            }
        }
        catch (Exception x)
        {
            Debug.Log(x);
            Debug.Log("Failed to save timestamp annotation file");
        }
        finally
        {
            // Closing in finally flushes what was written even when a later row throws.
            _csvWriter?.Close();
        }
    }

    /// <summary>
    /// Clears the current clip, then loads the audio file through UnityWebRequestMultimedia. On
    /// success it stores the clip and its length, resets the range to the whole clip and seeks to
    /// its start. On a network error only the error is logged, and _everythingLoaded stays false.
    /// </summary>
    private IEnumerator GetAudioClip(string path, AudioType type)
    {
        _audioClip = null;
        _audioPlayer.clip = null;
        using (var www = UnityWebRequestMultimedia.GetAudioClip(path, type))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.Log(www.error);
            }
            else
            {
                _audioClip = DownloadHandlerAudioClip.GetContent(www);
                _audioPlayer.clip = _audioClip;
                _clipLength = _audioClip.length;
                _clipLengthString = SecondsToFormattedString(_clipLength);
                // NoClip sets the range to the whole clip. Because _clipLength is now non-zero, it
                // also seeks to the start.
                NoClip();
                OnTimeChanged(_clipStartTime);
                _everythingLoaded = true;
            }
        }
    }

    /// <summary>
    /// Plays from _playbackStartTime until the elapsed time reaches _playbackEndTime in seconds,
    /// updating the frame, displays and slider every frame. It then stops the audio, seeks back to
    /// _clipStartTime and leaves the state at Stop.
    /// </summary>
    protected IEnumerator PlaybackCOR()
    {
        Debug.Log("Started Playback");
        _paused = false;
        _audioPlayer.Play();
        // While paused, the loop keeps yielding without checking the end time, so Pause leaves
        // this coroutine alive to resume.
        while (_paused || Time.time - _playbackStartTime < _playbackEndTime)
        {
            if (!_paused)
            {
                _currentTime = Time.time - _playbackStartTime;
                // Advances forward only, past every timestamp the clip time has passed. For
                // example, with timestamps [0, 0.5, 1.0] and a time of 0.7, it stops at frame 1.
                // Seeking backwards relies on OnTimeChanged resetting _frame.
                while (_frame + 1 < _timeStamps.Length && _currentTime > _timeStamps[_frame + 1])
                {
                    _frame++;
                }
                Rotation = _rots[_frame];
                if (_imgPaths != null)
                {
                    ScreenFile = _imgPaths[_frame];
                }
                if (_pressures != null)
                {
                    Pressures = _pressures[_frame];
                }
                _timeVisuals.value = _currentTime / _clipLength;
                _timeText.text = SecondsToFormattedString(_currentTime) + " / " + _clipLengthString;
            }
            yield return null;
        }
        _audioPlayer.Stop();
        OnTimeChanged(_clipStartTime);
        _playbackImage.sprite = _playbackImages[(int)PlaybackState.Stop];
        _playbackState = PlaybackState.Stop;
        _paused = true;
    }

    /// <summary>
    /// Seeks to a 0–1 clip fraction. It rewrites the start-time reference so PlaybackCOR's elapsed
    /// time continues from here, finds the frame by the same binary search as the save code, and
    /// moves the audio, time text and displays to match. The data arrays must be loaded and
    /// non-empty.
    /// </summary>
    protected void OnTimeChanged(float value)
    {
        _timeVisuals.value = value;
        // For a 120 s clip at value 0.25, the reference is set 30 s before now, so elapsed time
        // reads 30 s.
        _playbackStartTime = Time.time - (_clipLength * value);
        _frame = -Array.BinarySearch(_timeStamps, _clipLength * value) - 1;
        _frame = _frame < 0 ? -_frame - 1 : _frame < _timeStamps.Length ? _frame : _timeStamps.Length - 1;
        _audioPlayer.time = _clipLength * value;
        _timeText.text = SecondsToFormattedString(_clipLength * value) + " / " + _clipLengthString;
        Rotation = _rots[_frame];
        if (_imgPaths != null)
        {
            ScreenFile = _imgPaths[_frame];
        }
        if (_pressures != null)
        {
            Pressures = _pressures[_frame];
        }
    }

    /// <summary>
    /// Acts only while the mode buttons are shown or when the current segment is clicked again. It
    /// hands the segment to the subclass, sets the playback range to the segment's edges and seeks
    /// to the clicked edge.
    /// </summary>
    public void ClipSelected(DoubleSlider selected, bool left)
    {
        if (_modeButtons.activeInHierarchy || _currentSegment.Equals(selected))
        {
            OnClipSelected(selected, left);
            _clipStartTime = selected.ScaledLeft;
            // Stored in seconds, because PlaybackCOR compares it against elapsed seconds.
            _playbackEndTime = selected.ScaledRight * _clipLength;
            OnTimeChanged(left ? selected.ScaledLeft : selected.ScaledRight);
        }
    }

    /// <summary>
    /// Resets the playback range to the whole clip. The seek is skipped while _clipLength is 0,
    /// which is before any audio has loaded, when the data arrays may not exist yet.
    /// </summary>
    public void NoClip()
    {
        _clipStartTime = 0f;
        _playbackEndTime = _clipLength;
        if (_clipLength != 0f)
        {
            OnTimeChanged(_clipStartTime);
        }
    }

    public DoubleSlider CurrentSegment
    {
        set { _currentSegment = value; }
    }

    /// <summary>
    /// Only a true changed flag marks the session as unsaved; showing or hiding alone does not.
    /// </summary>
    public void ShowModeButtons(bool show, bool changed)
    {
        _modeButtons.SetActive(show);
        if (changed) { _unsavedChanges = true; }
    }

    /// <summary>
    /// Cycles Stop → Play → Pause → Play, and is ignored until both the data and the audio are
    /// loaded.
    /// </summary>
    protected override void OnPlaybackButton()
    {
        if (!_everythingLoaded)
        {
            return;
        }
        switch (_playbackState)
        {
            case PlaybackState.Stop:
                _playbackState = PlaybackState.Play;
                _playbackImage.sprite = _playbackImages[(int)PlaybackState.Play];
                // Starts from wherever the slider sits, for example after a seek.
                _playbackStartTime = Time.time - _clipLength * _timeVisuals.value;
                StartCoroutine(PlaybackCOR());
                break;
            case PlaybackState.Play:
                _playbackState = PlaybackState.Pause;
                _playbackImage.sprite = _playbackImages[(int)PlaybackState.Pause];
                _audioPlayer.Pause();
                _paused = true;
                break;
            case PlaybackState.Pause:
                _playbackState = PlaybackState.Play;
                _playbackImage.sprite = _playbackImages[(int)PlaybackState.Play];
                _audioPlayer.UnPause();
                // Recomputed from the slider, which PlaybackCOR left at the paused position, so
                // the time spent paused is not counted.
                _playbackStartTime = Time.time - _clipLength * _timeVisuals.value;
                _paused = false;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With unsaved changes the user is asked first: yes saves and then opens the file menu, no
    /// opens it without saving.
    /// </summary>
    private void OnChangeFileButton()
    {
        if (_unsavedChanges)
        {
            _yesNoMessage.ShowMessage("Do you want to save before switching files?\n\nUnsaved changes will be lost.", SaveAndOpenChangeFile, OpenChangeFile);
        }
        else
        {
            OpenChangeFile();
        }
    }

    public void SaveAndOpenChangeFile()
    {
        SaveFile();
        OpenChangeFile();
    }

    public void OpenChangeFile()
    {
        // Cleared here, so choosing not to save discards the changes for good.
        _unsavedChanges = false;
        _fileMenu.SetDataDirectory(kDataFolder);
        _playbackButton.gameObject.SetActive(false);
        _changeFile.gameObject.SetActive(false);
        _audioPlayer.Stop();
        _playbackState = PlaybackState.Stop;
        // Pushes the start time far into the past and unpauses, so any running playback loop sees
        // its end time as passed.
        _playbackStartTime = -9999f;
        _paused = false;
    }

    /// <summary>
    /// A null folder leaves the current session loaded and only restores the buttons.
    /// </summary>
    public void CloseChangeFile(string folder)
    {
        _playbackButton.gameObject.SetActive(true);
        _changeFile.gameObject.SetActive(true);
        if (folder != null)
        {
            LoadPlaybackFiles(folder);
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss.ss, with hh: in front from one hour up. For example, 3725.5 gives
    /// '01:02:05.50' and 75.25 gives '01:15.25'.
    /// </summary>
    protected string SecondsToFormattedString(float time)
    {
        float seconds = time % 60f;
        int minutes = (int)time / 60 % 60;
        int hours = (int)time / 3600;
        return (hours > 0 ? hours.ToString("00") + ":" : string.Empty) + minutes.ToString("00") + ":" + seconds.ToString("00.00");
    }
}
