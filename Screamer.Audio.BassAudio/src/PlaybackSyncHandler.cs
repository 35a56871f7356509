/*
 * Wraps an engine sync callback for a playback session, forwarding each sync to OnSync together
 * with the stream context.
 */
using System;
using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;

internal sealed partial class PlaybackSyncHandler : IPlaybackLifecycle
{
    private readonly PlaybackSession _session;
    private readonly SyncProcedure _syncProcedure;
    private readonly ILogger _logger;
    private int _syncHandle;

    [LoggerMessage(0, LogLevel.Debug, "{Message}")]
    private partial void LogDiagnostic(string message);

    [LoggerMessage(1, LogLevel.Warning, "{Message}")]
    private partial void LogProblem(string message);

    public PlaybackSyncHandler(IServiceProvider serviceProvider, StreamContext streamContext,
        PlaybackSession session)
    {
        _session = session;
        _logger = serviceProvider.GetRequiredService<ILogger<PlaybackSyncHandler>>();
        // The lambda captures streamContext so OnSync receives it without a field. The delegate is
        // kept in a field so it stays reachable while the engine may call it.
        _syncProcedure = new SyncProcedure((handle, channel, data, user) =>
            OnSync(streamContext, handle, channel, data, user));
    }
}
