using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// The context's session connected to one of its sources.
/// </summary>
public class ConnectionSucceeded(StreamContext context) : IStreamContextEvent, IEvent
{
	public StreamContext Context { get; } = context;
}
