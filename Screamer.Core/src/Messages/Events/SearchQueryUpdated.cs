using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Events
{
    /// <summary>
    /// Event carrying updated search text; null throws, while an empty string is accepted.
    /// </summary>
    public class SearchQueryUpdated : IEvent
    {
        private readonly string _query;

        public SearchQueryUpdated(string query)
        {
            Guard.IsNotNull(query, nameof(query));

            _query = query;
        }

        public string Query => _query;
    }
}
