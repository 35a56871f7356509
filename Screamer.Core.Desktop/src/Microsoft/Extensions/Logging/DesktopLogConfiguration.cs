/*
 * Extension methods that set up desktop logging. AddDesktopTinyLogger sets TinyLogger to
 * single-line output with optional console rendering and exception handling, and registers
 * ConfigureTinyLoggerOptions to add the file renderer. SetCommandLineOptions turns command-line
 * flags into a minimum level and category filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Screamer.Core.Desktop.Configuration;
using Screamer.Core.Desktop.Services.Logging.Extenders;
using TinyLogger;

namespace Microsoft.Extensions.Logging
{
	public static class DesktopLogConfiguration
	{
		public static ILoggingBuilder AddDesktopTinyLogger(this ILoggingBuilder logging, bool useConsole)
		{
			logging.AddTinyLogger(options =>
			{
				options.SingleLine = true;
				options.TimestampFormat = "HH:mm:ss ";

				if (useConsole)
					options.Renderers.Add(new ConsoleCallerRenderer(logging));

				options.Signatures.Add(ex => ex.GetType().Name, ConsoleColor.Magenta);
				options.Extenders.Add(new ExceptionExtender());
			});

			// This is registered through DI instead of being added in the delegate above, because
			// its constructor needs IHostEnvironment to locate the log file.
			logging.Services.AddTransient<IConfigureOptions<TinyLoggerOptions>, ConfigureTinyLoggerOptions>();

			return logging;
		}

		public static ILoggingBuilder SetCommandLineOptions(this ILoggingBuilder logging, IReadOnlyList<string> args)
		{
			// --trace-logging takes precedence over --debug-logging, and with neither flag the
			// minimum is Information. Flags must match exactly.
			logging.SetMinimumLevel(ToLogLevel(args));
			// Category filters override the minimum level. So with --debug-logging, Microsoft and
			// Screamer categories log at Trace while the rest stop at Debug.
			if (args.Contains("--debug-logging"))
			{
				logging.AddFilter("Microsoft", LogLevel.Trace);
				logging.AddFilter("Screamer", LogLevel.Trace);
			}
			else
			{
				logging.AddFilter("drawille.Console", LogLevel.Warning);
			}

			return logging;
		}

		private static LogLevel ToLogLevel(IReadOnlyList<string> args)
		{
			if (args.Contains("--trace-logging"))
				return LogLevel.Trace;
			if (args.Contains("--debug-logging"))
				return LogLevel.Debug;

			return LogLevel.Information;
		}
	}
}
