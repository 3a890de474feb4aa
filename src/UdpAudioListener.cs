using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Receives the phone's microphone: each datagram is 16-bit little-endian mono PCM at 44100 Hz.
/// While recording, the samples go into the session's WAV file.
/// </summary>
public class UdpAudioListener : UdpListener
{
    private const int kSampleRate = 44100;
    private const int kHeaderSize = 44;

    protected override void OnStart()
    {
        _name = "UDP Audio";
        _port = 8011;
        _isMultipartDatagram = false;
    }

    protected override List<byte[]> ParseData()
    {
        return new List<byte[]> { GetNextBytes(_datagram.Length) };
    }

    // The sound is recorded only; nothing plays it live.
    protected override void UnitySafeDataUsage(List<byte[]> data)
    {
    }

    /// <summary>
    /// Starts the WAV file with an empty data chunk.
    /// </summary>
    protected override void CreateNewFiles()
    {
        using (BinaryWriter writer = new BinaryWriter(File.Create(_fileDir + PhoneOrientationAndScreen.kFileNameAudio)))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(kHeaderSize - 8);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(kSampleRate);
            writer.Write(kSampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(0);
        }
    }

    /// <summary>
    /// Appends the samples and updates the sizes in the header.
    /// </summary>
    protected override void SaveOneDataSet(List<byte[]> data)
    {
        using (FileStream file = new FileStream(_fileDir + PhoneOrientationAndScreen.kFileNameAudio, FileMode.Open))
        using (BinaryWriter writer = new BinaryWriter(file))
        {
            file.Seek(0, SeekOrigin.End);
            writer.Write(data[0]);
            int dataSize = (int)file.Length - kHeaderSize;
            file.Seek(4, SeekOrigin.Begin);
            writer.Write(dataSize + kHeaderSize - 8);
            file.Seek(40, SeekOrigin.Begin);
            writer.Write(dataSize);
        }
    }
}
