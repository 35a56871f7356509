/*
 * Lists the workspace states carried by state-change messages: connection changes and lock
 * changes.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public enum WorkspaceState
{
    Connected,
    Disconnected,
    Locked,
    Unlocked
}
