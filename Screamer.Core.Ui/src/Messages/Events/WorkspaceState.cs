/*
 * States of the workspace, read by WorkspaceHandler from WorkspaceStateChange messages.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.Messages.Events
{
	public enum WorkspaceState
	{
		Connected,

		Disconnected,
			
		Locked,

		Unlocked
	}
}
