using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    /// <summary>
    /// Search queries with back and forward history, and a favourites-only filter.
    /// </summary>
    public interface ISearchModel
    {
        string CurrentQuery { get; }

        /// <summary>
        /// Determines whether to show favorites only in navigational search or current search results.
        /// </summary>
        bool ShowFavoritesOnly { get; }

        IObservable<IEvent> WhenUpdated { get; }

        Task<IReadOnlyList<SearchResult>> GetSearchResults(string query);

        void GoBack();

        void GoForward();

        /// <summary>
        /// The immediate flag selects between running the query now and leaving it to run later.
        /// </summary>
        void SearchQuery(string query, bool immediate);

        /// <summary>
        /// Submits a query.
        /// 
        /// Note: Invoke a UI focus on send search results after this.
        /// </summary>
        Task SearchSubmit(string query);

        bool ToggleShowFavoritesOnly();
    }
}
