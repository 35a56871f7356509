/*
 * Extension methods that fill a LogEntry with build, exception, operating-system, process and
 * message fields, each returning the same entry so calls can be chained. AppendException builds on
 * the single-field setters below. It fills the message only when none is set yet, then records the
 * exception's type and the stack traces gathered from the exception.
 */
using System;
using System.Linq;
using System.Reflection;
using Screamer.Core.Configuration;

namespace Screamer.Core.Infrastructure.Logging.Fenvania
{
	public static class LogEntryExtensions
	{
		public static LogEntry AppendBuild(this LogEntry entry)
		{
			// The informational version is read from the assembly that defines ScreamerVersion; if
			// that attribute is absent, the null-conditional yields null for this field.
			entry.Set(LogFields.BuildCommit, typeof(ScreamerVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
			entry.Set(LogFields.BuildDate, ScreamerVersion.BuildDate);
			entry.Set(LogFields.BuildVersion, ScreamerVersion.Version.ToString());
			return entry;
		}

		public static LogEntry AppendException(this LogEntry entry, Exception exception)
		{
			if (exception == null)
			{
				return entry;
			}

			// SetIfEmpty keeps a message the caller already set, so the exception text only fills
			// a gap.
			entry.SetIfEmpty(LogFields.Message, exception.Message);
			SetErrorType(entry, exception.GetType());
			SetStackTrace(entry, exception);
			return entry;
		}

		public static LogEntry AppendOperatingSystem(this LogEntry entry)
		{
			entry.Set(LogFields.OperatingSystemName, Environment.OSVersion.VersionString);
			entry.Set(LogFields.OperatingSystemVersion, Environment.OSVersion.Version.ToString());
			return entry;
		}

		public static LogEntry AppendProcess(this LogEntry entry)
		{
			return entry.AppendProcess(global::System.Diagnostics.Process.GetCurrentProcess());
		}

		public static LogEntry AppendProcess(this LogEntry entry, global::System.Diagnostics.Process process)
		{
			// Both sides are in UTC, so local offsets cancel: start 10:00 UTC and now 10:05 UTC
			// gives five minutes.
			var processUptime = DateTime.UtcNow - process.StartTime.ToUniversalTime();
			return entry.Set(LogFields.ProcessUptime, processUptime);
		}

		public static LogEntry SetApplicationModule(this LogEntry entry, string module)
		{
			return entry.Set(LogFields.ApplicationModule, module);
		}

		public static LogEntry SetErrorHandled(this LogEntry entry, bool? handled)
		{
			return entry.Set(LogFields.ErrorHandled, handled);
		}

		public static LogEntry SetErrorType(this LogEntry entry, Type type)
		{
			// Type.ToString gives the namespace-qualified name, such as
			// System.InvalidOperationException.
			return entry.Set(LogFields.ErrorType, type.ToString());
		}

		public static LogEntry SetMessage(this LogEntry entry, string message)
		{
			return entry.Set(LogFields.Message, message);
		}

		public static LogEntry SetStackTrace(this LogEntry entry, Exception exception)
		{
			// Entries with no stack trace, as for an exception that was never thrown, are dropped,
			// and the list is reversed from the order FlattenToList returns.
			var stackTraces = exception.FlattenToList()
				.Where(f => f.StackTrace != null)
				.Select(f => f.StackTrace)
				.Reverse()
				.ToList();

			return entry.Set(LogFields.ExceptionStackTrace, stackTraces);
		}
	}
}
