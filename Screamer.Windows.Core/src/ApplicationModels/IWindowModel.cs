/*
 * Contract for main-window commands: centring and toggling the window, keeping it on top, focusing
 * search, opening the add-station, edit-station and open-URL views, and importing or exporting
 * stations, with an event stream for changes.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.ApplicationModels;

public interface IWindowModel
{
    public bool AlwaysOnTop { get; }

    public string Title { get; }

    public IObservable<IEvent> WhenUpdated { get; }

    public Task CenterWindow();

    public Task ExportStations();

    public Task FocusSearch();

    public Task FocusSearchResults();

    public Task ImportStations();

    /// <summary>
    /// The parameter defaults to null, so callers may omit it, and the same holds for
    /// ShowEditStation.
    /// </summary>
    public Task ShowAddStation(StreamContext? context = null);

    public Task ShowEditStation(Station? station = null);

    public Task ShowOpenUrl();

    public bool ToggleAlwaysOnTop();

    public Task ToggleWindow();
}
