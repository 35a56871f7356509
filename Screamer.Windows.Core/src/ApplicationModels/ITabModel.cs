/*
 * Contract for the open tabs and the active one, with async commands to show or close tabs and an
 * event stream that reports changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.ApplicationModels;

public interface ITabModel
{
    public Tab ActiveTab { get; }

    public IReadOnlyList<Tab> OpenTabs { get; }

    public IObservable<IEvent> WhenUpdated { get; }

    public Task CloseActiveTab();

    public Task CloseTab(Tab tab);

    public Task ShowTab(Tab tab);
}
