using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;

// The audio library is one per process, as in the program, so hosts must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Screamer.Tests;

/// <summary>
/// The program's host, built in the order Program builds it, less the WPF part, over a content
/// root in a temporary folder.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
	private TestHost(string contentRoot, IHost host)
	{
		ContentRoot = contentRoot;
		Host = host;
	}

	public string ContentRoot { get; }

	public IHost Host { get; }

	public IServiceProvider Services => Host.Services;

	public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

	/// <summary>
	/// Every outside address points at a closed port of this machine, unless a test sets it.
	/// </summary>
	private static readonly Dictionary<string, string?> Unreachable = new[]
	{
		ScreamerVersionConfiguration.ApiAddressKey, ScreamerVersionConfiguration.LogServiceUrlKey,
		ScreamerVersionConfiguration.PresetsVersionUriKey, ScreamerVersionConfiguration.PresetsUriKey,
		ScreamerVersionConfiguration.AlbumArtSearchAddressKey, ScreamerVersionConfiguration.UpgradeEndpointKey,
	}.ToDictionary(key => key, _ => (string?)"http://127.0.0.1:9/");

	public static string NewContentRoot() => Directory.CreateTempSubdirectory("screamer-tests-").FullName;

	public static async Task<TestHost> StartAsync(string? contentRoot = null, string[]? args = null,
		IDictionary<string, string?>? settings = null, Action<IServiceCollection>? services = null)
	{
		contentRoot ??= NewContentRoot();
		args ??= [];
		var host = new HostBuilder()
			.UseContentRoot(contentRoot)
			.ConfigureHostConfiguration(builder => builder
				.AddConfiguration(new ScreamerVersionConfiguration())
				.AddInMemoryCollection(Unreachable)
				.AddInMemoryCollection(settings ?? new Dictionary<string, string?>()))
			.ConfigureServices(collection =>
			{
				collection.AddScreamerCoreSettings();
				collection.AddScreamerCore(args);
				collection.AddScreamerCoreUiSettings();
				collection.AddScreamerCoreUi();
				collection.AddBassAudio();
				collection.AddScreamerCoreDesktop();
				services?.Invoke(collection);
			})
			.ConfigureLogging(logging =>
			{
				logging.SetCommandLineOptions(args);
				logging.AddDesktopTinyLogger(false);
				logging.AddUiLogger();
			})
			.Build();
		await host.StartAsync();
		return new TestHost(contentRoot, host);
	}

	/// <summary>
	/// Waits until the condition holds, for at most ten seconds.
	/// </summary>
	public static async Task WaitUntil(Func<bool> condition)
	{
		for (var waited = 0; !condition(); waited += 50)
		{
			Assert.True(waited < 10_000, "The condition did not hold in time.");
			await Task.Delay(50);
		}
	}

	public async ValueTask DisposeAsync()
	{
		await Host.StopAsync();
		Host.Dispose();
	}
}
