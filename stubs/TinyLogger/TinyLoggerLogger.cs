// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using Microsoft.Extensions.Logging;

namespace TinyLogger;

/// <summary>
/// Builds each entry's values, runs the extenders over them and queues the entry for the
/// renderers.
/// </summary>
internal sealed class TinyLoggerLogger : ILogger
{
	private readonly string _category;
	private readonly TinyLoggerOptions _options;
	private readonly IReadOnlyList<ILogExtender> _extenders;
	private readonly LogProcessor _processor;

	public TinyLoggerLogger(string category, TinyLoggerOptions options, IReadOnlyList<ILogExtender> extenders, LogProcessor processor)
	{
		_category = category;
		_options = options;
		_extenders = extenders;
		_processor = processor;
	}

	// Scopes are not rendered by this stand-in.
	public IDisposable? BeginScope<TState>(TState state) where TState : notnull => NoScope.Instance;

	public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && _processor.HasRenderers;

	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
	{
		if (formatter == null)
			throw new ArgumentNullException(nameof(formatter));
		if (!IsEnabled(logLevel))
			return;

		TokenizedMessage message;
		try
		{
			message = Build(logLevel, eventId, state, exception, formatter);
		}
		catch (Exception failure)
		{
			InternalErrors.Report("A log entry could not be built", failure);
			return;
		}

		_processor.Enqueue(message);
	}

	private TokenizedMessage Build<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
	{
		// Template properties first; the entry's own values below replace any of the same name.
		// Values may be null (a template argument that was null).
		var data = new Dictionary<string, object>(StringComparer.Ordinal);
		MessageTemplate? template = null;
		if (state is IEnumerable<KeyValuePair<string, object?>> properties)
		{
			foreach (var property in properties)
			{
				if (property.Key == LogEntryKeys.OriginalFormat)
				{
					if (property.Value is string format)
						template = MessageTemplate.Get(format);
				}
				else
				{
					data[property.Key] = property.Value!;
				}
			}
		}

		data[LogEntryKeys.Timestamp] = DateTimeOffset.Now;
		data[LogEntryKeys.LogLevel] = logLevel;
		data[LogEntryKeys.Category] = _category;
		data[LogEntryKeys.EventId] = eventId;
		data[LogEntryKeys.Message] = formatter(state, exception) ?? string.Empty;
		if (exception != null)
			data[LogEntryKeys.Exception] = exception;

		foreach (var extender in _extenders)
		{
			try
			{
				extender.Extend(data);
			}
			catch (Exception failure)
			{
				InternalErrors.Report($"Extender {extender.GetType().FullName} failed", failure);
			}
		}

		return new TokenizedMessage(data, template, _options);
	}

	private sealed class NoScope : IDisposable
	{
		public static readonly NoScope Instance = new();

		public void Dispose()
		{
		}
	}
}
