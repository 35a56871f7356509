/*
 * Backs the main window by building the title from the latest stream context, reading and toggling
 * the always-on-top flag in user settings, and turning window actions into dispatcher commands.
 * Import and export first ask for a file through a Win32 file dialog and dispatch only after the
 * user confirms it. StateChanged and TrackUpdated events are passed on unchanged to WhenUpdated
 * subscribers.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels;

public sealed class WindowModel : IWindowModel,
    IDisposable,
    IObserve<StateChanged>,
    IObserve<TrackUpdated>
{
    private readonly IDisposable unsubscriber;
    private readonly IDispatcher dispatcher;
    private readonly IStreamContextFactory streamContextFactory;
    private readonly ISettings<UserSettings> userSettings;

    /// <summary>
    /// Relays dispatcher events and is exposed only through whenUpdatedObservable.
    /// </summary>
    private readonly Subject<IEvent> whenUpdated;
    private bool isDisposed;
    private readonly IObservable<IEvent> whenUpdatedObservable;

    public bool AlwaysOnTop => userSettings.Value.UserInterface.AlwaysOnTop;

    public string Title
    {
        get
        {
            var context = streamContextFactory.Latest;

            // With no active stream, the title falls back to the bare application name.
            if (context.IsEmpty || context.IsInactive())
            {
                return Strings.Application_Name;
            }

            // With a track title the text reads track time, separator, track name; without one it
            // uses the total streaming time and the session title.
            return context.Session.Track.HasTitle()
                ? $"{context.Session.TotalTrackTime.ToShortString()} {Strings.Window_Separator} {context.Session.Track.DisplayTitle}"
                : $"{context.Session.TotalStreamingTime.ToShortString()} {Strings.Window_Separator} {context.Session.Title}";
        }
    }

    public IObservable<IEvent> WhenUpdated => whenUpdatedObservable;

    /// <summary>
    /// Repeat calls return early; unsubscriber is disposed before the subject.
    /// </summary>
    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }

        unsubscriber.Dispose();
        whenUpdated.Dispose();
        isDisposed = true;
    }

    public Task CenterWindow() => dispatcher.Execute(new CenterWindow());

    public Task ExportStations()
    {
        // CheckFileExists is off because export may create a new file, and OverwritePrompt asks
        // before an existing file is replaced.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = Strings.List_ExportTitle,
            FileName = Strings.List_Filename,
            DefaultExt = Defaults.List_FilenameExtension,
            Filter = $"{Defaults.List_FileDescription} {Strings.List_Filter}",
            CheckFileExists = false,
            CheckPathExists = true,
            OverwritePrompt = true
        };

        var result = dialog.ShowDialog();

        // ShowDialog returns a nullable bool that is false or null when the dialog is cancelled,
        // and in that case no command is dispatched.
        if (result != true)
        {
            return Task.CompletedTask;
        }

        return dispatcher.Execute(new ExportStations(dialog.FileName));
    }

    public Task FocusSearch() => dispatcher.Execute(new FocusSearch());

    public Task FocusSearchResults() => dispatcher.Execute(new FocusSearchResults());

    public Task ImportStations()
    {
        // Unlike export, import requires the chosen file to exist.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = Strings.List_ImportTitle,
            FileName = Strings.List_Filename,
            DefaultExt = Defaults.List_FilenameExtension,
            Filter = $"{Defaults.List_Csv_FileDescription} {Strings.List_Filter}",
            CheckFileExists = true,
            CheckPathExists = true
        };

        var result = dialog.ShowDialog();

        if (result != true)
        {
            return Task.CompletedTask;
        }

        return dispatcher.Execute(new ImportStations(dialog.FileName));
    }

    /// <summary>
    /// Without a context argument, the latest stream context is used.
    /// </summary>
    public Task ShowAddStation(StreamContext? context = null) => dispatcher.Execute(new OpenAddUserStation(context ?? streamContextFactory.Latest));

    public Task ShowEditStation(Station? station = null)
    {
        // Defaults to the station of the latest stream context.
        station ??= streamContextFactory.Latest.Station;

        // Stations that cannot be edited are ignored silently, and no OpenEditStation command is
        // sent.
        if (!station.IsEditable)
        {
            return Task.CompletedTask;
        }

        return dispatcher.Execute(new OpenEditStation(station));
    }

    public Task ShowOpenUrl() => dispatcher.Execute(new ShowOpenUrlNotification());

    public bool ToggleAlwaysOnTop()
    {
        var result = false;

        // The flag is flipped and its new value captured inside the callback; that captured value
        // is returned.
        userSettings.Modify(s =>
        {
            s.UserInterface.AlwaysOnTop = !s.UserInterface.AlwaysOnTop;
            result = s.UserInterface.AlwaysOnTop;
        });

        return result;
    }

    public Task ToggleWindow() => dispatcher.Execute(new ToggleWindow());

    /// <summary>
    /// Forwards the event unchanged to WhenUpdated subscribers.
    /// </summary>
    public Task Handle(StateChanged message)
    {
        whenUpdated.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(TrackUpdated message)
    {
        whenUpdated.OnNext(message);
        return Task.CompletedTask;
    }
}
