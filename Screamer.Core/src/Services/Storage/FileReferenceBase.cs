using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace Screamer.Core.Services.Storage;

/// <summary>
/// Allows developer to use lambda's for read, write and append operations. Wraps source <see cref="Stream"/> with various policies,
/// like prevents concurrent access, proper stream flush/dispose pattern, exception filtering and retries, logging etc.
/// </summary>
public abstract partial class FileReferenceBase : IFileReference
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ILogger _logger;
    private bool _disposed;
    private readonly string _filename;

    /// <inheritdoc />
    public abstract bool Exists();

    /// <summary>
    /// Opens a file stream with the specified file mode, file access.
    /// </summary>
    /// <param name="fileMode">The file mode to use when opening the stream.</param>
    /// <param name="fileAccess">The file access to use when opening the stream.</param>
    /// <param name="fileShare">The file share to use when opening the stream.</param>
    /// <returns>A file stream with the specified file mode and file access.</returns>
    protected abstract Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare);

    protected FileReferenceBase(string filename, ILogger logger)
    {
        Guard.IsNotNullOrWhiteSpace(filename, nameof(filename));

        _logger = logger;
        _filename = filename;
    }

    /// <summary>
    /// Built once and shared by every instance.
    /// </summary>
    private static readonly Lazy<AsyncPolicy> RetryPolicy = new(BuildRetryPolicy);

    /// <summary>
    /// The lock is taken inside the retried delegate, so it is released between attempts and other
    /// operations may run between two retries.
    /// </summary>
    private async Task ExecuteWithPoliciesAsync(Func<Task> func)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException($"{nameof(FileReferenceBase)}");
        }

        var asyncPolicy = RetryPolicy.Value;
        await asyncPolicy.ExecuteAsync(async () =>
        {
            // Checked again on each attempt because the object can be disposed during a retry
            // delay.
            if (_disposed)
            {
                throw new ObjectDisposedException($"{nameof(FileReferenceBase)}");
            }
            // A timeout throws FileReferenceException, which the retry policy handles, so one call
            // can wait up to six times 5 s for the lock.
            if (!await _gate.WaitAsync(MaximumLockTimeAllowed)
                    .ConfigureAwait(false))
            {
                throw new FileReferenceException($"Expected to aquare lock while accessing file");
            }
            try
            {
                await func()
                    .ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }).ConfigureAwait(false);
    }

    private async Task<T> ExecuteWithPoliciesAsync<T>(Func<Task<T>> func)
    {
        var asyncPolicy = RetryPolicy.Value;
        return await asyncPolicy.ExecuteAsync(async () =>
        {
            if (!await _gate.WaitAsync(MaximumLockTimeAllowed)
                .ConfigureAwait(false))
            {
                throw new FileReferenceException($"Expected to aquare lock while accessing file");
            };
            try
            {
                return await func()
                    .ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }).ConfigureAwait(false);
    }


    private static AsyncRetryPolicy BuildRetryPolicy()
    {
        // Retries both lock timeouts and IOException five times, waiting 100, 200, 300, 400 and
        // 500 ms (1.5 s in total), so an operation runs up to six times before the last exception
        // reaches the caller.
        return Policy.Handle<FileReferenceException>()
            .Or<IOException>()
            .WaitAndRetryAsync(5, attempt =>
                TimeSpan.FromMilliseconds(100 * attempt));
    }

    /// <summary>
    /// Maximum time to wait for the file access lock
    /// </summary>
    private static readonly TimeSpan MaximumLockTimeAllowed = TimeSpan.FromSeconds(5);

    /// <inheritdoc />
    public string Filename
    {
        get
        {
            return _filename;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Dispose waits up to 5 s for a running operation to release the lock. The gate itself is
        // disposed only on the explicit Dispose path, not from the finalizer.
        if (_disposed)
        {
            return;
        }
        // wait ensure all writer's are done
        _gate.Wait(MaximumLockTimeAllowed);
        if (disposing)
        {
            _gate.Dispose();
        }
        _disposed = true;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~FileReferenceBase()
    {
        Dispose(false);
    }


    /// <summary>
    /// Opens a file stream with the permissions `FileMode.Create`, `FileAccess.Write`, and `FileShare.Read`,
    /// and performs a process on the stream asynchronously.
    /// </summary>
    /// <param name="process">process data to be stored</param>
    /// <returns>A task for async programing model</returns>
    /// <exception cref="ObjectDisposedException"></exception>
    /// <exception cref="FileReferenceException"></exception>
    /// <seealso cref="OpenFile(FileMode, FileAccess, FileShare)"/>
    public async Task WriteDataAsync(Func<Stream, Task> process)
    {
        // The measured time covers lock waits, retry delays and every attempt, not only the final
        // one.
        using var _ = _logger.Measure(elapsed => LogWroteToFile(_filename, elapsed.TotalMilliseconds));

        await ExecuteWithPoliciesAsync(async () =>
        {
            // FileMode.Create truncates, so each retry of process starts from an empty file.
            using var stream = OpenFile(FileMode.Create, FileAccess.Write, FileShare.Read);
            await process(stream)
                .ConfigureAwait(false);
            // Flushed while the lock is still held, so the next operation sees the complete data.
            await stream.FlushAsync()
                .ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Appends data to a file asynchronously (similar to <see cref="WriteDataAsync"/>) 
    /// </summary>
    public async Task AppendDataAsync(Func<Stream, Task> process)
    {
        using var _ = _logger.Measure(elapsed => LogAppendedToFile(_filename, elapsed.TotalMilliseconds));

        await ExecuteWithPoliciesAsync(async () =>
        {
            // A retry reopens in Append mode, so bytes written by a failed attempt stay in front
            // of the new ones.
            using var stream = OpenFile(FileMode.Append, FileAccess.Write, FileShare.Read);
            await process(stream)
                .ConfigureAwait(false);
            await stream.FlushAsync()
                .ConfigureAwait(false);
        }).ConfigureAwait(false);
    }


    /// <summary>
    /// opens a file stream and reads the contents of the stream.
    /// </summary>
    /// <typeparam name="T">Type of data returned from processing</typeparam>
    /// <param name="process">Convert source stream into data</param>
    /// <returns>Data from processsed process instance</returns>
    /// <seealso cref="OpenFile(FileMode, FileAccess, FileShare)"/>
    public async Task<T> ReadDataAsync<T>(Func<Stream, Task<T>> process)
    {
        using var _ = _logger.Measure(elapsed => LogReadFromFile(_filename, elapsed.TotalMilliseconds));

        return await ExecuteWithPoliciesAsync(async () =>
        {
            // A missing file throws FileNotFoundException, an IOException, so it is retried five
            // times before it reaches the caller.
            using var stream = OpenFile(FileMode.Open, FileAccess.Read, FileShare.Read);
            return await process(stream)
                .ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Event ids 0, 1 and 2 tell read, write and append apart in the logs.
    /// </summary>
    [LoggerMessage(EventId = 0, Level = LogLevel.Information, Message = "Read from {filename} ({elapsed_ms:0.####} ms)")]
    private partial void LogReadFromFile(string filename, double elapsed_ms);

    [LoggerMessage(EventId = 1, Level = LogLevel.Information, Message = "Wrote to {filename} ({elapsed_ms:0.####} ms)")]
    private partial void LogWroteToFile(string filename, double elapsed_ms);

    [LoggerMessage(EventId = 2, Level = LogLevel.Information, Message = "Appended to {filename} ({elapsed_ms:0.####} ms)")]
    private partial void LogAppendedToFile(string filename, double elapsed_ms);
}

[Serializable]
public class FileReferenceException : Exception
{
    public FileReferenceException() { }
    public FileReferenceException(string message) : base(message) { }
    public FileReferenceException(string message, Exception innerException) : base(message, innerException) { }
}
