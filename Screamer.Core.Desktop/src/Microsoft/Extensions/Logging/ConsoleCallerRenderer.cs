using TinyLogger;

namespace Microsoft.Extensions.Logging;

/// <summary>
/// Writes each entry to standard output, in the tokens' colours.
/// </summary>
public class ConsoleCallerRenderer : ILogRenderer
{
	private static readonly object ConsoleGate = new();

	/// <summary>
	/// Renders for the caller that configures the logging builder.
	/// </summary>
	public ConsoleCallerRenderer(ILoggingBuilder logging)
	{
	}

	public Task Render(TokenizedMessage message)
	{
		using var lease = message.RentMessageTokenList();
		lock (ConsoleGate)
		{
			foreach (var token in lease.Value)
			{
				if (token.Color is { } color)
				{
					global::System.Console.ForegroundColor = color;
					global::System.Console.Write(token.ToString());
					global::System.Console.ResetColor();
				}
				else
				{
					global::System.Console.Write(token.ToString());
				}
			}
		}

		return Task.CompletedTask;
	}

	public Task Flush()
	{
		lock (ConsoleGate)
			global::System.Console.Out.Flush();

		return Task.CompletedTask;
	}
}
