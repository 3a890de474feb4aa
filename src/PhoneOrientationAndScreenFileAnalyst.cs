/*
 * Sets up the base player for analysts reviewing annotated sessions. On load it rebuilds the
 * emotion and attention segments from the session's annotation file, passing true to LoadSegment
 * where the annotating variant passes false. Clicking a segment's left edge commits or closes the
 * segment being edited and opens the editor for the clicked one. Save writes a report with each
 * segment's annotated category, the analyst's final category and the analyst's choices. The phone
 * screen is hidden and both legends are turned off in this mode.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PhoneOrientationAndScreenFileAnalyst : PhoneOrientationAndScreenFile
{
    private EmotionButtons _emotionButtons;
    private AttentionButtons _attentionButtons;

    private const string kFileNameAnalyst = "_analyst.txt";

    protected override void OnOnAwake()
    {
        _emotionButtons = _canvas.Find("Annotation Buttons/Emotion Buttons").GetComponent<EmotionButtons>();
        _attentionButtons = _canvas.Find("Annotation Buttons/Attention Buttons").GetComponent<AttentionButtons>();
        _canvas.Find("Emotion Background").GetComponent<Button>().onClick.AddListener(NoClip);
        _canvas.Find("Attention Background").GetComponent<Button>().onClick.AddListener(NoClip);
        _canvas.Find("Emotion Legend").gameObject.SetActive(false);
        _canvas.Find("Attention Legend").gameObject.SetActive(false);
        _canvas.Find("Save").GetComponent<Button>().onClick.AddListener(SaveFile);
        _hideScreen = true;
    }

    /// <summary>
    /// Shows instructions at start-up; session data is loaded only after a folder is chosen.
    /// </summary>
    private void Start()
    {
        _okMessage.Message = "Press the Folder button and choose a session to analyze.\n\nSelect each gray Emotion and Attention segment, and then click the Edit button.\n\nHit Play to watch the segment, and then select what emotion or attention type it is.\n\nSave once there are no more gray segments.";
    }

    /// <summary>
    /// Each line of the form 'E|category|left,right' or 'A|category|left,right', with fractional
    /// edges, becomes a segment. Lines without exactly three fields, or with another type letter,
    /// are ignored. A parse error ends loading at that line and keeps the segments read so far.
    /// </summary>
    protected override void OnLoadPlaybackFileExtras()
    {
        _emotionButtons.ClearAllSegments();
        _attentionButtons.ClearAllSegments();
        try
        {
            _csvReader = new StreamReader(_fileDir + kFileNameAnnotation);
            while ((_line = _csvReader.ReadLine()) != null)
            {
                var row = _line.Split('|');
                if (row.Length == 3)
                {
                    int category = int.Parse(row[1]);
                    var subrow = row[2].Split(',');
                    float leftScaled = float.Parse(subrow[0]);
                    float rightScaled = float.Parse(subrow[1]);
                    switch (row[0])
                    {
                        case "E":
                            _emotionButtons.LoadSegment(category, true, leftScaled, rightScaled);
                            break;
                        case "A":
                            _attentionButtons.LoadSegment(category, true, leftScaled, rightScaled);
                            break;
                    }
                }

                // Cleared after every line read, so no segment stays selected once loading ends.
                _currentSegment = null;
            }
        }
        catch (Exception x)
        {
            Debug.Log(x);
        }
        finally
        {
            _csvReader?.Close();
        }
    }

    /// <summary>
    /// Each save writes a new report, named from the current date and time, into an analysis folder
    /// under the user's Documents folder, which is created if missing.
    /// </summary>
    protected override void SaveFile()
    {
        string analysisFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Remotion Data/Analysis Answers/";
        Directory.CreateDirectory(analysisFolder);
        _csvWriter = new StreamWriter(analysisFolder + DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss") + kFileNameAnalyst);
        _csvWriter.WriteLine("Data Type,Actual Value Human Readable,Actual Value Machine Readable,Analyst Final Choice Human Readable, Analyst Final Choice Machine Readable,Segment Left,Segment Right,Num Choices, Choice 1 and onwards...");
        string[] filePath = _fileDir.Split('/');
        // The second line is the session folder name. A _fileDir of 'a/Data/Session1/' splits into
        // ['a','Data','Session1',''], so index Length − 2 picks 'Session1'.
        _csvWriter.WriteLine(filePath[filePath.Length - 2]);
        var segments = _emotionButtons.Segments;
        for (int i = 0; i < segments.Count; ++i)
        {
            var choices = segments[i].CategoryChoices;
            // Columns are the type letter, the annotated category name and code, the analyst's
            // final category name and code, the two edge fractions, the number of choices, then
            // the choices.
            _csvWriter.Write("E," + segments[i].CategoryAnnotatedName() + "," + segments[i].CategoryAnnotated + "," + segments[i].CategoryName() + "," +
                segments[i].Category + "," + segments[i].ScaledLeft + "," + segments[i].ScaledRight + "," + choices.Count + ",");
            if (choices.Count > 0)
            {
                // All but the last choice get a trailing comma, and the last one ends the line.
                // With no choices, the line ends after the comma that follows the count.
                for (int j = 0; j < choices.Count - 1; ++j)
                {
                    _csvWriter.Write(choices[j] + ",");
                }
                _csvWriter.WriteLine(choices[choices.Count - 1]);
            }
            else
            {
                _csvWriter.WriteLine(string.Empty);
            }
        }
        segments = _attentionButtons.Segments;
        for (int i = 0; i < segments.Count; ++i)
        {
            var choices = segments[i].CategoryChoices;
            _csvWriter.Write("A," + segments[i].CategoryAnnotatedName() + "," + segments[i].CategoryAnnotated + "," + segments[i].CategoryName() + "," +
                segments[i].Category + "," + segments[i].ScaledLeft + "," + segments[i].ScaledRight + "," + choices.Count + ",");
            if (choices.Count > 0)
            {
                for (int j = 0; j < choices.Count - 1; ++j)
                {
                    _csvWriter.Write(choices[j] + ",");
                }
                _csvWriter.WriteLine(choices[choices.Count - 1]);
            }
            else
            {
                _csvWriter.WriteLine(string.Empty);
            }
        }
        _csvWriter?.Close();
        _unsavedChanges = false;
    }

    /// <summary>
    /// On a left-edge click, the segment being edited is committed if its category is nonzero;
    /// otherwise its editor panel is just closed. The clicked segment is then opened for editing. A
    /// right-edge click only closes a panel: the emotion panel when the current segment is an
    /// emotion slider, and the attention panel otherwise, including when nothing is selected.
    /// </summary>
    protected override void OnClipSelected(DoubleSlider selected, bool left)
    {
        if (left)
        {
            if (_currentSegment != null)
            {
                if (_currentSegment.Category != 0)
                {
                    // Exact type match, so any other slider type is handled as attention.
                    if (_currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
                    {
                        _emotionButtons.SaveSegment();
                    }
                    else
                    {
                        _attentionButtons.SaveSegment();
                    }
                }
                else
                {
                    if (_currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
                    {
                        _emotionButtons.gameObject.SetActive(false);
                    }
                    else
                    {
                        _attentionButtons.gameObject.SetActive(false);
                    }
                }
            }
            _currentSegment = selected;
            EditSegment();
        }
        else if (_currentSegment != null && _currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
        {
            _emotionButtons.gameObject.SetActive(false);
        }
        else
        {
            _attentionButtons.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Passes false to EditSegment where the annotating variant passes true.
    /// </summary>
    private void EditSegment()
    {
        if (_currentSegment == null)
        {
            _okMessage.Message = "Select a segment first.";
        }
        else if (_currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
        {
            _emotionButtons.EditSegment(_currentSegment, false);
        }
        else
        {
            _attentionButtons.EditSegment(_currentSegment, false);
        }
    }
}
