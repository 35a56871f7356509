/*
 * Turns application-level actions (upgrade checks, station refresh, shutdown) into command objects
 * and hands each one to the dispatcher, returning the dispatcher's task unchanged.
 */
using System.Threading.Tasks;

using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Stations.Commands;
using Screamer.Core.Ui.Messages.Commands;

namespace Screamer.Core.Ui.ApplicationModels;

public class ApplicationModel : IApplicationModel {
    readonly IDispatcher _dispatcher;

    public ApplicationModel(IDispatcher dispatcher) {
        _dispatcher = dispatcher;
    }

    public Task CheckForUpgrades() => _dispatcher.Execute(new CheckForUpgrades());

    public Task UpdateStations(bool requestedByUser) => _dispatcher.Execute(new UpdateStations(requestedByUser));

    public Task Shutdown() => _dispatcher.Execute(new Shutdown());
}
