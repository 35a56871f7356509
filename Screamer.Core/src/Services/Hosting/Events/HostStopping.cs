/*
 * Marker event with no data, published when the host begins stopping.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Hosting.Events
{
    public class HostStopping : IEvent
    {
    }
}
