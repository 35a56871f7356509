/*
 * ICommand message carrying the StreamContext given at construction, exposed read-only through
 * Context and never replaced afterwards.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Commands;

public class OpenAddUserStation : ICommand
{
    private readonly StreamContext _context;

    public OpenAddUserStation(StreamContext context)
    {
        _context = context;
    }

    public StreamContext Context => _context;
}
