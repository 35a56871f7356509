/*
 * Implements ISearchModel with fixed values and no behaviour. The query is empty, the favourites
 * filter is off, and search results are an empty array. WhenUpdated completes at once without
 * events, and the navigation and query methods do nothing.
 */
using System.Reactive.Linq;

namespace Screamer.Core.Ui.ApplicationModels.Search;



public class DesignerSearchModel : ISearchModel
{
    private readonly string _currentQuery = string.Empty;
    private readonly bool _showFavoritesOnly = false;
    private readonly IObservable<Screamer.Core.Services.Dispatcher.MessageTypes.IEvent> _whenUpdate = Observable.Empty<Screamer.Core.Services.Dispatcher.MessageTypes.IEvent>();

    public string CurrentQuery
    {
        get
        {
            return _currentQuery;
        }
    }

    public bool ShowFavoritesOnly
    {
        get
        {
            return _showFavoritesOnly;
        }
    }

    public IObservable<Screamer.Core.Services.Dispatcher.MessageTypes.IEvent> WhenUpdated
    {
        get
        {
            return _whenUpdate;
        }
    }



    public Task<IReadOnlyList<SearchResult>> GetSearchResults(string query)
    {
        return Task.FromResult<IReadOnlyList<SearchResult>>(Array.Empty<SearchResult>());
    }

    public void GoBack()
    {
    }

    public void GoForward()
    {
    }

    public void SearchQuery(string query, bool immediate)
    {
    }

    public Task SearchSubmit(string query)
    {
        return Task.CompletedTask;
    }

    public bool ToggleShowFavoritesOnly()
    {
        // Returns true without changing anything, so ShowFavoritesOnly still reads false
        // afterwards.
        return true;
    }
}
