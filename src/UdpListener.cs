/*
 * Base for components that receive datasets over UDP. Each dataset is a list of byte arrays built
 * by the subclass's ParseData, and it may arrive split across numbered fragments. The
 * RecieveDatagram callback reassembles fragments. While recording it queues each dataset for a
 * background saver that calls SaveOneDataSet; otherwise it flags the dataset as ready. The UdpCor
 * coroutine waits for that flag and passes a copy of the latest dataset to UnitySafeDataUsage on
 * the main thread. GetNextInt and GetNextBytes read fields and advance _datagramPos.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public abstract class UdpListener : MonoBehaviour
{
    /// <summary>
    /// Carries the client and its bound endpoint so that the callback can end one receive and start
    /// the next from AsyncState.
    /// </summary>
    struct UdpState
    {
        public UdpClient client;
        public IPEndPoint endPoint;
    }

    protected string _name = "UDP";
    protected int _port = 8010;

    // networking
    bool _connected;
    UdpClient _client;
    UdpState _state;

    bool _readyToGetFrame;

    protected byte[] _datagram;
    protected int _datagramPos;
    protected bool _isMultipartDatagram;

    /// <summary>
    /// The -1 values mean no fragment has been accepted, so the next fragment taken must have index
    /// 0.
    /// </summary>
    int _datagramID = -1;
    int _datagramSubTotal = -1;
    int _datagramSubIndex = -1;
    /// <summary>
    /// Holds one growing byte list per dataset field, filled across fragments.
    /// </summary>
    List<List<byte>> _bytesCombined = new List<List<byte>>();

    List<byte[]> _latestBytes = new List<byte[]>();

    protected long _startTime;

    ConcurrentQueue<List<byte[]>> _bytesQueue = new ConcurrentQueue<List<byte[]>>();
    bool _isRecording;

    bool _stop;

    protected static string _fileDir;

    const int kI32FByteCount = sizeof(Int32);
    protected const string kRecordDir = "/Remotion Data";

    protected abstract void OnStart();
    protected abstract void SaveOneDataSet(List<byte[]> data);
    protected abstract void UnitySafeDataUsage(List<byte[]> data);
    protected abstract List<byte[]> ParseData();

    void Start()
    {
        OnStart();
        // OnStart runs before the coroutine binds the socket, so subclasses can set _port and
        // _name there.
        StartCoroutine(UdpCor());
    }

    void OnDestroy()
    {
        _stop = true;
        if (_client != null)
        {
            _client.Close();
        }

        OnOnDestroy();
    }

    protected virtual void OnOnDestroy() { }

    IEnumerator UdpCor()
    {
        _readyToGetFrame = false;

        var endPoint = new IPEndPoint(IPAddress.Any, _port);
        _client = new UdpClient(endPoint);
        _state.client = _client;
        _state.endPoint = endPoint;
        _client.BeginReceive(new AsyncCallback(RecieveDatagram), _state);

        // The saver thread spins until _stop is set and marks each saved dataset as ready for
        // display. After stopping, it drains whatever is still queued so no dataset is lost.
        Loom.RunAsync(() =>
        {
            List<byte[]> data;
            while (!_stop)
            {
                if(_bytesQueue.TryDequeue(out data))
                {
                    SaveOneDataSet(data);
                    _readyToGetFrame = true;
                }
            }

            // make sure all data has been saved
            while(_bytesQueue.TryDequeue(out data))
            {
                SaveOneDataSet(data);
            }
        });

        // The coroutine waits one frame at a time until the first datagram arrives.
        while (!_connected)
        {
            yield return null;
        }

        Debug.Log($"{_name} Connected!");

        while (!_stop)
        {
            while(!_readyToGetFrame)
            {
                yield return null;
            }
            
            if ((!_stop))
            {
                List<byte[]> x = new List<byte[]>();
                // The callback replaces the list rather than changing it, so this one stays whole.
                List<byte[]> latestBytes = _latestBytes;
                for (int i = 0; i < latestBytes.Count; i++)
                {
                    // Passes copies, so the subclass shares no arrays with the dataset queued for
                    // the saver.
                    x.Add((byte[])latestBytes[i].Clone());
                }
                UnitySafeDataUsage(x);
                _readyToGetFrame = false; // so we dont recheck and rewrite the file
            }
        }
    }
    void RecieveDatagram( IAsyncResult result )
    {
		IPEndPoint receiveIPGroup = ((UdpState)result.AsyncState).endPoint;
        _datagram = ((UdpState)result.AsyncState).client.EndReceive( result, ref receiveIPGroup );

        if ( !_connected )
        {
            _connected = true;
        }

        _datagramPos = 0;

        bool gotNewDataset = false;

        try
        {
            // if it's a multipart datagram
            if ( _isMultipartDatagram )
            {
                // A fragment header holds three big-endian ints: id, total and index. A new id
                // restarts the expected index at 0. With a total of 3, fragments 0, 1, 2 complete
                // the dataset at index 2, since 2 + 1 == 3.
                int id = GetNextInt();
                if ( id != _datagramID )
                {
                    _datagramID = id;
                    _datagramSubIndex = -1;
                }
                _datagramSubTotal = GetNextInt();

                if ( GetNextInt() == _datagramSubIndex + 1 )
                {
                    _datagramSubIndex++;

                    List<byte[]> datagramData = ParseData();

                    if ( _datagramSubIndex == 0 )
                    {
                        // Fragment 0 sets the field count, and later fragments must match it or be
                        // rejected.
                        _bytesCombined = new List<List<byte>>();
                        for ( int i = 0; i < datagramData.Count; i++ )
                        {
                            _bytesCombined.Add( new List<byte>() );
                        }
                    }

                    if ( datagramData.Count != _bytesCombined.Count )
                    {
                        throw new ArgumentException( "Fragment field count does not match the dataset." );
                    }

                    // combine bytes into list
                    for ( int i = 0; i < datagramData.Count; i++ )
                    {
                        _bytesCombined[i].AddRange( datagramData[i] );
                    }

                    if ( _datagramSubIndex + 1 == _datagramSubTotal ) // if we have now got all fragments
                    {
                        // Each dataset gets a new list, so a queued one or one being copied is
                        // never changed afterwards.
                        List<byte[]> latestBytes = new List<byte[]>();

                        for ( int i = 0; i < datagramData.Count; i++ )
                        {
                            latestBytes.Add( _bytesCombined[i].ToArray() );
                        }

                        // The reference is swapped in one step, so the coroutine's snapshot never
                        // sees a half-built list.
                        _latestBytes = latestBytes;

                        gotNewDataset = true;
                    }
                }
                else
                {
                    // A missing or out-of-order fragment drops this dataset. Later fragments are
                    // ignored until an index-0 fragment arrives.
                    _datagramSubIndex = -1;
                }
            }
            else // if it's a single part datagram
            {
                _latestBytes = ParseData();

                gotNewDataset = true;
            }
        }
        catch ( ArgumentException e )
        {
            // drop the malformed datagram and any partially combined dataset
            Debug.LogWarning( $"{_name} dropped malformed datagram: {e.Message}" );
            // The read helpers throw ArgumentOutOfRangeException, a subclass of ArgumentException,
            // so short datagrams also land here.
            _datagramSubIndex = -1;
            gotNewDataset = false;
        }

        if ( gotNewDataset )
        {
            // While recording, the saver sets the ready flag after writing. Otherwise the dataset
            // is flagged here directly.
            if ( _isRecording )
            {
                _bytesQueue.Enqueue( _latestBytes );
            }
            else
            {
                _readyToGetFrame = true;
            }
        }

        _client.BeginReceive( new AsyncCallback( RecieveDatagram ), _state );
    }

    protected int GetNextInt()
    {
        // For example, a 10-byte datagram at position 8 fails because 8 > 10 - 4.
        if ( _datagram == null || _datagramPos < 0 || _datagramPos > _datagram.Length - kI32FByteCount )
        {
            throw new ArgumentOutOfRangeException( nameof( _datagramPos ), "Datagram too short for an integer field." );
        }
        var frag = new byte[kI32FByteCount];
        Array.Copy( _datagram, _datagramPos, frag, 0, kI32FByteCount );
        _datagramPos += kI32FByteCount;
        // Reversing the bytes before BitConverter reads the field big-endian on little-endian
        // hardware.
        Array.Reverse( frag );
        return BitConverter.ToInt32( frag, 0 );
    }

    protected byte[] GetNextBytes(int byteCount)
    {
        if (_datagram == null || byteCount < 0 || _datagramPos < 0 || byteCount > _datagram.Length - _datagramPos)
        {
            throw new ArgumentOutOfRangeException(nameof(byteCount), "Byte count exceeds the datagram.");
        }
        var frag = new byte[byteCount];
        Array.Copy(_datagram, _datagramPos, frag, 0, byteCount);
        _datagramPos += byteCount;
        return frag;
    }

    protected virtual void CreateNewFiles()
    {
    }

    public void StartRecording(long time, string dir)
    {
        _isRecording = true;
        _startTime = time;
        // _fileDir is static, so every UdpListener instance sees the directory set here.
        _fileDir = dir;

        // make sure we write the first frame (in case its paused)
        if (_isRecording)
        {
            // The subclass opens its output files here, before any queued dataset is saved.
            CreateNewFiles();
        }
    }

    public void StopRecording()
    {
        _isRecording = false;
    }

    public bool Stop
    {
        set
        {
            // Setting true ends the saver loop, which then drains the queue, and also ends the
            // display coroutine.
            _stop = value;
        }
    }

    public bool Connected
    {
        get
        {
            return _connected;
        }
    }
}
