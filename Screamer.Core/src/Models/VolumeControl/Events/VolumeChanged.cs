/*
 * Event naming a stream context and the volume it was set to; the constructor rejects a null
 * context through Guard.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Models.VolumeControl.Events;

public class VolumeChanged : IStreamContextEvent, IEvent
{
    public VolumeChanged(StreamContext context, double volume)
    {
        Guard.IsNotNull(context);

        Context = context;
        Volume = volume;
    }

    public StreamContext Context { get; }
    public double Volume { get; }
}
