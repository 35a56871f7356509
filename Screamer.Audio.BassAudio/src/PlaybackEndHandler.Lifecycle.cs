using System;
using ManagedBass;
using Screamer.Core.Services.Tasks;

internal sealed partial class PlaybackEndHandler
{
    private SyncProcedure? _endProcedure;
    private int _endSync;

    /// <summary>
    /// Watches for the end of the decoding stream, which moves on to the next source.
    /// </summary>
    public void BeginPlayback()
    {
        _endProcedure ??= (_, _, _, _) =>
        {
            _endCount++;
            SafeTask.Run(HandlePlaybackEndAsync, _logger);
        };
        _endSync = Bass.ChannelSetSync(_session.GetDecodingStreamHandle(), SyncFlags.End, 0, _endProcedure);
    }

    public void EndPlayback()
    {
        if (_endSync != 0)
        {
            Bass.ChannelRemoveSync(_session.GetDecodingStreamHandle(), _endSync);
            _endSync = 0;
        }
    }
}
