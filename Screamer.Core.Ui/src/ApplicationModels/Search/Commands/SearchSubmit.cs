using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Ui.ApplicationModels.Search.Commands;



/// <summary>
/// Updates the search filter which results in being displayed and responds with status events.
/// </summary>
public class SearchSubmit(string query) : Screamer.Core.Services.Dispatcher.MessageTypes.ICommand
{
    /// <summary>
    /// Gets the search query.
    /// </summary>
    public string Query { get; } = ToGuardedQuery(query);



    /// <summary>
    /// Null throws. Empty or whitespace queries pass through unchanged.
    /// </summary>
    private static string ToGuardedQuery(string query)
    {
        Guard.IsNotNull(query);

        return query;
    }
}
