/*
 * Search contract: results for a query, live query entry with an immediate flag, submission, back
 * and forward navigation, and a favorites-only filter toggle, with changes published on
 * WhenUpdated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Search
{
  public interface ISearchModel
  {
    #region Public Methods

    Task<IReadOnlyList<SearchResult>> GetSearchResults(string query);

    void GoBack();

    void GoForward();

    void SearchQuery(string query, bool immediate);

    Task SearchSubmit(string query);

    bool ToggleShowFavoritesOnly();

    #endregion

    #region Public Properties

    string CurrentQuery { get; }

    bool ShowFavoritesOnly { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
