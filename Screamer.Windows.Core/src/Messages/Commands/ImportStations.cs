/*
 * Command carrying the source file path for a station import; a null, empty or whitespace path is
 * rejected at construction.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Microsoft.Toolkit.Diagnostics;

namespace Screamer.Windows.Core.Messages.Commands;

public class ImportStations : ICommand
{
	private readonly string _filePath;

	public ImportStations(string filePath)
	{
		Guard.IsNotNullOrWhiteSpace(filePath, nameof(filePath));

		_filePath = filePath;
	}

	public string FilePath => _filePath;
}
