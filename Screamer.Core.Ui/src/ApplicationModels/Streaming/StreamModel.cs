/*
 * Sits between the dispatcher and the stream contexts. Command handlers start, resume or stop
 * contexts made by the stream context factory, while stream events pass through Update to
 * WhenUpdated and may rewrite the device settings. ApplicationState in the device settings holds
 * the latest active stream and its volume, so Resume can rebuild that stream when nothing has
 * played yet in this run. The query methods read the session of the given context, or of the
 * factory's latest one.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Configuration.Settings.Device;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl.Events;
using Screamer.Core.Services;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Ui.ApplicationModels.Streaming.Commands;

namespace Screamer.Core.Ui.ApplicationModels.Streaming;

/// <summary>
/// Plays stations: connects, resumes and stops the stream contexts, keeps the last stream in the
/// device settings so it can be resumed after a restart at the volume last set, and describes what
/// is playing. A null context means the latest one.
/// </summary>
public sealed class StreamModel : IStreamModel, IDisposable, IHostedService,
    IObserve<StateChanged>, IObserve<SessionUpdated>, IObserve<TrackUpdated>, IObserve<ConnectingToStation>, IObserve<VolumeChanged>,
    IExecute<ConnectToStation>, IExecute<ConnectToUrl>, IExecute<ConnectToRandom>, IExecute<ResumePlayback>, IExecute<StopAll>
{
    private readonly IStreamContextFactory _streamContextFactory;
    private readonly IStationProvider _stationProvider;
    private readonly ISettings<DeviceSettings> _deviceSettings;
    private readonly ISettings<UserSettings> _userSettings;
    private readonly ILogger<StreamModel> _logger;
    /// <summary>
    /// Only Update feeds this subject, so WhenUpdated carries the state, session, track and
    /// connecting events the dispatcher delivers here.
    /// </summary>
    private readonly Subject<IStreamContextEvent> _whenUpdated = new();

    public StreamModel(
        IStreamContextFactory streamContextFactory,
        IStationProvider stationProvider,
        ISettings<DeviceSettings> deviceSettings,
        ISettings<UserSettings> userSettings,
        ILogger<StreamModel> logger)
    {
        _streamContextFactory = streamContextFactory;
        _stationProvider = stationProvider;
        _deviceSettings = deviceSettings;
        _userSettings = userSettings;
        _logger = logger;
    }

    /// <summary>
    /// AsObservable hides the subject, so subscribers cannot push events of their own.
    /// </summary>
    public IObservable<IStreamContextEvent> WhenUpdated => _whenUpdated.AsObservable();

    public void Dispose() => _whenUpdated.Dispose();

    /// <summary>
    /// Resumes the last stream when the user asked for that.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The setting is read from the in-memory value at host start.
        if (_userSettings.Value.Playback.AutoResumeOnStart)
        {
            // Resume is handed to SafeTask.Run and not awaited, so StartAsync returns at once,
            // however long connecting takes.
            SafeTask.Run(() => Resume(), _logger);
        }

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public bool CanResume(StreamContext context = null)
    {
        context ??= _streamContextFactory.Latest;
        // A live context decides by its own IsResumeable; only an empty one falls back to the
        // state saved by an earlier run.
        if (!context.IsEmpty)
        {
            return context.IsResumeable();
        }

        var state = _deviceSettings.Value.ApplicationState;
        // A saved state counts when its station id is not blank or it has at least one source,
        // e.g. a null id with one source gives true, and no saved state gives false.
        return state is not null && (!string.IsNullOrWhiteSpace(state.StationId) || state.Sources.Count > 0);
    }

    /// <summary>
    /// Unlike CanResume, there is no fallback to saved state here.
    /// </summary>
    public bool CanStop(StreamContext context = null) => (context ?? _streamContextFactory.Latest).IsStoppable();

    public async Task<StreamContext> ConnectToStation(Station station)
    {
        // Every call makes a new context, even for a station that is already playing; the result
        // comes back after StartAsync of its playback control completes.
        var context = _streamContextFactory.Create(station);
        await context.PlaybackControl.StartAsync(CancellationToken.None).ConfigureAwait(false);
        return context;
    }

    /// <summary>
    /// The URL becomes a station with that single source and nothing else, then takes the same path
    /// as a chosen station.
    /// </summary>
    public Task<StreamContext> ConnectToUrl(Uri url) => ConnectToStation(new Station(new[] { url }));

    public Task<StreamContext> ConnectToRandom()
    {
        var stations = _stationProvider.Stations;
        // With no stations known, nothing connects and the latest context comes back as it is;
        // otherwise the index comes from SafeRandom.Next bounded by the station count.
        return stations.Count == 0
            ? Task.FromResult(_streamContextFactory.Latest)
            : ConnectToStation(stations[SafeRandom.Next(stations.Count)]);
    }

    /// <summary>
    /// Starts the context again; with nothing played yet, the stream saved by the last run.
    /// </summary>
    public async Task Resume(StreamContext context = null)
    {
        context ??= _streamContextFactory.Latest;
        if (context.IsEmpty)
        {
            // The saved state is read from storage with ReadAsync, not from Value; Restore builds
            // a context from the station provider and factory, and a null state or a null result
            // leaves nothing playing.
            var state = (await _deviceSettings.ReadAsync().ConfigureAwait(false)).ApplicationState;
            var restored = state?.Restore(_stationProvider, _streamContextFactory);
            if (restored is not null)
            {
                await restored.PlaybackControl.StartAsync(CancellationToken.None).ConfigureAwait(false);
            }

            // The empty context itself is never started; the method ends here whether or not a
            // stream was restored.
            return;
        }

        // A context that is not resumeable is left alone.
        if (context.IsResumeable())
        {
            await context.PlaybackControl.StartAsync(CancellationToken.None).ConfigureAwait(false);
        }
    }

    public Task Stop(StreamContext context = null) =>
        (context ?? _streamContextFactory.Latest).PlaybackControl.StopAsync(CancellationToken.None);

    /// <summary>
    /// Stop reaches one context; this stops every context the factory holds.
    /// </summary>
    public Task StopAll() => _streamContextFactory.Contexts.StopAllAsync();

    /// <summary>
    /// Gives "Station: Track" when the track has a title, e.g. "Radio A: Song B", else the station
    /// name alone.
    /// </summary>
    public string GetMessengerString(StreamContext context = null) =>
        HasTrackName(context) ? $"{GetStationName(context)}: {GetTrackName(context)}" : GetStationName(context);

    public StreamSessionState GetState(StreamContext context = null) => Latest(context).Session.State;

    public string GetStateDescription(StreamContext context = null) => Latest(context).Session.StateDescription;

    public string GetStationName(StreamContext context = null)
    {
        var latest = Latest(context);
        // A session title wins over the station's display name; a blank or whitespace title falls
        // back to the station.
        return string.IsNullOrWhiteSpace(latest.Session.Title) ? latest.Station.GetDisplayName() : latest.Session.Title;
    }

    public TimeSpan GetStationTime(StreamContext context = null) => Latest(context).Session.TotalStreamingTime;

    public Uri GetStationUrl(StreamContext context = null) => Latest(context).Session.WebsiteUrl;

    public Uri GetStreamUrl(StreamContext context = null) => Latest(context).Session.SourceUrl;

    public bool HasTrackName(StreamContext context = null) => Latest(context).Session.Track.HasTitle();

    public string GetTrackName(StreamContext context = null) => Latest(context).Session.Track.DisplayTitle;

    public TimeSpan GetTrackTime(StreamContext context = null) => Latest(context).Session.TotalTrackTime;

    /// <summary>
    /// Commands map one to one onto the public methods, so dispatcher and direct callers take the
    /// same path.
    /// </summary>
    public Task Handle(ConnectToStation message) => ConnectToStation(message.Station);

    public Task Handle(ConnectToUrl message) => ConnectToUrl(message.Url);

    public Task Handle(ConnectToRandom message) => ConnectToRandom();

    public Task Handle(ResumePlayback message) => Resume();

    public Task Handle(StopAll message) => StopAll();

    /// <summary>
    /// Every stream event goes through Update, which relays it and may save the stream for
    /// resuming.
    /// </summary>
    public Task Handle(StateChanged message) => Update(message);

    public Task Handle(SessionUpdated message) => Update(message);

    public Task Handle(TrackUpdated message) => Update(message);

    public Task Handle(ConnectingToStation message) => Update(message);

    /// <summary>
    /// Keeps the volume the user set for the stream to resume; the mute fade to 0 is not kept.
    /// </summary>
    public Task Handle(VolumeChanged message)
    {
        var volumeControl = message.Context.VolumeControl;
        // A write happens only for the latest, unmuted context when a saved state exists and the
        // volume rounded by ApplicationState.RoundVolume differs from the saved one, so steps that
        // round to the stored value cause no settings write.
        if (message.Context.IsLatest && !volumeControl.Muted && _deviceSettings.Value.ApplicationState is { } state
            && !MathEx.Equals(state.Volume, ApplicationState.RoundVolume(volumeControl.Volume)))
        {
            // SetVolume gets the unrounded volume; only the comparison above used the rounded one.
            _deviceSettings.Modify(settings => settings.ApplicationState.SetVolume(volumeControl.Volume));
        }

        return Task.CompletedTask;
    }

    private StreamContext Latest(StreamContext context) => context ?? _streamContextFactory.Latest;

    /// <summary>
    /// Announces the event, and keeps the latest playing stream as the one to resume.
    /// </summary>
    private Task Update(IStreamContextEvent message)
    {
        // The event is relayed before the check below, so subscribers also get events of contexts
        // that are not the latest.
        _whenUpdated.OnNext(message);

        var context = message.Context;
        // The stream is saved only for the latest non-empty active context, and only when no state
        // is stored or the stored one does not equal the context, which keeps settings writes to
        // real changes.
        if (context.IsLatest && !context.IsEmpty && context.IsActive()
            && _deviceSettings.Value.ApplicationState?.Equals(context) != true)
        {
            // A new ApplicationState replaces the stored one as a whole, not field by field.
            _deviceSettings.Modify(settings => settings.ApplicationState = new ApplicationState(context));
        }

        return Task.CompletedTask;
    }
}
