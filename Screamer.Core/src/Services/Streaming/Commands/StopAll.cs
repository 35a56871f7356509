/*
 * Marker command with no data, asking to stop all streams.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Commands
{
    public class StopAll : ICommand
    {
    }
}
