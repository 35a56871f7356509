/*
 * Command naming a user station to delete by id, rejecting a null, empty or whitespace id when it
 * is built.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.UserStations.Commands
{
    public class DeleteUserStation : ICommand
    {
        public DeleteUserStation(string stationId)
        {
            Guard.IsNotNullOrWhiteSpace(stationId, nameof(stationId));

            this.StationId = stationId;
        }

        public string StationId { get; }
    }
}
