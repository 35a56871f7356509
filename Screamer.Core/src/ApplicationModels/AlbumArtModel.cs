using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.AlbumArt.Events;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Core.Services.Streaming.Events;

#if NETSTANDARD2_0
#pragma warning disable CS8602, CS8607
#endif

namespace Screamer.Core.ApplicationModels
{
    public sealed class AlbumArtModel : IAlbumArtModel, IDisposable, IObserve<AlbumArtUpdated>, IObserve<StateChanged>, IObserve<TrackUpdated>
    {
        private readonly IDisposable _disposable;

        private readonly IStreamContextFactory _streamContextFactory;

        private readonly ISettings<UserSettings> _settings;

        private bool _disposed;

        public bool ShowAlbumArt => _settings.Value.UserInterface.ShowAlbumArt;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposable?.Dispose();
            _albumArtUpdated.Dispose();
            _whenUpdatedTrigger.Dispose();
            _disposed = true;
        }

        private readonly IObservable<IEvent> _whenUpdated;

        private readonly Subject<IEvent> _whenUpdatedTrigger;

        private readonly Subject<IEvent> _albumArtUpdated;

        public IObservable<IEvent> WhenUpdated => _whenUpdated;

        public bool CycleAlbumArt(StreamContext? context = default)
        {
            if (!_settings.Value.UserInterface.ShowAlbumArt)
            {
                return false;
            }

            context ??= _streamContextFactory.Latest;
            var albumArtFeature = context.Features.GetFeature<IAlbumArtFeature>();
            if (albumArtFeature is null)
            {
                return false;
            }

            return albumArtFeature.CycleAlbumArt(context.Session.Track);
        }

        public async Task<AlbumArtImage?> GetAlbumArt(StreamContext? context = default)
        {
            context ??= _streamContextFactory.Latest;
            if (!_settings.Value.UserInterface.ShowAlbumArt
                || context.IsBuffering())
            {
                return default;
            }

            var albumArtFeature = context.Features.GetFeature<IAlbumArtFeature>();
            if (albumArtFeature is null)
            {
                return default;
            }

            var albumArtReference = await albumArtFeature.GetCurrentAlbumArt(context.Session.Track);
            if (albumArtReference is null)
            {
                return default;
            }

            return await albumArtFeature.ReadImageAsync(albumArtReference);
        }

        public bool ToggleAlbumArt()
        {
            var showAlbumArt = false;
            _settings.Modify(
                userSettings =>
                {
                    showAlbumArt = !ShowAlbumArt;
                    userSettings.UserInterface.ShowAlbumArt = showAlbumArt;
                });

            return showAlbumArt;
        }

        public Task Handle(AlbumArtUpdated message)
        {
            if (!message.Context.IsLatest)
            {
                return Task.CompletedTask;
            }

            _albumArtUpdated.OnNext(message);

            return Task.CompletedTask;
        }

        public Task Handle(StateChanged message)
        {
            if (!message.Context.IsLatest)
            {
                return Task.CompletedTask;
            }

            _whenUpdatedTrigger.OnNext(message);

            return Task.CompletedTask;
        }

        public Task Handle(TrackUpdated message)
        {
            if (!message.Context.IsLatest)
            {
                return Task.CompletedTask;
            }

            _albumArtUpdated.OnNext(message);

            return Task.CompletedTask;
        }

        private void OnNext(IEvent message)
        {
            _whenUpdatedTrigger.OnNext(message);
        }

        private void OnNext(ISettingsUpdated<UserSettings> message)
        {
            _whenUpdatedTrigger.OnNext(message);
        }
    }
}
