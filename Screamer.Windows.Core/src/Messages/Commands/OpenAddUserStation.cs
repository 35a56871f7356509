/*
 * Command carrying the stream context for adding a user station; the context is stored exactly as
 * given, including null.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Commands;

public class OpenAddUserStation : ICommand
{
	private readonly StreamContext _context;

	public OpenAddUserStation(StreamContext context)
	{
		_context = context;
	}

	public StreamContext Context => _context;
}
