/*
 * Command carrying the target file path for a station export; the constructor throws through the
 * guard on a null, empty or whitespace path.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.InterProcess;
using Microsoft.Toolkit.Diagnostics;

namespace Screamer.Windows.Core.Messages.Commands;

public class ExportStations : ICommand
{
	private readonly string _filePath;

	public ExportStations(string filePath)
	{
		Guard.IsNotNullOrWhiteSpace(filePath, nameof(filePath));

		_filePath = filePath;
	}

	public string FilePath => _filePath;
}
