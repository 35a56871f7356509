/*
 * Event raised when a user station is added; the constructor rejects null and wraps the user
 * station in a shared `Station` model for handlers.
 */
using CommunityToolkit.Diagnostics;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;

using Station = Screamer.Core.Models.Station;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Events;

public class UserStationAdded : IEvent {
    readonly Station _station;
    public UserStationAdded(UserStation station) {
        Guard.IsNotNull(station);
        _station = new Station(station);
    }
    public Station Station => _station;
}
