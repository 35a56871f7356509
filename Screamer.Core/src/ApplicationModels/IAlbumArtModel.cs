/*
 * Contract for album art: whether art is shown, an update stream, and fetching or cycling the
 * image for a stream context.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public interface IAlbumArtModel
    {
        bool ShowAlbumArt { get; }

        IObservable<IEvent> WhenUpdated { get; }

        bool CycleAlbumArt(StreamContext context = null);

        Task<AlbumArtImage> GetAlbumArt(StreamContext context = null);

        bool ToggleAlbumArt();
    }
}
