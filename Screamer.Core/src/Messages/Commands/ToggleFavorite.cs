using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Commands
{
    /// <summary>
    /// Command carrying the id of a station whose favorite state should flip; null, empty or
    /// whitespace-only ids throw.
    /// </summary>
    public class ToggleFavorite : ICommand
    {
        private readonly string _stationId;

        public ToggleFavorite(string stationId)
        {
            Guard.IsNotNullOrWhiteSpace(stationId, nameof(stationId));

            _stationId = stationId;
        }

        public string StationId => _stationId;
    }
}
