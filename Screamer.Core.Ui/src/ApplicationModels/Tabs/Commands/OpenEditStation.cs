/*
 * ICommand message carrying the Station to be edited, held read-only after construction.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Commands;

public class OpenEditStation : ICommand
{
    private readonly Station _station;

    public OpenEditStation(Station station)
    {
        // Throws ArgumentNullException on a null station, so Station is never null on a built
        // command.
        Guard.IsNotNull(station, nameof(station));
        _station = station;
    }

    public Station Station => _station;
}
