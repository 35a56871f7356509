/*
 * Event object that only carries a stream context; it implements both IStreamContextEvent and
 * IEvent.
 */
namespace Screamer.Core.Services.AlbumArt.Events
{
    using Screamer.Core.Models;
    using Screamer.Core.Services.Dispatcher.MessageTypes;

    public class AlbumArtUpdated : IStreamContextEvent, IEvent
    {
        public AlbumArtUpdated(StreamContext context)
        {
            Context = context;
        }

        public StreamContext Context { get; }
    }
}
