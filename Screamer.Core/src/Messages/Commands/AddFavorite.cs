/*
 * Command carrying the id of a station to add to favorites; the constructor throws on a null,
 * empty or whitespace-only id.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Commands
{
    public class AddFavorite : ICommand
    {
        private readonly string _stationId;

        public AddFavorite(string stationId)
        {
            Guard.IsNotNullOrWhiteSpace(stationId, nameof(stationId));

            _stationId = stationId;
        }

        public string StationId => _stationId;
    }
}
