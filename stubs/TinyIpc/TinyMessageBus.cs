// Stand-in for TinyIpc's TinyMessageBus, the bus behind ITinyMessageBus used by
// Screamer/src/Ui/Desktop/Services/InterProcess/InterProcessMessageHub.cs.
// Transport: one folder per channel under the user's temp folder, one file per message;
// every instance polls the folder and delivers files written by other instances.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;

namespace TinyIpc.Messaging;

/// <summary>
/// A message bus on one channel name. Messages published by this instance reach every other
/// instance on the same channel name (in this or another process of the same user on this
/// machine) that exists when the message is published; they do not reach this instance.
/// </summary>
public sealed class TinyMessageBus : ITinyMessageBus, IDisposable
{
    private const string Extension = ".msg";
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(40);
    private static readonly TimeSpan MessageLifetime = TimeSpan.FromSeconds(10);
    private const int MaxPending = 256;

    private readonly string folder;
    private readonly string instanceId = Guid.NewGuid().ToString("N");
    private readonly CancellationTokenSource disposed = new();
    private readonly HashSet<string> seen = new(StringComparer.Ordinal);
    private readonly object gate = new();
    private readonly List<Subscriber> subscribers = [];
    private readonly Queue<ReadOnlyMemory<byte>> pending = new();
    private long sequence;

    public TinyMessageBus(string channelName)
    {
        if (string.IsNullOrWhiteSpace(channelName))
        {
            throw new ArgumentException("A channel name is required.", nameof(channelName));
        }

        folder = Path.Combine(Path.GetTempPath(), "TinyIpc-" + SafeName(Environment.UserName), FolderName(channelName));
        Directory.CreateDirectory(folder);

        // Messages already in the folder were published before this instance existed.
        foreach (var file in ListMessages())
        {
            seen.Add(Path.GetFileName(file));
        }

        _ = Task.Run(PollLoop);
    }

    public async Task PublishAsync(ReadOnlyMemory<byte> message)
    {
        ThrowIfDisposed();

        var name = $"{DateTime.UtcNow.Ticks:D19}-{instanceId}-{Interlocked.Increment(ref sequence):D10}";
        var temporary = Path.Combine(folder, name + ".tmp");
        var bytes = message.ToArray();
        Directory.CreateDirectory(folder);

        using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, useAsync: true))
        {
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        // The rename makes the message appear whole to readers.
        File.Move(temporary, Path.Combine(folder, name + Extension));
    }

    public async IAsyncEnumerable<ReadOnlyMemory<byte>> SubscribeAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        var subscriber = new Subscriber();
        lock (gate)
        {
            // Messages that arrived while nobody listened go to the first subscriber.
            while (pending.Count > 0)
            {
                subscriber.Add(pending.Dequeue());
            }
            subscribers.Add(subscriber);
        }

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, disposed.Token);
        try
        {
            while (true)
            {
                try
                {
                    await subscriber.Signal.WaitAsync(linked.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    yield break; // the bus was disposed
                }

                if (subscriber.Messages.TryDequeue(out var message))
                {
                    yield return message;
                }
            }
        }
        finally
        {
            lock (gate)
            {
                subscribers.Remove(subscriber);
            }
        }
    }

    public void Dispose()
    {
        if (!disposed.IsCancellationRequested)
        {
            disposed.Cancel();
        }
    }

    private async Task PollLoop()
    {
        var lastCleanup = DateTime.MinValue;
        while (!disposed.IsCancellationRequested)
        {
            try
            {
                Poll();

                if (DateTime.UtcNow - lastCleanup > TimeSpan.FromSeconds(1))
                {
                    lastCleanup = DateTime.UtcNow;
                    CleanUp();
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // The folder may be removed or locked for a moment; try again next round.
            }

            try
            {
                await Task.Delay(PollInterval, disposed.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private void Poll()
    {
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var files = ListMessages();
        Array.Sort(files, StringComparer.Ordinal);

        var present = new HashSet<string>(StringComparer.Ordinal);
        foreach (var file in files)
        {
            var name = Path.GetFileName(file);
            present.Add(name);

            if (!seen.Add(name) || name.IndexOf(instanceId, StringComparison.Ordinal) >= 0)
            {
                continue;
            }

            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(file);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                continue; // removed by a cleanup in between
            }

            Deliver(bytes);
        }

        // Forget names whose files are gone, so the set stays small.
        seen.IntersectWith(present);
    }

    private void Deliver(ReadOnlyMemory<byte> message)
    {
        lock (gate)
        {
            if (subscribers.Count == 0)
            {
                if (pending.Count == MaxPending)
                {
                    pending.Dequeue();
                }
                pending.Enqueue(message);
                return;
            }

            foreach (var subscriber in subscribers)
            {
                subscriber.Add(message);
            }
        }
    }

    private void CleanUp()
    {
        var limit = DateTime.UtcNow - MessageLifetime;
        foreach (var file in Directory.GetFiles(folder))
        {
            try
            {
                if (File.GetLastWriteTimeUtc(file) < limit)
                {
                    File.Delete(file);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Another instance removed it or still holds it.
            }
        }
    }

    private string[] ListMessages() => Directory.GetFiles(folder, "*" + Extension);

    private void ThrowIfDisposed()
    {
        if (disposed.IsCancellationRequested)
        {
            throw new ObjectDisposedException(nameof(TinyMessageBus));
        }
    }

    /// <summary>A readable folder name plus a stable hash of the exact channel name.</summary>
    private static string FolderName(string channelName)
    {
        uint hash = 2166136261;
        foreach (var b in Encoding.UTF8.GetBytes(channelName))
        {
            hash = (hash ^ b) * 16777619;
        }

        var readable = SafeName(channelName);
        if (readable.Length > 64)
        {
            readable = readable.Substring(0, 64);
        }

        return $"{readable}-{hash:x8}";
    }

    private static string SafeName(string name)
    {
        var builder = new StringBuilder(name.Length);
        foreach (var c in name)
        {
            builder.Append(char.IsLetterOrDigit(c) || c is '-' or '_' or '.' ? c : '_');
        }

        return builder.ToString();
    }

    private sealed class Subscriber
    {
        public ConcurrentQueue<ReadOnlyMemory<byte>> Messages { get; } = new();

        public SemaphoreSlim Signal { get; } = new(0);

        public void Add(ReadOnlyMemory<byte> message)
        {
            Messages.Enqueue(message);
            Signal.Release();
        }
    }
}
