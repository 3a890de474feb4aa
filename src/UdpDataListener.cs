using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Receives the phone's frames: the quaternion and the 98 pressures as big-endian floats, the
/// orientation as an int and the screen picture. Shows each on the phone and, while recording,
/// adds a row to the session's data file and writes the picture beside it.
/// </summary>
public class UdpDataListener : UdpListener
{
    private PhoneOrientationAndScreen _phone;
    private int _frame;

    protected override void OnStart()
    {
        _name = "UDP Data";
        _port = 8010;
        _isMultipartDatagram = true;
        _phone = GetComponent<PhoneOrientationAndScreen>();
    }

    /// <summary>
    /// Every field left in the datagram, each an int length and that many bytes.
    /// </summary>
    protected override List<byte[]> ParseData()
    {
        List<byte[]> fields = new List<byte[]>();
        while (_datagramPos < _datagram.Length)
        {
            fields.Add(GetNextBytes(GetNextInt()));
        }
        return fields;
    }

    protected override void UnitySafeDataUsage(List<byte[]> data)
    {
        float[] quaternion = Floats(data[0]);
        _phone.Rotation = new Quaternion(quaternion[0], quaternion[1], quaternion[2], quaternion[3]);
        _phone.Pressures = Floats(data[1]);
        _phone.ImageOrientation = (OrientationState)BitConverter.ToInt32(data[2].Reverse().ToArray(), 0);
        if (data[3].Length > 0)
        {
            _phone.ScreenDisplay = data[3];
        }
    }

    protected override void CreateNewFiles()
    {
        _frame = 0;
        File.WriteAllText(_fileDir + PhoneOrientationAndScreen.kFileNameData, string.Empty);
    }

    /// <summary>
    /// Row: frame|seconds since the start|picture path (empty without a picture)|x,y,z,w|98 pressures.
    /// </summary>
    protected override void SaveOneDataSet(List<byte[]> data)
    {
        string picture = string.Empty;
        if (data[3].Length > 0)
        {
            picture = _fileDir + "/" + _frame + ".jpg";
            File.WriteAllBytes(picture, data[3]);
        }
        float seconds = (float)(DateTime.Now.Ticks - _startTime) / TimeSpan.TicksPerSecond;
        File.AppendAllText(_fileDir + PhoneOrientationAndScreen.kFileNameData, _frame + "|" + seconds + "|" + picture + "|" +
            string.Join(",", Floats(data[0])) + "|" + string.Join(",", Floats(data[1])) + Environment.NewLine);
        _frame++;
    }

    private static float[] Floats(byte[] bytes)
    {
        float[] values = new float[bytes.Length / 4];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = BitConverter.ToSingle(bytes.Skip(i * 4).Take(4).Reverse().ToArray(), 0);
        }
        return values;
    }
}
