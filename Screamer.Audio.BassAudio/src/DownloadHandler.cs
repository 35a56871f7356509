/*
 * Receives downloaded stream data through an engine download callback and keeps a byte buffer that
 * is released on the first Dispose.
 */
using System;
using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Data;

internal sealed partial class DownloadHandler : IDisposable
{
    private readonly StreamContext _streamContext;
    private readonly DownloadProcedure _downloadProcedure;
    private readonly ILogger _logger;
    private bool _disposed;
    private readonly ByteBuffer _buffer = new ByteBuffer(null);

    [LoggerMessage(0, LogLevel.Trace, "{Message} ({Value})")]
    private partial void LogDiagnostic(string message, int value);

    [LoggerMessage(1, LogLevel.Warning, "{Message}")]
    private partial void LogProblem(string message);

    public DownloadHandler(IServiceProvider serviceProvider, StreamContext streamContext)
    {
        _streamContext = streamContext;
        _logger = serviceProvider.GetRequiredService<ILogger<DownloadHandler>>();
        // Kept in a field so the delegate handed to native code stays reachable as long as this
        // handler does.
        _downloadProcedure = new DownloadProcedure(OnDownloadData);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _buffer.Dispose();

        _disposed = true;
    }

    /// <summary>
    /// Lets the handler be passed wherever a DownloadProcedure is expected, always yielding the
    /// same stored delegate.
    /// </summary>
    public static implicit operator DownloadProcedure(DownloadHandler handler) => handler._downloadProcedure;
}
