// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>Failures inside the logger itself go to standard error, never back to the code that logged.</summary>
internal static class InternalErrors
{
	public static void Report(string what, Exception exception)
	{
		try
		{
			Console.Error.WriteLine($"TinyLogger: {what}: {exception}");
		}
		catch
		{
			// Nowhere left to report to.
		}
	}
}
