/*
 * Command carrying search text and an Immediate flag; the constructor throws on null text but
 * accepts an empty string.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Commands
{
    public class SearchQuery : ICommand
    {
        private readonly string _query;
        private readonly bool _immediate;

        public SearchQuery(string query, bool immediate)
        {
            Guard.IsNotNull(query, nameof(query));

            _query = query;
            _immediate = immediate;
        }

        public string Query => _query;

        public bool Immediate => _immediate;
    }
}
