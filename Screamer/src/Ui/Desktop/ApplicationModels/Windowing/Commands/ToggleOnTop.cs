/*
 * A command with no data; sending it is the entire request.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Ui.Desktop.ApplicationModels.Windowing.Commands;

public class ToggleOnTop : ICommand
{
	public ToggleOnTop()
	{
	}
}
