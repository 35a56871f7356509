/*
 * An IEvent message carrying a single WorkspaceState value, which the constructor stores without
 * checks and a read-only property exposes.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;


namespace Screamer.Core.Ui.Messages.Events
{
    public class WorkspaceStateChange : IEvent
    {
        private readonly WorkspaceState _state;

        public WorkspaceState State
        {
            get
            {
                return _state;
            }
        }

        public WorkspaceStateChange(WorkspaceState state)
        {
            _state = state;
        }
    }
}
