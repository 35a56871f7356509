namespace Screamer.Core.Exceptions;

/// <summary>
/// The program cannot start, for the reason in the message.
/// </summary>
public class StartupException : Exception
{
	public StartupException(string message) : base(message)
	{
	}
}
