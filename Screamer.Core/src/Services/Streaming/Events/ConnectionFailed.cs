using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// The context's session could not connect to any of its sources.
/// </summary>
public class ConnectionFailed(StreamContext context) : IStreamContextEvent, IEvent
{
	public StreamContext Context { get; } = context;
}
