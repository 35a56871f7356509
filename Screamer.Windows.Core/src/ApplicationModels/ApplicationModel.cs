/*
 * Wraps each application request in a new command object and passes it to the injected dispatcher,
 * returning the dispatcher's task for callers to await.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Stations.Commands;
using Screamer.Windows.Core.Messages.Commands;

namespace Screamer.Windows.Core.ApplicationModels;

public class ApplicationModel(IDispatcher dispatcher) : IApplicationModel
{
    public Task CheckForUpgrades() =>
        dispatcher.Execute(new CheckForUpgrades());

    /// <summary>
    /// The requestedByUser flag is copied into the command unchanged.
    /// </summary>
    public Task UpdateStations(bool requestedByUser) =>
        dispatcher.Execute(new UpdateStations(requestedByUser));

    public Task Shutdown() =>
        dispatcher.Execute(new Shutdown());
}
