using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// The context's session changed its format, bitrate, url or times.
/// </summary>
public class SessionUpdated(StreamContext context) : IStreamContextEvent, IEvent
{
	public StreamContext Context { get; } = context;
}
