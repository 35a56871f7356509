using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// Playback stopped for the given reason; the context is null when no single stream is meant.
/// </summary>
public class StoppedPlayback(StreamContext? context, string reason) : IEvent
{
	public StreamContext? Context { get; } = context;

	public string Reason { get; } = reason;
}
