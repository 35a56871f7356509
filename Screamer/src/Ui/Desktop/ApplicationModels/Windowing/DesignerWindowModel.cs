/*
 * Implements IWindowModel with no effects: every Task method returns an already completed task,
 * ToggleAlwaysOnTop reports true without storing anything, AlwaysOnTop keeps its default false,
 * the title is fixed and WhenUpdated never raises an event.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Ui.Desktop.ApplicationModels.Windowing;

public class DesignerWindowModel : IWindowModel
{
    public bool AlwaysOnTop { get; }

    public Task CenterWindow()
    {
        return Task.CompletedTask;
    }

    public Task ExportStations()
    {
        return Task.CompletedTask;
    }

    public Task FocusSearch()
    {
        return Task.CompletedTask;
    }

    public Task FocusSearchResults()
    {
        return Task.CompletedTask;
    }

    public Task ImportStations()
    {
        return Task.CompletedTask;
    }

    public Task ShowAddStation(StreamContext? context = null)
    {
        return Task.CompletedTask;
    }

    public Task ShowEditStation(Station? station = null)
    {
        return Task.CompletedTask;
    }

    public Task ShowOpenUrl()
    {
        return Task.CompletedTask;
    }

    public bool ToggleAlwaysOnTop()
    {
        return true;
    }

    public Task ToggleWindow()
    {
        return Task.CompletedTask;
    }

    public string Title { get; } = "Screamer Radio";

    /// <summary>
    /// Observable.Empty completes straight away, so a subscriber gets only the completion signal
    /// and never an update.
    /// </summary>
    public IObservable<IEvent> WhenUpdated { get; } = Observable.Empty<IEvent>();
}
