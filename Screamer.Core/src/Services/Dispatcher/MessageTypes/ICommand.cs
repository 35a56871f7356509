namespace Screamer.Core.Services.Dispatcher.MessageTypes;

/// <summary>
/// Marker for a message that one handler executes.
/// </summary>
public interface ICommand
{
}
