/*
 * Event carrying the window state as a nullable nested enum, so a sender can pass null when it has
 * no state to report.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public class WindowStateChanged : IEvent
{
	private readonly State? _windowState;

	public WindowStateChanged(State? windowState)
	{
		_windowState = windowState;
	}

	public State? WindowState => _windowState;

	public enum State
	{
		Normal,
		Minimized,
		Maximized
	}
}
