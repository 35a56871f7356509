/*
 * Builds the core's service graph in two steps: AddScreamerCoreSettings registers the JSON
 * settings files, and AddScreamerCore registers the dispatcher, HTTP clients, station providers
 * and streaming services. Nearly everything is a singleton, and several interfaces are registered
 * as lambdas that resolve one concrete singleton, so a single instance answers under many service
 * types. IStationApi is the exception: it is transient, and each resolve builds a new StationApi
 * on a named HttpClient.
 */
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Screamer.Core.Configuration;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.AlbumArt.Providers;
using Screamer.Core.Services.Api;
using Screamer.Core.Services.Audio.Filters;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Endpoints;
using Screamer.Core.Services.Hosting;
using Screamer.Core.Services.InterProcess;
using Screamer.Core.Services.Logging;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers;
using Screamer.Core.Services.Stations.Providers.Api;
using Screamer.Core.Services.Stations.Providers.Presets;
using Screamer.Core.Services.Stations.Providers.UserStations;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

public static class ScreamerCoreConfiguration
{
	/// <summary>
	/// Registers the settings files of the core: the user's settings and the usage statistics.
	/// </summary>
	public static IServiceCollection AddScreamerCoreSettings(this IServiceCollection services)
	{
		// Both files share one source-generated JSON context, which lists UserSettings and
		// Statistics as serializable types.
		services.AddSettingsFile<UserSettings>(CoreSettingsContext.Default);
		services.AddSettingsFile<Statistics>(CoreSettingsContext.Default);
		return services;
	}

	/// <summary>
	/// Registers the dispatcher, the station providers, streaming and the services they use.
	/// </summary>
	public static IServiceCollection AddScreamerCore(this IServiceCollection services, IReadOnlyList<string> args)
	{
		// Dispatcher: handlers are found in the container under their handler interfaces.
		services.AddSingleton<IDispatcher, DispatcherInstance>();
		// The delegate resolves IDispatcher only when it is invoked, not when the delegate is
		// created.
		services.AddSingleton<GetDispatcher>(provider => provider.GetRequiredService<IDispatcher>);
		services.AddSingleton<IHandlerResolver, HandlerResolver>();
		services.AddSingleton<IInnerDispatcher, HandlerDispatcher>();
		services.AddSingleton<ObservableDispatcher>();
		// IInnerDispatcher is registered twice: resolving all of them gives both the handler
		// dispatcher and the observable one, while a single resolve returns the last registration.
		services.AddSingleton<IInnerDispatcher>(provider => provider.GetRequiredService<ObservableDispatcher>());
		// The same ObservableDispatcher instance also serves as IDispatcherObserver.
		services.AddSingleton<IDispatcherObserver>(provider => provider.GetRequiredService<ObservableDispatcher>());
		// TryAdd keeps any IUiMarshaler registered before this call; NullUiMarshaler applies only
		// when none is.
		services.TryAddSingleton<IUiMarshaler, NullUiMarshaler>();

		// The command-line args are captured here and handed over when the host resolves its
		// hosted services.
		services.AddSingleton<IHostedService>(provider => new HostLifetimePublisher(provider.GetRequiredService<IDispatcher>(), args));
		services.AddSingletonWithInterfaces(typeof(AppDomainExceptionHandler));

		// HTTP: every outside address is read from the configuration.
		services.AddHttpClient(string.Empty, client => client.DefaultRequestHeaders.UserAgent.ParseAdd(ScreamerVersion.StreamingUserAgent));
		// Each call of the delegate creates a client from the factory, using the unnamed
		// configuration above with the streaming user agent.
		services.AddSingleton<GetDefaultHttpClient>(provider => () => provider.GetRequiredService<IHttpClientFactory>().CreateClient());
		// GetValue falls back to ScreamerVersion.ApiAddress when the configuration lacks the
		// ApiAddress key.
		services.AddHttpClient(nameof(StationApi), (provider, client) => client.BaseAddress = provider.GetRequiredService<IConfiguration>().GetValue(ScreamerVersionConfiguration.ApiAddressKey, ScreamerVersion.ApiAddress));
		services.AddSingleton<GetStationApi>(provider => () => new StationApi(provider.GetRequiredService<IHttpClientFactory>().CreateClient(nameof(StationApi))));
		// Transient, so each resolve runs GetStationApi and gets a fresh StationApi.
		services.AddTransient<IStationApi>(provider => provider.GetRequiredService<GetStationApi>()());

		// Stations: each provider once, the aggregate as the station provider of the program.
		services.AddSingleton<ApiStationProvider>();
		services.AddSingleton<PresetsProvider>();
		services.AddSingleton<UserStationProvider>();
		services.AddSingleton<IUpdateableStationProvider>(provider => provider.GetRequiredService<ApiStationProvider>());
		// Only the API and preset providers are updateable; both registrations resolve the same
		// singletons as their concrete types.
		services.AddSingleton<IUpdateableStationProvider>(provider => provider.GetRequiredService<PresetsProvider>());
		// The aggregate gets the three concrete singletons, so the program sees one station list
		// while each provider stays a single instance.
		services.AddSingleton<IStationProvider>(provider => new AggregateStationProvider(
			provider.GetRequiredService<IDispatcher>(),
			provider.GetRequiredService<ApiStationProvider>(),
			provider.GetRequiredService<PresetsProvider>(),
			provider.GetRequiredService<UserStationProvider>()));
		services.AddSingletonWithInterfaces(typeof(StationUpdateHandler));

		// Streaming.
		services.AddSingleton<IEndpointResolver, EndpointResolver>();
		// One factory holds every stream context, and StreamModel asks it for the latest context
		// and for all of them.
		services.AddSingleton<IStreamContextFactory, StreamContextFactory>();
		services.AddSingleton<IAlbumArtProvider, GoogleAlbumArtProvider>();
		services.AddSingleton<IStreamContextFeatureProvider, AlbumArtFeatureProvider>();
		services.AddSingletonWithInterfaces(typeof(StatisticsService));
		services.AddSingleton<IAudioSampleProcessor, AudioSampleProcessor>();

		services.AddSingleton<ISystemMessageSerializer, SystemMessageSerializer>();
		services.AddJsonData();
		return services;
	}
}
