using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Storage;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

public static class SettingsConfiguration
{
	/// <summary>
	/// Registers settings of type T kept in the file "T.json" as JSON of the context, as
	/// ISettings of T and as a hosted service that loads them at start and writes them at stop.
	/// </summary>
	public static IServiceCollection AddSettingsFile<T>(this IServiceCollection services, JsonSerializerContext serializerContext)
		where T : class, new()
	{
		return services.AddSingletonWithInterfaces(typeof(SettingsProvider<T>), provider => new SettingsProvider<T>(
			provider.GetRequiredService<IDispatcher>(),
			serializerContext,
			provider.GetRequiredService<ILogger<SettingsProvider<T>>>(),
			provider.GetRequiredService<IFileProvider>(),
			typeof(T).Name + ".json"));
	}
}
