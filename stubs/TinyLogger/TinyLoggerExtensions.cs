// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace TinyLogger;

public static class TinyLoggerExtensions
{
	/// <summary>
	/// Adds the TinyLogger provider (once) and the given options configuration. Further
	/// <c>IConfigureOptions&lt;TinyLoggerOptions&gt;</c> registrations run too, in registration
	/// order, when the provider is first created.
	/// </summary>
	public static ILoggingBuilder AddTinyLogger(this ILoggingBuilder builder, Action<TinyLoggerOptions> configure)
	{
		if (builder == null)
			throw new ArgumentNullException(nameof(builder));
		if (configure == null)
			throw new ArgumentNullException(nameof(configure));

		builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, TinyLoggerProvider>());
		builder.Services.Configure(configure);
		return builder;
	}
}
