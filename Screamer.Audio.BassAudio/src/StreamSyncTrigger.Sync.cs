using System;
using ManagedBass;
using Screamer.Core.Models;

internal sealed partial class StreamSyncTrigger
{
    /// <summary>
    /// Raised whenever the metadata of the stream changes.
    /// </summary>
    public IObservable<StreamContext> GetStreamCreated() => _emitStreamCreated;

    /// <summary>
    /// Registers the metadata sync on the decoding stream: Ogg streams report a new logical
    /// stream, the others new in-stream metadata.
    /// </summary>
    public void Activate()
    {
        Cancel();
        var flags = _managedStream.MetadataTagType == TagType.OGG ? SyncFlags.OggChange : SyncFlags.MetadataReceived;
        _bassHandle = Bass.ChannelSetSync(_managedStream.GetDecodingStreamHandle(), flags, 0, _metaSyncProcedure);
        if (_bassHandle == 0)
        {
            LogStreamWarning(_logger, $"{nameof(Bass.ChannelSetSync)}: {Bass.LastError}");
        }
    }

    public void Cancel()
    {
        if (_bassHandle != 0)
        {
            Bass.ChannelRemoveSync(_managedStream.GetDecodingStreamHandle(), _bassHandle);
            _bassHandle = 0;
        }
    }
}
