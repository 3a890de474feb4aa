/*
 * Scores analyst answer files and writes a summary. On awake it lists the subfolders of the
 * AnalystAnswers directory under Documents. Each subfolder that holds files counts as one analyst,
 * and each file in it as one session. A file's first line keys the session, and its later lines
 * are E or A records. Per-session counts are summed for each analyst and across all analysts. The
 * results are logged and written to AnalystAccuracy.txt in the same directory, all synchronously
 * inside Awake.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class CompileAnalystAnswers : MonoBehaviour
{
    /// <summary>
    /// Tallies for one session: how many E and A lines were counted, how many of those matched, and
    /// the ratios derived from them.
    /// </summary>
    private struct DataAccuracy
    {
        public string date;
        public int emoCount;
        public int emoRight;
        public int attCount;
        public int attRight;
        public float emoAcc;
        public float attAcc;
        public float totalAcc;
    }

    /// <summary>
    /// The outer list has one entry per analyst folder that holds files. The inner list has one
    /// entry per distinct first line among that folder's files.
    /// </summary>
    private List<List<DataAccuracy>> allAnalystDataAcc;

    // File IO
    StreamReader _csvReader;
    StreamWriter _csvWriter;

    private const string kRecordDir = @"\Remotion Data";
    private const string kAnalystAnswerDir = @"\AnalystAnswers";
    private const string kAnalystAccuracy = @"\AnalystAccuracy.txt";


    private string _baseDir;
    private string[] _dirs;

    void Awake()
    {
        _baseDir = (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + kRecordDir + kAnalystAnswerDir);
        // GetDirectories throws if the directory is missing, so Awake fails before any file is
        // read.
        _dirs = Directory.GetDirectories(_baseDir);
        allAnalystDataAcc = new List<List<DataAccuracy>>();

        AnalyzeAnalystAnswers();
    }

    private void AnalyzeAnalystAnswers()
    {
        for (int i = 0; i < _dirs.Length; i++)
        {
            string[] files = Directory.GetFiles(_dirs[i]);
            if(files.Length > 0)
            {
                List<DataAccuracy> analystDataAcc = new List<DataAccuracy>();
                for (int k = 0; k < files.Length; k++)
                {
                    _csvReader = new StreamReader(files[k]);
                    string line;
                    // An empty file adds no entry to the list.
                    if ((line = _csvReader.ReadLine()) != null)
                    {
                        DataAccuracy dataAcc = new DataAccuracy();
                        dataAcc.date = line;

                        // A later file with the same first line replaces the earlier one. The old
                        // entry is removed before the new one is appended, so each first line
                        // counts once per analyst.
                        for(int p = 0; p < analystDataAcc.Count; p++)
                        {
                            if (analystDataAcc[p].date.Equals(dataAcc.date))
                            {
                                analystDataAcc.RemoveAt(p);
                                break;
                            }
                        }

                        while ((line = _csvReader.ReadLine()) != null)
                        {
                            // Fields are split on '|'. The first field picks the track, and lines
                            // with any other first field are ignored.
                            string[] tokens = line.Split('|');

                            switch (tokens[0])
                            {
                                case "E":
                                    // A line whose third field is "0" is not counted. Otherwise it
                                    // counts as right only when its second and third fields are
                                    // identical strings, so "2" and "02" do not match.
                                    if (tokens[2] != "0")
                                    {
                                        dataAcc.emoCount += 1;
                                        if (tokens[1].Equals(tokens[2]))
                                            dataAcc.emoRight += 1;
                                    }
                                    break;
                                case "A":
                                    if (tokens[2] != "0")
                                    {
                                        dataAcc.attCount += 1;
                                        if (tokens[1].Equals(tokens[2]))
                                            dataAcc.attRight += 1;
                                    }
                                    break;
                            }
                        }

                        // Float division, so a session with no counted emotion lines gets NaN
                        // (0/0) here instead of an exception. totalAcc pools both tracks: 3 of 4
                        // emotion and 1 of 4 attention give 4/8 = 0.5.
                        dataAcc.emoAcc = (float)dataAcc.emoRight / (float)dataAcc.emoCount;
                        dataAcc.attAcc = (float)dataAcc.attRight / (float)dataAcc.attCount;
                        dataAcc.totalAcc = (float)(dataAcc.emoRight + dataAcc.attRight) / 
                            (float)(dataAcc.emoCount + dataAcc.attCount);

                        analystDataAcc.Add(dataAcc);
                    }
                    _csvReader.Close();
                }
                allAnalystDataAcc.Add(analystDataAcc);
            }
        }

        // The summary sums raw counts instead of averaging per-session ratios, so sessions with
        // more counted lines weigh more.
        int totalEmotionLength = 0, totalEmotionRight = 0;
        int totalAttentionLength = 0, totalAttentionRight = 0;
        List<float> analystEmoAccuracy = new List<float>();
        List<float> analystAttAccuracy = new List<float>();
        for (int i = 0; i < allAnalystDataAcc.Count; i++)
        {
            int analystEmotionRight = 0;
            int analystEmotionLength = 0;
            int analystAttentionRight = 0;
            int analystAttentionLength = 0;

            List<DataAccuracy> analystData = allAnalystDataAcc[i];

            for (int p = 0; p < analystData.Count; p++)
            {
                analystEmotionLength += analystData[p].emoCount;
                analystEmotionRight += analystData[p].emoRight;
                analystAttentionLength += analystData[p].attCount;
                analystAttentionRight += analystData[p].attRight;
            }

            // Example: sessions with 3 of 4 and 1 of 1 right give 4/5 = 0.8 for this analyst, not
            // the 0.875 mean of the two ratios.
            analystEmoAccuracy.Add((float)analystEmotionRight / (float)analystEmotionLength);
            analystAttAccuracy.Add((float)analystAttentionRight / (float)analystAttentionLength);

            totalEmotionLength += analystEmotionLength;
            totalEmotionRight += analystEmotionRight;
            totalAttentionLength += analystAttentionLength;
            totalAttentionRight += analystAttentionRight;
        }

        // Pooled over every counted line of every analyst.
        float emoAccuracy = (float)totalEmotionRight / (float)totalEmotionLength;
        float attAccuracy = (float)totalAttentionRight / (float)totalAttentionLength;

        try
        {
            // Overwrites any earlier summary. Analyst i in the output is the i-th folder with
            // files, in the order GetDirectories returned.
            _csvWriter = new StreamWriter(_baseDir + kAnalystAccuracy);
            
            for (int i = 0; i < analystEmoAccuracy.Count; i++)
            {
                Debug.Log("Analyst " + i + " Total Emotion Accuracy: " + analystEmoAccuracy[i]);
                _csvWriter.WriteLine("Analyst " + i + " Total Emotion Accuracy: " + analystEmoAccuracy[i]);

                Debug.Log("Analyst " + i + " Total Attention Accuracy: " + analystAttAccuracy[i]);
                _csvWriter.WriteLine("Analyst " + i + " Total Attention Accuracy: " + analystAttAccuracy[i]);
            }

            Debug.Log("All Analyst Total Emotion Accuracy: " + emoAccuracy);
            _csvWriter.WriteLine("All Analyst Total Emotion Accuracy: " + emoAccuracy);

            Debug.Log("All Analyst Total Attention Accuracy: " + attAccuracy);
            _csvWriter.WriteLine("All Analyst Total Attention Accuracy: " + attAccuracy);
        }
        catch(Exception e)
        {
            Debug.Log(e);
            Debug.Log("Failed to save timestamp annotation file");
        }
        finally
        {
            // Closes the writer even when a write failed part way through.
            if (_csvWriter != null)
                _csvWriter.Close();
        }
    }
}
