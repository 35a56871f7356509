// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TinyLogger;

/// <summary>
/// The logger provider registered by <see cref="TinyLoggerExtensions.AddTinyLogger"/>. The
/// options, renderers and extenders are read once, when the provider is created; disposing it
/// writes out the queued entries and flushes the renderers.
/// </summary>
[ProviderAlias("TinyLogger")]
internal sealed class TinyLoggerProvider : ILoggerProvider
{
	private readonly ConcurrentDictionary<string, TinyLoggerLogger> _loggers = new(StringComparer.Ordinal);
	private readonly TinyLoggerOptions _options;
	private readonly IReadOnlyList<ILogExtender> _extenders;
	private readonly LogProcessor _processor;

	public TinyLoggerProvider(IOptions<TinyLoggerOptions> options)
	{
		_options = options.Value;
		_extenders = _options.Extenders.ToArray();
		_processor = new LogProcessor(_options.Renderers.ToArray());
	}

	public ILogger CreateLogger(string categoryName) =>
		_loggers.GetOrAdd(categoryName, name => new TinyLoggerLogger(name, _options, _extenders, _processor));

	public void Dispose() => _processor.Dispose();
}
