using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ManagedBass;
using Screamer.Core.Models;
using Screamer.Core.Services.Streaming.Exceptions;

internal sealed partial class EndpointStreamFeature
{
    private static readonly TimeSpan DownloadStartTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Ways to open the endpoint as a decoding stream whose downloaded bytes go to the download
    /// handler: first in download blocks, then as one download.
    /// </summary>
    private IEnumerable<Func<Uri, int>> GetStreamAttempts(ResolvedEndpoint endpoint)
    {
        yield return url => Bass.CreateStream(url.ToString(), 0,
            BassFlags.Decode | BassFlags.Float | BassFlags.StreamDownloadBlocks,
            (DownloadProcedure)_session.GetDownloadHandler(), IntPtr.Zero);
        yield return url => Bass.CreateStream(url.ToString(), 0,
            BassFlags.Decode | BassFlags.Float,
            (DownloadProcedure)_session.GetDownloadHandler(), IntPtr.Zero);
    }

    /// <summary>
    /// Waits until the decoding stream has downloaded its first bytes; a stop meanwhile aborts
    /// the connection, and no bytes in time fail it.
    /// </summary>
    private async Task WaitForDownloadStartAsync()
    {
        var waited = TimeSpan.Zero;
        while (Bass.StreamGetFilePosition(_session.GetDecodingStreamHandle(), FileStreamPosition.Download) <= 0)
        {
            if (_streamContext.Session.State == StreamSessionState.Aborting)
            {
                Bass.ChannelStop(_session.GetDecodingStreamHandle());
                throw new ConnectionAbortedException().WithContext(_streamContext);
            }

            if (waited >= DownloadStartTimeout)
            {
                throw new ConnectionFailedException().WithContext(_streamContext);
            }

            await Task.Delay(50);
            waited += TimeSpan.FromMilliseconds(50);
        }
    }
}
