/*
 * Turns each recorded session folder under Documents\Remotion Data into an evenly spaced, labelled
 * table, then merges those tables into combined files. A coroutine reads each session's samples
 * (time, rotation, 98 pressures), its emotion and attention ranges, a start and end time, and the
 * length of its audio clip. A session whose sample, annotation or timing file fails to load is
 * skipped. The samples are resampled every kTimestep between the start and end times: rotation and
 * baseline-subtracted pressure are interpolated, and labels come from the nearest sample. The
 * result is written as timeAnnotatedV2.txt. Once every session has been handled,
 * WriteCombinedFiles copies those tables into all-data, per-activity, gyro and per-participant
 * files, all in the CsvHeader layout.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class CompileDataInterpolated : MonoBehaviour
{
    // File IO
    StreamReader _csvReader;
    StreamWriter _csvWriter;

    private const string kFileNameAnnotation = @"\annotation.txt";
    private const string kFileNameAudio = @"/audio.wav";
    private const string kFileNameData = @"\csv.txt";
    private const string kFileNameParticipantTypeNumbers = @"\PTNum.txt";
    private const string kFileNameTimestampAnnotated = @"\timeAnnotated.txt";
    private const string kFileNameTimestampAnnotatedV2 = @"\timeAnnotatedV2.txt";
    private const string kRecordDir = @"\Remotion Data";
    /// <summary>
    /// Each sample line must carry at least this many comma-separated pressure values; any extra
    /// values are ignored. It also equals the 14 × 7 pressure columns in CsvHeader.
    /// </summary>
    private const int kNumPressures = 98;
    /// <summary>
    /// Output row spacing in seconds. The annotation fractions are scaled by the audio clip's
    /// length in seconds, so the sample times are treated as seconds too. It is also the divisor
    /// that turns each row's rotation change into a rate.
    /// </summary>
    private const float kTimestep = 0.01f;
    /// <summary>
    /// Rotation of the previous output row, kept between rows and between sessions.
    /// </summary>
    private Quaternion _prevQuat = Quaternion.identity;

    /// <summary>
    /// These values index allPWriters in WriteCombinedFiles. Shop is 0 and is the only activity
    /// kept out of Gyro.
    /// </summary>
    private enum Activity { Shop, Maze, DSS }

    private string _baseDir;
    private string[] _dirs;
    /// <summary>
    /// Line buffer shared by every read loop in this class.
    /// </summary>
    private string _line;

    void Awake()
    {
        _baseDir = (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + kRecordDir);
        _dirs = Directory.GetDirectories(_baseDir);
        // Writes each session's table first; the merge runs once they are all written.
        StartCoroutine(WriteSessionFile());
    }

    IEnumerator WriteSessionFile()
    {
        // Logs the first folder's paths as examples. With no session folders, _dirs[0] throws and
        // the coroutine stops before either pass runs.
        Debug.Log("Dir example: " + _dirs[0]);
        Debug.Log("File example: " + _dirs[0] + kFileNameData);
        Debug.Log("Annotation example: " + _dirs[0] + kFileNameAnnotation);
        Debug.Log("Timestamp example: " + _dirs[0] + kFileNameTimestampAnnotated);

        // Loop through each data session
        for (int i = 0; i < _dirs.Length; i++)
        {
            Debug.Log("Updating file " + (i + 1) + " out of " + _dirs.Length);

            // Load CSV file
            float[] timeStamps;
            Quaternion[] rots;
            float[][] pressures;

            try
            {
                // A missing file or any parse error skips the whole session through continue;
                // finally still closes the reader.
                _csvReader = new StreamReader(_dirs[i] + kFileNameData);
                List<float> timeStampsList = new List<float>();
                List<Quaternion> rotsList = new List<Quaternion>();
                List<float[]> pressuresList = new List<float[]>();

                while ((_line = _csvReader.ReadLine()) != null)
                {
                    string[] tokens = _line.Split('|');

                    // Only five-field lines are samples. Field 1 is the time, field 3 the x,y,z,w
                    // rotation and field 4 the pressures; fields 0 and 2 are not read. The times
                    // must be ascending, because the binary searches below depend on it.
                    if (tokens.Length == 5)
                    {
                        timeStampsList.Add(float.Parse(tokens[1]));

                        string[] quaternion = tokens[3].Split(',');
                        rotsList.Add(new Quaternion(float.Parse(quaternion[0]), float.Parse(quaternion[1]), float.Parse(quaternion[2]), float.Parse(quaternion[3])));

                        string[] inputStrings = tokens[4].Split(',');
                        float[] inputVals = new float[kNumPressures];
                        for (int p = 0; p < kNumPressures; p++)
                        {
                            inputVals[p] = float.Parse(inputStrings[p]);
                        }

                        pressuresList.Add(inputVals);
                    }
                }
                timeStamps = timeStampsList.ToArray();
                rots = rotsList.ToArray();
                pressures = pressuresList.ToArray();

            }
            catch (Exception e)
            {
                Debug.Log("Failed to load playback...");
                Debug.Log(e);
                continue;
            }
            finally
            {
                if (_csvReader != null)
                    _csvReader.Close();
            }

            // Get annotation, assuming that it's already sorted
            List<int> emotionCategories = new List<int>();
            List<int> attentionCategories = new List<int>();
            List<Vector2> emotionRanges = new List<Vector2>();
            List<Vector2> attentionRanges = new List<Vector2>();

            // Get golden annotation

            try
            {
                _csvReader = new StreamReader(_dirs[i] + kFileNameAnnotation);

                while ((_line = _csvReader.ReadLine()) != null)
                {
                    string[] tokens = _line.Split('|');

                    // Annotation lines are type|category|start,end. Start and end are fractions of
                    // the audio length and are multiplied by fileLength further down. The continue
                    // in the E case moves to the next line, which has the same effect as break
                    // here.
                    if (tokens.Length == 3)
                    {
                        switch (tokens[0])
                        {
                            case "E":
                                emotionCategories.Add(int.Parse(tokens[1]));
                                string[] emotionPlayTokens = tokens[2].Split(',');
                                emotionRanges.Add(new Vector2(float.Parse(emotionPlayTokens[0]), float.Parse(emotionPlayTokens[1])));
                                continue;
                            case "A":
                                attentionCategories.Add(int.Parse(tokens[1]));
                                string[] attentionPlayTokens = tokens[2].Split(',');
                                attentionRanges.Add(new Vector2(float.Parse(attentionPlayTokens[0]), float.Parse(attentionPlayTokens[1])));
                                break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Debug.Log("Failed to load annotation...");
                Debug.Log(e);
                continue;
            }
            finally
            {
                if (_csvReader != null)
                    _csvReader.Close();
            }

            Debug.Log("Emotion count: " + emotionCategories.Count);
            Debug.Log("Attention count: " + attentionCategories.Count);


            // Stays (0, 1) if the timestamp file has fewer than two lines. The end stays 1 if it
            // has exactly two.
            Vector2 timeRange = new Vector2(0, 1);
            // Load timestamp annotation file
            try
            {
                _csvReader = new StreamReader(_dirs[i] + kFileNameTimestampAnnotated);

                // The first line is skipped. The first comma field of the second line is the start
                // time, and that of the last line is the end time.
                if ((_line = _csvReader.ReadLine()) != null)
                {
                    // Get start and end time
                    if ((_line = _csvReader.ReadLine()) != null)
                    {
                        string[] tokens = _line.Split(',');
                        timeRange.x = float.Parse(tokens[0]);

                        // Read all the way until the end
                        while ((_line = _csvReader.ReadLine()) != null)
                        {
                            tokens = _line.Split(',');
                            timeRange.y = float.Parse(tokens[0]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Failed to load timestamp annotated...");
                Debug.Log(e);
                continue;
            }
            finally
            {
                if (_csvReader != null)
                    _csvReader.Close();
            }

            // Get sound file length
            float fileLength = 0;
            // The coroutine yields here until the clip loads, so the session loop spans several
            // frames. On a network error fileLength stays 0, and every annotation range then
            // collapses onto the lookup for time 0.
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + _dirs[i] + kFileNameAudio, AudioType.WAV))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    fileLength = clip.length;
                }
            }

            // Write to timeAnnotated v2.0
            // Create a soft annotated timeRange
            // Array of short time annotations for velocity calculations
            // Format:
            // [time, emotion annotation, emotion type, attention annotation, attention type, quatX, ...,quatW, eulerX, ...,eulerZ, differenceQuatX, ...,differenceQuatW, differenceEulerX, ...differenceEulerZ, pressures]
            try
            {
                _csvWriter = new StreamWriter(_dirs[i] + kFileNameTimestampAnnotatedV2);

                // Make annotations with no length
                int[,] annotationTimeStamps = new int[2, timeStamps.Length];

                for (int j = 0; j < emotionCategories.Count; j++)
                {
                    // Fractions become seconds through the audio length. BinarySearch returns the
                    // complement of the insertion point when there is no exact match, so this
                    // undoes that; an exact hit gives a negative value, turned back into its index.
                    int startIndex = -Array.BinarySearch(timeStamps, emotionRanges[j].x * fileLength) - 1;
                    // Example with times 0.0, 0.1 and 0.2: a target of 0.15 gives 2, an exact 0.1
                    // gives 1, and 5 gives 3, which is clamped to 2.
                    startIndex = startIndex < 0 ? -startIndex - 1 : startIndex < timeStamps.Length ? startIndex : timeStamps.Length - 1;
                    int endIndex = -Array.BinarySearch(timeStamps, emotionRanges[j].y * fileLength) - 1;
                    endIndex = endIndex < 0 ? -endIndex - 1 : endIndex < timeStamps.Length ? endIndex : timeStamps.Length - 1;
                    int category = emotionCategories[j];
                    for (int k = startIndex; k <= endIndex; k++)
                    {
                        annotationTimeStamps[0, k] = category;
                    }
                }

                // The same lookup for the attention track, filling row 1.
                for (int j = 0; j < attentionCategories.Count; j++)
                {
                    int startIndex = -Array.BinarySearch(timeStamps, attentionRanges[j].x * fileLength) - 1;
                    startIndex = startIndex < 0 ? -startIndex - 1 : startIndex < timeStamps.Length ? startIndex : timeStamps.Length - 1;
                    int endIndex = -Array.BinarySearch(timeStamps, attentionRanges[j].y * fileLength) - 1;
                    endIndex = endIndex < 0 ? -endIndex - 1 : endIndex < timeStamps.Length ? endIndex : timeStamps.Length - 1;
                    int category = attentionCategories[j];
                    for (int k = startIndex; k <= endIndex; k++)
                    {
                        annotationTimeStamps[1, k] = category;
                    }
                }

                Debug.Log("Time Range start: " + timeRange.x + ", end: " + timeRange.y);

                Debug.Log("Timestamp count: " + timeStamps.Length);
                // Unlike the lookups above, a start or end time with no exact match in timeStamps
                // maps to index 0. An end of 0 means only the header is written.
                int timeRangeStart = Array.BinarySearch(timeStamps, timeRange.x);
                timeRangeStart = timeRangeStart < 0 ? 0 : timeRangeStart < timeStamps.Length ? timeRangeStart : timeStamps.Length - 1;
                int timeRangeEnd = Array.BinarySearch(timeStamps, timeRange.y);
                timeRangeEnd = timeRangeEnd < 0 ? 0 : timeRangeEnd < timeStamps.Length ? timeRangeEnd : timeStamps.Length - 1;

                // Zero starting point
                float[] zeroVals = new float[kNumPressures];
                List<int> searchingIndexes = new List<int>();
                for (int j = 0; j < kNumPressures; j++)
                {
                    // Starts high so that any reading below it replaces it. A channel that never
                    // reads below 9999 keeps 9999.
                    zeroVals[j] = 9999;
                    searchingIndexes.Add(j);
                }

                // Loop through each timestamps
                for (int j = 0; j < timeStamps.Length; j++)
                {
                    // Go through the index's the need to be checked
                    for (int k = 0; k < searchingIndexes.Count; k++)
                    {
                        int idx = searchingIndexes[k];
                        if (pressures[j][idx] < zeroVals[idx])
                        {
                            zeroVals[idx] = pressures[j][idx];
                            // A channel whose minimum reaches exactly 0 is dropped from the scan.
                            // The k-- stops the next channel from being skipped after RemoveAt.
                            if (zeroVals[idx] == 0)
                            {
                                // We found the min
                                searchingIndexes.RemoveAt(k);
                                k--;
                            }
                        }

                        if (searchingIndexes.Count == 0)
                            break;
                    }
                }


                float time;
                // Output time starts at the first sample of the range.
                time = timeStamps[timeRangeStart];
                _csvWriter.WriteLine(CsvHeader());
                // Only analyze between time range on the audio clip
                for (int j = timeRangeStart; j < timeRangeEnd; )
                {
                    // Seek to the samples on either side of the output time; past the range it ends
                    while (j < timeRangeEnd && time > timeStamps[j + 1])
                    {
                        j++;
                    }
                    if (j == timeRangeEnd)
                        break;
                    // Example: samples at 1.00 and 1.04 with time 1.01 give a fraction of 0.25.
                    float fraction = (time - timeStamps[j]) / (timeStamps[j + 1] - timeStamps[j]);
                    // Labels are not interpolated; they come from the nearer sample. A fraction of
                    // 0.25 uses j, and 0.75 uses j + 1.
                    int annotationIndex = fraction < 0.5f ? j : j + 1;

                    // line = time, emotion annotation, emotion type, attention annotation, attention type, euler x, ..., y, z, differenceEuler x, ..., diff y, diff z, pressures...
                    string line = time + ",";
                    // Each track is written twice: first as its enum name, then as its integer.
                    line += (EmotionChoices)annotationTimeStamps[0, annotationIndex] + "," + annotationTimeStamps[0, annotationIndex] + ",";
                    line += (AttentionChoices)annotationTimeStamps[1, annotationIndex] + "," + annotationTimeStamps[1, annotationIndex] + ",";

                    // Record euler rotations
                    Quaternion lerpQuat = Quaternion.Lerp(rots[j], rots[j + 1], fraction);
                    line += lerpQuat.x + "," + lerpQuat.y + "," + lerpQuat.z + "," + lerpQuat.w + ",";
                    Vector3 euler = lerpQuat.eulerAngles;
                    line += euler.x + "," + euler.y + "," + euler.z + ",";

                    // Quat difference with first value being 0s
                    if (time == timeStamps[timeRangeStart])
                        line += "0,0,0,1,0,0,0";
                    else
                    {
                        // Compute diff
                        Quaternion diffQuat = lerpQuat * Quaternion.Inverse(_prevQuat);
                        euler = diffQuat.eulerAngles / kTimestep;
                        // Rebuilds a quaternion from the scaled angles, which are the values the
                        // Quat Diff columns receive.
                        diffQuat = Quaternion.Euler(euler);
                        line += diffQuat.x + "," + diffQuat.y + "," + diffQuat.z + "," + diffQuat.w + ",";
                        line += euler.x + "," + euler.y + "," + euler.z;
                    }

                    // Carried to the next row. Because each session's first row ignores it, the
                    // value left over from a previous session is never used.
                    _prevQuat = lerpQuat;

                    // Interpolate the pressures
                    for (int k = 0; k < kNumPressures; k++)
                    {
                        // Example: with a baseline of 12, samples of 20 and 30, and a fraction of
                        // 0.25, the output is 8 + 0.25 × 10 = 10.5.
                        line += "," + Mathf.Lerp(pressures[j][k] - zeroVals[k], pressures[j + 1][k] - zeroVals[k], fraction);
                    }
                    _csvWriter.WriteLine(line);
                    // Time accumulates by repeated float addition of kTimestep rather than being
                    // computed from a row count.
                    time += kTimestep;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                Debug.Log("Failed to save timestamp annotation file");
            }
            finally
            {
                if (_csvWriter != null)
                    _csvWriter.Close();
            }
        }
        // Runs only after every session has been attempted, so the merge sees all the freshly
        // written tables.
        WriteCombinedFiles();
    }

    void WriteCombinedFiles()
    {
        // Declared before the try so that finally can close whichever writers were opened.
        StreamWriter shopWriter = null, mazeWriter=null, DSSWriter=null, gyroWriter=null, pTypeWriter=null;
        StreamWriter[] allPWriters = null;

        // All data combined
        try
        {
            // The Combined subfolder must already exist. If it does not, StreamWriter throws, the
            // outer catch logs the error, and no combined file is written.
            _csvWriter = new StreamWriter(_baseDir + @"\Combined\AllData.txt");
            _csvWriter.WriteLine(CsvHeader());

            shopWriter = new StreamWriter(_baseDir + @"\Combined\Shopping.txt");
            shopWriter.WriteLine(CsvHeader());

            mazeWriter = new StreamWriter(_baseDir + @"\Combined\Maze.txt");
            mazeWriter.WriteLine(CsvHeader());

            DSSWriter = new StreamWriter(_baseDir + @"\Combined\DSS.txt");
            DSSWriter.WriteLine(CsvHeader());

            gyroWriter = new StreamWriter(_baseDir + @"\Combined\Gyro.txt");
            gyroWriter.WriteLine(CsvHeader());

            // Indexed by the Activity value, so this order must match the enum: Shop, Maze, DSS.
            allPWriters = new StreamWriter[] { shopWriter, mazeWriter, DSSWriter };

            // Used for writing out all files of a specific participant
            string pNum = "-";
            // The "-" placeholder makes the first participant number open a file. If an activity
            // name is not recognised, the previous session's activity stays in effect.
            Activity currActivity = Activity.Shop;

            for (int i = 0; i < _dirs.Length; i++)
            {
                // Sessions without PTNum.txt are left out of every combined file.
                if (File.Exists(_dirs[i] + kFileNameParticipantTypeNumbers))
                {
                    // Get type
                    _csvReader = new StreamReader(_dirs[i] + kFileNameParticipantTypeNumbers);
                    if ((_line = _csvReader.ReadLine()) != null)
                    {
                        string[] tokens = _line.Split(',');
                        // Sessions of one participant must be adjacent in _dirs order. If a number
                        // comes back after a different one, this reopens that participant's file
                        // and overwrites it.
                        if (pNum != tokens[0])
                        {
                            // Close current pWrite and create another
                            pNum = tokens[0];
                            if (pTypeWriter != null)
                                pTypeWriter.Close();

                            pTypeWriter = new StreamWriter(_baseDir + @"\Combined\Participant" + pNum + ".txt");
                            pTypeWriter.WriteLine(CsvHeader());
                        }

                        switch (tokens[1])
                        {
                            case "Shop":
                                currActivity = Activity.Shop; break;
                            case "Maze":
                                currActivity = Activity.Maze; break;
                            case "DSS":
                                currActivity = Activity.DSS; break;
                        }

                    }
                    _csvReader.Close();

                    // Iterate over the file
                    try
                    {
                        _csvReader = new StreamReader(_dirs[i] + kFileNameTimestampAnnotatedV2);
                        // Skips the session table's header line; each combined file already has
                        // one.
                        if ((_line = _csvReader.ReadLine()) != null)
                        {
                            while ((_line = _csvReader.ReadLine()) != null)
                            {
                                _csvWriter.WriteLine(_line);
                                pTypeWriter.WriteLine(_line);
                                allPWriters[(int)currActivity].WriteLine(_line);

                                // Gyro receives the Maze and DSS sessions, that is, every activity
                                // except Shop.
                                if((int)currActivity > 0)
                                    gyroWriter.WriteLine(_line);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                        Debug.Log("Failed to load timestamp annotation v2 file");
                    }
                    finally
                    {
                        if (_csvReader != null)
                            _csvReader.Close();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.Log("Failed to save all data combined file");
        }
        finally
        {
            // Flushes and closes every writer that was opened, whether or not the merge failed.
            if (_csvWriter != null)
            {
                _csvWriter.Flush();
                _csvWriter.Close();
            }
            if (pTypeWriter != null)
            {
                pTypeWriter.Flush();
                pTypeWriter.Close();
            }
            if (shopWriter != null)
            {
                shopWriter.Flush();
                shopWriter.Close();
            }
            if (mazeWriter != null)
            {
                mazeWriter.Flush();
                mazeWriter.Close();
            }
            if (DSSWriter != null)
            {
                DSSWriter.Flush();
                DSSWriter.Close();
            }
            if (gyroWriter != null)
            {
                gyroWriter.Flush();
                gyroWriter.Close();
            }
        }
    }

    /// <summary>
    /// Column names shared by the session tables and every combined file. The header ends with a
    /// comma, while data rows do not.
    /// </summary>
    private string CsvHeader()
    {
        string line = "Time,Emotion Human Readable,Emotion Machine Readable,Attention Human Readable,Attention Machine Readable,";
        line += "Quaternion X,Quaternion Y,Quaternion Z,Quaternion W,Euler X,Euler Y,Euler Z,Quat Diff X,Quat Diff Y,Quat Diff Z,Quat Diff W,Euler Diff X,Euler Diff Y,Euler Diff Z,";
        // 14 × 7 = 98 pressure names, matching kNumPressures and the pressure values on each data
        // row.
        for (int i = 0; i < 14; i++)
        {
            for (int k = 0; k < 7; k++)
            {
                line += "Pressure " + i + "-" + k + ",";
            }
        }

        return line;
    }
}
