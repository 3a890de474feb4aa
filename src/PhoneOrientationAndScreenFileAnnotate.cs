/*
 * Sets up the base player for annotators creating emotion, attention and trim segments. The mode
 * buttons create, edit and delete segments, and _currentSegment tracks the selection. Loading
 * reads the session's annotation file and makes sure one trim segment exists, creating and
 * committing one when none was loaded. Saving writes the annotation file back in the format the
 * loader parses. It then writes the per-frame CSV through SaveTimestampAnnotated, with emotion and
 * attention as the two label lists and the first trim segment as the range.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhoneOrientationAndScreenFileAnnotate : PhoneOrientationAndScreenFile
{
    private EmotionButtons _emotionButtons;
    private AttentionButtons _attentionButtons;
    private TrimButtons _trimButtons;

    protected override void OnOnAwake()
    {
        _emotionButtons = _canvas.Find("Annotation Buttons/Emotion Buttons").GetComponent<EmotionButtons>();
        _attentionButtons = _canvas.Find("Annotation Buttons/Attention Buttons").GetComponent<AttentionButtons>();
        _trimButtons = _canvas.Find("Annotation Buttons/Trim Buttons").GetComponent<TrimButtons>();
        _canvas.Find("Emotion Background").GetComponent<Button>().onClick.AddListener(NoClip);
        _canvas.Find("Attention Background").GetComponent<Button>().onClick.AddListener(NoClip);
        Transform modeButtons = _modeButtons.transform;
        modeButtons.Find("New Emotion").GetComponent<Button>().onClick.AddListener(_emotionButtons.NewSegment);
        modeButtons.Find("New Attention").GetComponent<Button>().onClick.AddListener(_attentionButtons.NewSegment);
        modeButtons.Find("New Trim").GetComponent<Button>().onClick.AddListener(_trimButtons.CreateOneSegment);
        modeButtons.Find("Edit").GetComponent<Button>().onClick.AddListener(EditSegment);
        modeButtons.Find("Delete").GetComponent<Button>().onClick.AddListener(DeleteSegment);
        _canvas.Find("Save").GetComponent<Button>().onClick.AddListener(SaveFile);
    }

    /// <summary>
    /// Clears all three groups first so segments from the previous session never mix in. Lines are
    /// parsed as 'E|', 'A|' or 'T|' followed by a category and 'left,right' fractions.
    /// </summary>
    protected override void OnLoadPlaybackFileExtras()
    {
        _emotionButtons.ClearAllSegments();
        _attentionButtons.ClearAllSegments();
        _trimButtons.ClearAllSegments();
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
                            _emotionButtons.LoadSegment(category, false, leftScaled, rightScaled);
                            break;
                        case "A":
                            _attentionButtons.LoadSegment(category, false, leftScaled, rightScaled);
                            break;
                        case "T":
                            _trimButtons.LoadSegment(category, false, leftScaled, rightScaled);
                            break;
                    }
                }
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
        // if fail to load this file, then provide full-time annotation
        if (_trimButtons.Segments.Count == 0)
        {
            _trimButtons.CreateOneSegment();
            _trimButtons.SaveSegment();
        }
    }

    /// <summary>
    /// Writes one line per emotion and attention segment, then only the first trim segment, for
    /// example 'E|3|0.25,0.5'. _unsavedChanges is cleared only if the whole file was written.
    /// </summary>
    protected override void SaveFile()
    {
        try
        {
            _csvWriter = new StreamWriter(_fileDir + kFileNameAnnotation);
            var segments = _emotionButtons.Segments;
            for (int i = 0; i < segments.Count; ++i)
            {
                _csvWriter.WriteLine("E|" + segments[i].Category + "|" + segments[i].ScaledLeft + "," + segments[i].ScaledRight);
            }
            segments = _attentionButtons.Segments;
            for (int i = 0; i < segments.Count; ++i)
            {
                _csvWriter.WriteLine("A|" + segments[i].Category + "|" + segments[i].ScaledLeft + "," + segments[i].ScaledRight);
            }
            DoubleSlider segment = _trimButtons.Segments[0];
            _csvWriter.WriteLine("T|" + segment.Category + "|" + segment.ScaledLeft + "," + segment.ScaledRight);
            _unsavedChanges = false;
        }
        catch (Exception x)
        {
            Debug.Log(x);
            Debug.Log("Failed to save annotation file");
            _okMessage.Message = "Failed to save annotation file";
        }
        finally
        {
            _csvWriter?.Close();
        }

        // Runs even when the annotation file failed to save, so the per-frame CSV is still
        // attempted from the in-memory segments.
        SaveTimestampAnnotated(_fileDir + kFileNameTimestampAnnotated, new List<DoubleSlider>[] { _emotionButtons.Segments, _attentionButtons.Segments }, _trimButtons.Segments[0]);
    }

    /// <summary>
    /// Only records the selection; the base class sets the playback range and seeks after this
    /// returns.
    /// </summary>
    protected override void OnClipSelected(DoubleSlider selected, bool left)
    {
        _currentSegment = selected;
    }

    /// <summary>
    /// Dispatches by exact slider type, and anything that is neither emotion nor attention goes to
    /// the trim group. true is passed where the analyst variant passes false.
    /// </summary>
    private void EditSegment()
    {
        if (_currentSegment == null)
        {
            _okMessage.Message = "Select a segment first.";
        }
        else if (_currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
        {
            _emotionButtons.EditSegment(_currentSegment, true);
        }
        else if (_currentSegment.GetType().Equals(typeof(AttentionAreaDoubleSlider)))
        {
            _attentionButtons.EditSegment(_currentSegment, true);
        }
        else
        {
            _trimButtons.EditSegment(_currentSegment, true);
        }
    }

    /// <summary>
    /// Uses the same type dispatch as EditSegment; with nothing selected, the user is told to
    /// select a segment.
    /// </summary>
    private void DeleteSegment()
    {
        if (_currentSegment == null)
        {
            _okMessage.Message = "Select a segment first.";
        }
        else if (_currentSegment.GetType().Equals(typeof(EmotionAreaDoubleSlider)))
        {
            _emotionButtons.DeleteSegment(_currentSegment);
        }
        else if (_currentSegment.GetType().Equals(typeof(AttentionAreaDoubleSlider)))
        {
            _attentionButtons.DeleteSegment(_currentSegment);
        }
        else
        {
            _trimButtons.DeleteSegment(_currentSegment);
        }
    }

    /// <summary>
    /// Lets other components set or clear the unsaved state that the change-file prompt checks.
    /// </summary>
    public bool UnsavedChanges
    {
        set { _unsavedChanges = value; }
    }
}
