/*
 * Keeps the UI's album-art view in step with playback and user settings, and answers display
 * requests against a stream context. Events for the latest stream feed two subjects: track and
 * album-art updates pass through a 250 ms throttle so a burst collapses into one notification,
 * while state changes and settings updates reach subscribers at once. Everything is republished
 * through `WhenUpdated`, which subscribers use as a cue to call `GetAlbumArt` again. The
 * show-album-art user setting gates every read and cycle.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.AlbumArt.Events;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.Ui.ApplicationModels;

public sealed class AlbumArtModel : IAlbumArtModel,
     IObserve<AlbumArtUpdated>,
     IObserve<StateChanged>,
     IObserve<TrackUpdated> {

    readonly CompositeDisposable _disposable;

    readonly IStreamContextFactory _streamContextFactory;
    readonly ISettings<UserSettings> _userSettings;
    /// <summary>
    /// Output subject behind `WhenUpdated`; every path, throttled or direct, ends here.
    /// </summary>
    readonly Subject<IEvent> _albumArtSubject = new();
    /// <summary>
    /// Input side of the throttle; it is never exposed, only drained by the subscription built in
    /// the constructor.
    /// </summary>
    readonly Subject<IEvent> _trackSubject = new();

    bool _disposed;

    public AlbumArtModel(IStreamContextFactory streamContextFactory, ISettings<UserSettings> userSettings) {
        _streamContextFactory = streamContextFactory;
        _userSettings = userSettings;
        // Throttle keeps only the last event after 250 ms of quiet, so events at 0, 100 and 200 ms
        // give one emission near 450 ms, and that emission may arrive on a timer thread.
        _disposable = new(
            [
                _trackSubject
                    .Throttle(TimeSpan.FromMilliseconds(250))
                    .Subscribe(OnAlbumArtChanged),
                userSettings.WhenUpdated.Subscribe(OnAlbumArtChanged)
            ]);
        WhenUpdated = _albumArtSubject.AsObservable();
    }

    public bool ShowAlbumArt => _userSettings.Value.UserInterface.ShowAlbumArt;

    public IObservable<IEvent> WhenUpdated { get; }

    /// <summary>
    /// Subscriptions go first so a pending throttle or settings callback cannot push into a
    /// disposed subject.
    /// </summary>
    public void Dispose() {
        if (_disposed) return;

        _disposable?.Dispose();
        _trackSubject.Dispose();
        _albumArtSubject.Dispose();

        _disposed = true;
    }

    /// <summary>
    /// Cycles to the next album art
    /// </summary>
    /// <returns>False if there is no album art or it's disabled</returns>
    public bool CycleAlbumArt(StreamContext? context = null) {
        if (!_userSettings.Value.UserInterface.ShowAlbumArt)
            return false;
        // Falls back to the newest stream only after the setting check, so a disabled display
        // never touches the factory.
        context ??= _streamContextFactory.Latest;
        if (context.Features.GetFeature<IAlbumArtFeature>() is not { } feature)
            return false;
        return feature.CycleAlbumArt(context.Session.Track);
    }

    /// <summary>
    /// Gets current album art to display
    /// </summary>
    public async Task<AlbumArtImage?> GetAlbumArt(StreamContext? context = null) {
        context ??= _streamContextFactory.Latest;
        if (!_userSettings.Value.UserInterface.ShowAlbumArt || context.IsBuffering())
            return null;
        if (context.Features.GetFeature<IAlbumArtFeature>() is not { } feature)
            return null;
        // Null when the track has no current reference; only then is the image actually read.
        if (await feature.GetCurrentAlbumArt(context.Session.Track) is not { } reference)
            return null;
        return await feature.ReadImageAsync(reference);
    }

    /// <summary>
    /// Toggles album art display on or off 
    /// </summary>
    public bool ToggleAlbumArt() {
        // The delegate writes the flipped value into `result`, so the caller gets the new setting,
        // true meaning now shown.
        var result = false;
        _userSettings.Modify(x => {
            result = x.UserInterface.ShowAlbumArt = !x.UserInterface.ShowAlbumArt;
        });

        return result;
    }

    public Task Handle(AlbumArtUpdated message) {
        // Events from older stream contexts are dropped so a stale track cannot replace the
        // current art.
        if (!message.Context.IsLatest) {
            return Task.CompletedTask;
        }
        _trackSubject.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(StateChanged message) {
        if (!message.Context.IsLatest) {
            return Task.CompletedTask;
        }
        // State changes skip the throttle, so buffering changes reach the view immediately.
        _albumArtSubject.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(TrackUpdated message) {
        if (!message.Context.IsLatest) {
            return Task.CompletedTask;
        }
        _trackSubject.OnNext(message);
        return Task.CompletedTask;
    }

    void OnAlbumArtChanged(IEvent e) => _albumArtSubject.OnNext(e);
    /// <summary>
    /// Settings updates are republished unthrottled, so toggling the display redraws at once.
    /// </summary>
    void OnAlbumArtChanged(ISettingsUpdated<UserSettings> update) => _albumArtSubject.OnNext(update);
}
