namespace Screamer.Core.Services.Dispatcher.MessageTypes;

/// <summary>
/// Marker for a message that every observer receives.
/// </summary>
public interface IEvent
{
}
