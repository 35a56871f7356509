/*
 * Turns window actions into dispatcher commands and exposes the state a window shows. Import and
 * export first open a file dialog and dispatch only when the user confirms a file. Always-on-top
 * is read from user settings and flipped through them. The title is rebuilt from the latest stream
 * context on every read. One subject carries settings updates and handled StateChanged and
 * TrackUpdated messages out through WhenUpdated, so a subscriber can re-read Title and AlwaysOnTop
 * when it fires. Dispose ends the settings subscription and then the subject.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Win32;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;
using Screamer.Core.Ui.ApplicationModels.Tabs.Commands;
using Screamer.Core.Ui.Services.Migration.Commands;
using Screamer.Ui.Desktop.ApplicationModels.Windowing.Commands;
using static System.TimeSpanExtensions;

namespace Screamer.Ui.Desktop.ApplicationModels.Windowing;

/// <summary>
/// Window state and actions; WhenUpdated tells a window when Title or AlwaysOnTop may need reading
/// again.
/// </summary>
public interface IWindowModel
{
    bool AlwaysOnTop { get; }

    string Title { get; }

    Task CenterWindow();

    Task ExportStations();

    Task FocusSearch();

    Task FocusSearchResults();

    Task ImportStations();

    Task ShowAddStation(StreamContext? context = null);

    Task ShowEditStation(Station? station = null);

    Task ShowOpenUrl();

    bool ToggleAlwaysOnTop();

    Task ToggleWindow();

    IObservable<IEvent> WhenUpdated { get; }
}

/// <summary>
/// Receives StateChanged and TrackUpdated through the dispatcher's observer interfaces and forwards
/// both to WhenUpdated.
/// </summary>
public sealed class WindowModel :
    IWindowModel,
    IDisposable,
    IObserve<StateChanged>,
    IObserve<TrackUpdated>
{
    /// <summary>
    /// Holds the settings subscription so Dispose can end it.
    /// </summary>
    private readonly CompositeDisposable subscriptions;
    private readonly IDispatcher dispatcher;
    private readonly IStreamContextFactory streamContextFactory;
    private readonly ISettings<UserSettings> userSettings;
    /// <summary>
    /// Every update source feeds this one subject, so a subscriber sees them merged into one
    /// stream.
    /// </summary>
    private readonly Subject<IEvent> updatedSubject;

    private bool disposed;

    public WindowModel(IDispatcher dispatcher, IStreamContextFactory streamContextFactory, ISettings<UserSettings> userSettings)
    {
        this.dispatcher = dispatcher;
        this.streamContextFactory = streamContextFactory;
        this.userSettings = userSettings;
        updatedSubject = new Subject<IEvent>();
        // AsObservable hides the subject, so consumers can subscribe but cannot push events
        // themselves.
        WhenUpdated = updatedSubject.AsObservable();
        // A changed setting, such as always on top, is passed on to the window.
        subscriptions = new CompositeDisposable(userSettings.WhenUpdated.Subscribe(updatedSubject.OnNext));
    }

    /// <summary>
    /// Read from the settings on each access, so the value always matches the stored setting.
    /// </summary>
    public bool AlwaysOnTop => userSettings.Value.UserInterface.AlwaysOnTop;

    public string Title
    {
        get
        {
            var context = streamContextFactory.Latest;

            // An active, non-empty context with a titled track gives "[track time] display title";
            // one without a track title gives "[streaming time] session title"; an empty or
            // inactive context gives the fixed application name.
            return !context.IsEmpty && !context.IsInactive()
                ? context.Session.Track.HasTitle()
                    ? $"[{context.Session.TotalTrackTime.ToShortString()}] {context.Session.Track.DisplayTitle}"
                    : $"[{context.Session.TotalStreamingTime.ToShortString()}] {context.Session.Title}"

                : "Screamer Radio";
        }
    }

    public void Dispose()
    {
        // The flag makes a second Dispose call do nothing.
        if (disposed)
            return;

        // The subscription ends first, so a settings update can no longer be forwarded into the
        // subject once it is disposed.
        subscriptions.Dispose();
        updatedSubject.Dispose();
        disposed = true;
    }

    public Task CenterWindow()
    {
        return dispatcher.Execute(new CenterWindow());
    }

    public Task ExportStations()
    {
        var saveFileDialog = new SaveFileDialog
        {
            Title = "Export my radio station settings",
            FileName = "ScreamerStations",
            DefaultExt = ".json",
            Filter = "JSON files (.json)|*.json",
            CheckFileExists = false,
            CheckPathExists = true,
            OverwritePrompt = true,
        };

        // ShowDialog returns a nullable bool; only true dispatches, while cancel (false) or null
        // just returns a completed task.
        return saveFileDialog.ShowDialog() == true
            ? dispatcher.Execute(new ExportStations(saveFileDialog.FileName))
            : Task.CompletedTask;
    }

    public Task FocusSearch()
    {
        return dispatcher.Execute(new FocusSearch());
    }

    public Task FocusSearchResults()
    {
        return dispatcher.Execute(new FocusSearchResults());
    }

    public Task ImportStations()
    {
        var openFileDialog = new OpenFileDialog
        {
            Title = "Import radio station settings (ScreamerStations.json or favorites.xml)",
            FileName = "ScreamerStations",
            DefaultExt = ".json",
            Filter = "ScreamerStations (.json)|*.json|Favorites (.xml)|*.xml",
            CheckFileExists = true,
            CheckPathExists = true,
        };

        // CheckFileExists makes the dialog accept only a file that exists, so the import command
        // gets an existing path.
        return openFileDialog.ShowDialog() == true
            ? dispatcher.Execute(new ImportStations(openFileDialog.FileName))
            : Task.CompletedTask;
    }

    public Task ShowAddStation(StreamContext? context = null)
    {
        // With no context given, the latest stream context is used.
        return dispatcher.Execute(new OpenAddUserStation(context ?? streamContextFactory.Latest));
    }

    public Task ShowEditStation(Station? station = null)
    {
        station ??= streamContextFactory.Latest.Station;
        // A station that is not editable opens no editor and just completes.
        return station.IsEditable
            ? dispatcher.Execute(new OpenEditStation(station))
            : Task.CompletedTask;
    }

    public Task ShowOpenUrl()
    {
        return dispatcher.Execute(new ShowOpenUrlNotification());
    }

    public bool ToggleAlwaysOnTop()
    {
        var result = false;

        // The lambda writes the flipped value into the setting and into result at once: stored
        // false becomes true and true is returned. If Modify had not run the lambda before
        // returning, false would be returned.
        userSettings.Modify(settings => result = settings.UserInterface.AlwaysOnTop = !settings.UserInterface.AlwaysOnTop);

        return result;
    }

    public Task ToggleWindow()
    {
        return dispatcher.Execute(new ToggleWindow());
    }

    public Task Handle(StateChanged message)
    {
        // Forwarded so a subscriber re-reads Title, which depends on the stream state.
        updatedSubject.OnNext(message);

        return Task.CompletedTask;
    }

    public Task Handle(TrackUpdated message)
    {
        // Forwarded so a subscriber refreshes the shown track title and time.
        updatedSubject.OnNext(message);

        return Task.CompletedTask;
    }

    public IObservable<IEvent> WhenUpdated { get; }
}
