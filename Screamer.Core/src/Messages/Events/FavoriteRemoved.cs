using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Events
{
    /// <summary>
    /// Event carrying the id of a station removed from favorites; null, empty or whitespace-only
    /// ids throw.
    /// </summary>
    public class FavoriteRemoved : IEvent
    {
        private readonly string _stationId;
    
        public FavoriteRemoved(string stationId)
        {
            Guard.IsNotNullOrWhiteSpace(stationId, nameof(stationId));
    
            _stationId = stationId;
        }
    
        public string StationId => _stationId;
    }
}
