/*
 * Keys of the dictionary a LogEntry sends as its exception details. LogEntry.Set replaces the
 * value under a key, so each name holds one value per report, and Message is also read back
 * through LogEntry.Message.
 */
namespace Screamer.Core.Infrastructure.Logging.Fenvania;

/// <summary>
/// Names of the fields of a <see cref="LogEntry"/>.
/// </summary>
public static class LogFields
{
	public const string ApplicationModule = "application_module";
	public const string BuildCommit = "build_commit";
	public const string BuildDate = "build_date";
	public const string BuildVersion = "build_version";
	public const string ErrorHandled = "error_handled";
	public const string ErrorType = "error_type";
	public const string ExceptionStackTrace = "exception_stack_trace";
	public const string Message = "message";
	public const string OperatingSystemName = "os_name";
	public const string OperatingSystemVersion = "os_version";
	public const string ProcessUptime = "process_uptime";
}
