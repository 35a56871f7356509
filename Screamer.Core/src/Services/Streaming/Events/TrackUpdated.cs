using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Events;

/// <summary>
/// The context's session plays a new track.
/// </summary>
public class TrackUpdated(StreamContext context) : IStreamContextEvent, IEvent
{
	public StreamContext Context { get; } = context;
}
