using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Ui.ApplicationModels.Search.Events;



/// <summary>
/// Indicates the search filter has been modified and search results needs to be updated.
/// </summary>
public class SearchQueryUpdated(string query) : Screamer.Core.Services.Dispatcher.MessageTypes.IEvent
{
    /// <summary>
    /// Gets the search query.
    /// </summary>
    public string Query { get; } = ToGuardedQuery(query);



    /// <summary>
    /// Null throws. Any other string, including an empty one, is kept as given.
    /// </summary>
    private static string ToGuardedQuery(string query)
    {
        Guard.IsNotNull(query);

        return query;
    }
}
