using System;

internal sealed partial class DownloadHandler
{
    private readonly object _lock = new();
    private bool _started;

    /// <summary>
    /// Hands on the bytes downloaded so far, and from now on every piece as it arrives.
    /// </summary>
    public void Start()
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            _started = true;
            _buffer.Read(HandOn);
        }
    }

    /// <summary>
    /// Called by BASS with each downloaded piece, and with no data at the end of the download.
    /// Pieces wait in the buffer until playback starts.
    /// </summary>
    private void OnDownloadData(IntPtr buffer, int length, IntPtr user)
    {
        lock (_lock)
        {
            if (_disposed || buffer == IntPtr.Zero || length <= 0)
            {
                LogDiagnostic("Download ended", length);
                return;
            }

            if (_started)
            {
                _buffer.WriteAndRead(buffer, length, HandOn);
            }
            else
            {
                _buffer.Write(buffer, length);
            }
        }
    }

    private int HandOn(ReadOnlyMemory<byte> memory)
    {
        _streamContext.Session.DataDownloaded(memory);
        return memory.Length;
    }
}
