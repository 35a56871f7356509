/*
 * Marker command with no data, asking for playback to resume.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Streaming.Commands
{
    public class ResumePlayback : ICommand
    {
    }
}
