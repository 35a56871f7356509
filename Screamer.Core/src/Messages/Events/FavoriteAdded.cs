using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Events
{
    /// <summary>
    /// Event carrying the id of a station added to favorites; null, empty or whitespace-only ids
    /// throw.
    /// </summary>
    public class FavoriteAdded : IEvent
    {
        private readonly string _stationId;
    
        public FavoriteAdded(string stationId)
        {
            Guard.IsNotNullOrWhiteSpace(stationId, nameof(stationId));
    
            _stationId = stationId;
        }
    
        public string StationId => _stationId;
    }
}
