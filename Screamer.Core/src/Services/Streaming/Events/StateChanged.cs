using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// The state of the context's session changed.
/// </summary>
public class StateChanged(StreamContext context) : IStreamContextEvent, IEvent
{
	public StreamContext Context { get; } = context;
}
