using Screamer.Core.Models;

namespace Screamer.Core.Services.Streaming.Exceptions;

/// <summary>
/// A stream could not be connected; the context tells which one.
/// </summary>
public class ConnectionException : Exception
{
	public StreamContext? Context { get; private set; }

	internal void SetContext(StreamContext context) => Context = context;
}

/// <summary>
/// No source of the stream could be reached.
/// </summary>
public class ConnectionFailedException : ConnectionException
{
}

/// <summary>
/// The connection was given up, because the stream was stopped or replaced.
/// </summary>
public class ConnectionAbortedException : ConnectionException
{
}

public static class ConnectionExceptionExtensions
{
	/// <summary>
	/// Returns the same instance, so callers can write "throw new ConnectionFailedException().WithContext(context)".
	/// </summary>
	public static TException WithContext<TException>(this TException exception, StreamContext context)
		where TException : ConnectionException
	{
		exception.SetContext(context);
		return exception;
	}
}
