using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Commands
{
    /// <summary>
    /// Command carrying submitted search text; null text throws, while empty text is accepted.
    /// </summary>
    public class SearchSubmit : ICommand
    {
        private readonly string _query;

        public SearchSubmit(string query)
        {
            Guard.IsNotNull(query, nameof(query));

            _query = query;
        }

        public string Query => _query;
    }
}
