// Stand-in for TinyIpc's message bus interface, written from its caller
// Screamer/src/Ui/Desktop/Services/InterProcess/InterProcessMessageHub.cs
// (PublishAsync with a byte[] payload, SubscribeAsync(token) read with await foreach and payload.ToArray()).
namespace TinyIpc.Messaging;

/// <summary>A cross-process message bus bound to one channel name.</summary>
public interface ITinyMessageBus
{
    /// <summary>
    /// Sends a message to every other bus instance on the same channel, in this or another
    /// process on this machine. The sending instance does not receive its own message.
    /// </summary>
    Task PublishAsync(ReadOnlyMemory<byte> message);

    /// <summary>
    /// Yields the messages other instances publish on the channel, until the token is cancelled
    /// (then it throws <see cref="OperationCanceledException"/>) or the bus is disposed (then it ends).
    /// </summary>
    IAsyncEnumerable<ReadOnlyMemory<byte>> SubscribeAsync(CancellationToken cancellationToken = default);
}
