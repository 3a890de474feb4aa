// Stand-in for Unity's audio and its file loading: no sound is played; a clip knows its length,
// and a source's time runs while it plays.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        WAV
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private float _time;
        private float _playingSince = -1f;

        public AudioClip clip { get => _clip; set { _clip = value; _time = 0f; _playingSince = -1f; } }

        public float time
        {
            get => Elapsed();
            set
            {
                _time = Math.Max(0f, Math.Min(value, _clip?.length ?? 0f));
                if (_playingSince >= 0f)
                {
                    _playingSince = Time.time;
                }
            }
        }

        private float Elapsed() => Math.Min(_time + (_playingSince >= 0f ? Time.time - _playingSince : 0f), _clip?.length ?? 0f);

        public void Play()
        {
            if (_clip != null)
            {
                _playingSince = Time.time;
            }
        }

        public void Pause()
        {
            _time = Elapsed();
            _playingSince = -1f;
        }

        public void UnPause() => Play();

        public void Stop()
        {
            _time = 0f;
            _playingSince = -1f;
        }
    }

    namespace Networking
    {
        public class DownloadHandler
        {
        }

        public class DownloadHandlerAudioClip : DownloadHandler
        {
            internal AudioClip _clip;

            public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler)._clip;
        }

        public class UnityWebRequestAsyncOperation : AsyncOperation
        {
            /// <summary>
            /// The operation is done as soon as it exists, because SendWebRequest reads the file
            /// before returning; Unity's request runs over later frames.
            /// </summary>
            internal UnityWebRequestAsyncOperation() => isDone = true;
        }

        public class UnityWebRequest : IDisposable
        {
            private readonly string _uri;

            internal UnityWebRequest(string uri, DownloadHandler handler)
            {
                _uri = uri;
                downloadHandler = handler;
            }

            public DownloadHandler downloadHandler { get; }

            public bool isNetworkError { get; private set; }

            public string error { get; private set; }

            /// <summary>
            /// Reads a local WAV file's RIFF header for the clip's length; a missing or unreadable
            /// file is a network error.
            /// </summary>
            public UnityWebRequestAsyncOperation SendWebRequest()
            {
                try
                {
                    string path = _uri.StartsWith("file://") ? _uri.Substring("file://".Length) : _uri;
                    ((DownloadHandlerAudioClip)downloadHandler)._clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path), length = WavLength(path) };
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = $"Cannot read {_uri}: {e.Message}";
                }
                return new UnityWebRequestAsyncOperation();
            }

            private static float WavLength(string path)
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (Tag(reader) != "RIFF" || reader.ReadInt32() < 0 || Tag(reader) != "WAVE")
                    {
                        throw new InvalidDataException("Not a WAV file.");
                    }
                    int channels = 0, rate = 0, bits = 0;
                    while (true)
                    {
                        string tag = Tag(reader);
                        int size = reader.ReadInt32();
                        if (tag == "fmt ")
                        {
                            reader.ReadInt16();
                            channels = reader.ReadInt16();
                            rate = reader.ReadInt32();
                            reader.ReadBytes(6);
                            bits = reader.ReadInt16();
                            reader.ReadBytes(size - 16);
                        }
                        else if (tag == "data")
                        {
                            if (channels <= 0 || rate <= 0 || bits <= 0)
                            {
                                throw new InvalidDataException("WAV data before its format.");
                            }
                            return (float)size / (channels * bits / 8) / rate;
                        }
                        else
                        {
                            reader.ReadBytes(size + size % 2);
                        }
                    }
                }
            }

            private static string Tag(BinaryReader reader)
            {
                byte[] tag = reader.ReadBytes(4);
                if (tag.Length < 4)
                {
                    throw new EndOfStreamException("WAV header cut short.");
                }
                return Encoding.ASCII.GetString(tag);
            }

            /// <summary>
            /// Releases nothing; Unity's Dispose frees the request's native resources.
            /// </summary>
            public void Dispose()
            {
            }
        }

        public static class UnityWebRequestMultimedia
        {
            /// <summary>
            /// The audio type is ignored and the file is always parsed as WAV; Unity decodes by the
            /// type given.
            /// </summary>
            public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip());
        }
    }
}
