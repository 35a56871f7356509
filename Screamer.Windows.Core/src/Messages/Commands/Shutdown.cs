/*
 * A command with no data; sending it is the entire request.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Commands;

public class Shutdown : ICommand
{
	public Shutdown()
	{
	}
}
