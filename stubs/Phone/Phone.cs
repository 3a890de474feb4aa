// Stand-in for the phone: streams a session to the recorder over UDP as the phone's app would.
//   Phone.exe frames FILE [HOST]  one dataset a line of FILE, "x,y,z,w|p0,...,p97|orientation|picture file or empty",
//                                 in fragments of at most 8000 bytes, about 30 a second (port 8010)
//   Phone.exe audio WAV [HOST]    the WAV's 16-bit mono samples, in real time (port 8011)
//   Phone.exe stop [HOST]         asks the recorder to stop (TCP port 8012)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class Phone
{
    private const int kMaxDatagram = 8000;

    public static int Main(string[] args)
    {
        if (args.Length < 1 || (args[0] != "stop" && args.Length < 2))
        {
            Console.Error.WriteLine("usage: Phone.exe frames FILE [HOST] | audio WAV [HOST] | stop [HOST]");
            return 2;
        }
        string host = args[0] == "stop" ? (args.Length > 1 ? args[1] : "127.0.0.1") : (args.Length > 2 ? args[2] : "127.0.0.1");
        switch (args[0])
        {
            case "frames":
                using (var udp = new UdpClient())
                {
                    // Dataset ids go on from run to run, as a phone's do while it keeps streaming.
                    int id = Environment.TickCount & int.MaxValue;
                    foreach (string line in File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0))
                    {
                        foreach (byte[] datagram in Fragments(id++, Dataset(line, Path.GetDirectoryName(Path.GetFullPath(args[1])))))
                        {
                            udp.Send(datagram, datagram.Length, host, 8010);
                        }
                        Thread.Sleep(33);
                    }
                }
                return 0;
            case "audio":
                byte[] samples = WavSamples(args[1]);
                using (var udp = new UdpClient())
                {
                    // 1470 samples: a thirtieth of a second at 44100 Hz.
                    for (int start = 0; start < samples.Length; start += 2940)
                    {
                        byte[] datagram = samples.Skip(start).Take(2940).ToArray();
                        udp.Send(datagram, datagram.Length, host, 8011);
                        Thread.Sleep(33);
                    }
                }
                return 0;
            case "stop":
                using (var tcp = new TcpClient(host, 8012))
                {
                    byte[] stop = Encoding.ASCII.GetBytes("stop\n");
                    tcp.GetStream().Write(stop, 0, stop.Length);
                }
                return 0;
            default:
                Console.Error.WriteLine("unknown command " + args[0]);
                return 2;
        }
    }

    /// <summary>
    /// The four fields of a frame: quaternion and pressures as big-endian floats, orientation as a
    /// big-endian int, the picture's bytes.
    /// </summary>
    private static byte[][] Dataset(string line, string folder)
    {
        string[] parts = line.Split('|');
        byte[] Floats(string text) => text.Split(',').SelectMany(v => BigEndian(BitConverter.GetBytes(float.Parse(v, CultureInfo.InvariantCulture)))).ToArray();
        return new[]
        {
            Floats(parts[0]),
            Floats(parts[1]),
            BigEndian(BitConverter.GetBytes(int.Parse(parts[2]))),
            parts[3].Length > 0 ? File.ReadAllBytes(Path.Combine(folder, parts[3])) : new byte[0],
        };
    }

    /// <summary>
    /// Each fragment: dataset id, fragment count and index, then its piece of every field, each
    /// as a length and bytes.
    /// </summary>
    private static IEnumerable<byte[]> Fragments(int id, byte[][] fields)
    {
        int room = kMaxDatagram - 12 - 4 * fields.Length;
        int count = Math.Max(1, (fields.Sum(f => f.Length) + room - fields.Length - 1) / (room - fields.Length));
        for (int index = 0; index < count; index++)
        {
            var datagram = new List<byte>();
            foreach (int header in new[] { id, count, index })
            {
                datagram.AddRange(BigEndian(BitConverter.GetBytes(header)));
            }
            foreach (byte[] field in fields)
            {
                int piece = (field.Length + count - 1) / count;
                byte[] bytes = field.Skip(index * piece).Take(piece).ToArray();
                datagram.AddRange(BigEndian(BitConverter.GetBytes(bytes.Length)));
                datagram.AddRange(bytes);
            }
            yield return datagram.ToArray();
        }
    }

    private static byte[] BigEndian(byte[] bytes) => BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;

    /// <summary>
    /// The bytes of a WAV file's data chunk.
    /// </summary>
    private static byte[] WavSamples(string path)
    {
        byte[] wav = File.ReadAllBytes(path);
        for (int pos = 12; pos + 8 <= wav.Length; pos += 8 + BitConverter.ToInt32(wav, pos + 4))
        {
            if (Encoding.ASCII.GetString(wav, pos, 4) == "data")
            {
                return wav.Skip(pos + 8).Take(BitConverter.ToInt32(wav, pos + 4)).ToArray();
            }
        }
        throw new InvalidDataException("No data chunk in " + path);
    }
}
