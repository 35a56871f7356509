using System;
using ManagedBass;
using Screamer.Core.Models;
using Screamer.Core.Services.Tasks;

internal sealed partial class PlaybackSyncHandler
{
    /// <summary>
    /// Watches the download of the decoding stream for stalls.
    /// </summary>
    public void BeginPlayback()
    {
        _syncHandle = Bass.ChannelSetSync(_session.GetDecodingStreamHandle(), SyncFlags.Stalled, 0, _syncProcedure);
        if (_syncHandle == 0)
        {
            LogProblem($"{nameof(Bass.ChannelSetSync)}: {Bass.LastError}");
        }
    }

    public void EndPlayback()
    {
        if (_syncHandle != 0)
        {
            Bass.ChannelRemoveSync(_session.GetDecodingStreamHandle(), _syncHandle);
            _syncHandle = 0;
        }
    }

    /// <summary>
    /// A stall (data 0) marks the session stalled, its end (data 1) active again.
    /// </summary>
    private void OnSync(StreamContext streamContext, int handle, int channel, int data, IntPtr user)
    {
        var state = data == 0 ? StreamSessionState.Stalled : StreamSessionState.Active;
        LogDiagnostic($"Stream {channel}: {state}");
        SafeTask.Run(() => streamContext.Session.SetState(state), _logger);
    }
}
