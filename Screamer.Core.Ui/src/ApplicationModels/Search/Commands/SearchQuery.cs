using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Ui.ApplicationModels.Search.Commands;



/// <summary>
/// Updates the search filter which results in being displayed and responds with <see cref="Events.SearchQueryUpdated"/>.
/// </summary>
public class SearchQuery(string query, bool immediate) : Screamer.Core.Services.Dispatcher.MessageTypes.ICommand
{
    /// <summary>
    /// Gets the query value.
    /// </summary>
    public string Query { get; } = ToGuardedQuery(query);

    /// <summary>
    /// Gets the value indicating whether the query should be updated immediately, or after the user has stopped typing. Used to avoid updating full UI filters unnecessarily.
    /// </summary>
    public bool Immediate { get; } = immediate;



    /// <summary>
    /// Throws for null. An empty string passes, so clearing the filter is a valid query.
    /// </summary>
    private static string ToGuardedQuery(string query)
    {
        Guard.IsNotNull(query);

        return query;
    }
}
