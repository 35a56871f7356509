using System;
using ManagedBass;
using Screamer.Core.Models;

internal sealed partial class StreamSyncTrigger
{
    /// <summary>
    /// Raised whenever the metadata of the stream changes.
    /// </summary>
    public IObservable<StreamContext> GetMetadataChanged() => _emitMetadataChanged;

    /// <summary>
    /// Registers the metadata sync on the decoding stream: Ogg streams report a new logical
    /// stream, the others new in-stream metadata.
    /// </summary>
    public void Activate()
    {
        Cancel();
        var flags = _managedStream.MetadataTagType == TagType.OGG ? SyncFlags.OggChange : SyncFlags.MetadataReceived;
        _syncHandle = Bass.ChannelSetSync(_managedStream.GetDecodingStreamHandle(), flags, 0, _metaSyncProcedure);
        if (_syncHandle == 0)
        {
            LogStreamWarning(_logger, $"{nameof(Bass.ChannelSetSync)}: {Bass.LastError}");
        }
    }

    public void Cancel()
    {
        if (_syncHandle != 0)
        {
            Bass.ChannelRemoveSync(_managedStream.GetDecodingStreamHandle(), _syncHandle);
            _syncHandle = 0;
        }
    }
}
