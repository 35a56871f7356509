/*
 * Adds a file renderer to TinyLogger's options. It writes to a log file under the host's content
 * root, named from the local day, month and year at the time Configure runs.
 */
using System;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Screamer.Core.Desktop.Services.Logging;
using Screamer.Core.Desktop.Services.Storage;
using TinyLogger;

namespace Screamer.Core.Desktop.Configuration
{
	public class ConfigureTinyLoggerOptions : IConfigureOptions<TinyLoggerOptions>
	{
		private readonly PhysicalFileProvider _fileProvider;

		public ConfigureTinyLoggerOptions(IHostEnvironment hostEnvironment)
		{
			_fileProvider = new PhysicalFileProvider(hostEnvironment);
		}

		public void Configure(TinyLoggerOptions options)
		{
			options.Renderers.Add(new FileReferenceRenderer(
				_fileProvider.GetLogFileReference($"{DateTime.Now:dd-MM-yyyy}.log")));
		}
	}
}
