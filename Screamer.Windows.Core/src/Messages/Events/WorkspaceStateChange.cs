/*
 * Event carrying a WorkspaceState value, stored unchanged and exposed as State.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public class WorkspaceStateChange : IEvent
{
	private readonly WorkspaceState _state;

	public WorkspaceStateChange(WorkspaceState state)
	{
		_state = state;
	}

	public WorkspaceState State => _state;
}
