/*
 * A logger that passes warning-level and higher entries to the UiErrorHandler set through
 * ConfigureHandler, and drops every entry while no handler is set. The provider gives every
 * category the same shared instance, and scopes do nothing.
 */
using Microsoft.Extensions.Logging;
using Screamer.Core.System;

namespace Screamer.Windows.Core.Services.ErrorHandling;

public class UiErrorLogger : ILogger
{
	private static UiErrorHandler? _errorHandler;

	public IDisposable? BeginScope<TState>(TState state)
	{
		return NullDisposable.Instance;
	}

	public bool IsEnabled(LogLevel logLevel)
	{
		return logLevel >= LogLevel.Warning;
	}

	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
	{
		// The handler comes from a static field, so every logger instance forwards to the same
		// handler, or to none.
		if (_errorHandler is not null && IsEnabled(logLevel))
		{
			_errorHandler.Log(logLevel, state, exception, formatter);
		}
	}

	public static void ConfigureHandler(UiErrorHandler? handler)
	{
		_errorHandler = handler;
	}
}

public sealed class UiErrorLoggerProvider : ILoggerProvider
{
	/// <summary>
	/// A single instance serves all categories, since the logger keeps no state of its own.
	/// </summary>
	private static readonly ILogger _uiLoggerInstance = new UiErrorLogger();

	public ILogger CreateLogger(string categoryName)
	{
		return _uiLoggerInstance;
	}

	public void Dispose()
	{
	}
}
