using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Configuration;
using StandInServer;

namespace Screamer.Tests;

/// <summary>
/// The stand-in server, started once for a test class on a free port of this machine.
/// </summary>
public sealed class StandInServerFixture : IAsyncLifetime
{
	private WebApplication? _app;

	public Uri BaseAddress { get; private set; } = null!;

	public Recorder Recorder => _app!.Services.GetRequiredService<Recorder>();

	public Uri Url(string path) => new(BaseAddress, path);

	/// <summary>The settings that point every outside address of the program at this server.</summary>
	public Dictionary<string, string?> Settings => new()
	{
		[ScreamerVersionConfiguration.ApiAddressKey] = BaseAddress.ToString(),
		[ScreamerVersionConfiguration.LogServiceUrlKey] = Url("logs").ToString(),
		[ScreamerVersionConfiguration.PresetsVersionUriKey] = Url("presets/version").ToString(),
		[ScreamerVersionConfiguration.PresetsUriKey] = Url("presets/presets-v2.json").ToString(),
		[ScreamerVersionConfiguration.AlbumArtSearchAddressKey] = Url("search?tbm=isch&q=").ToString(),
		[ScreamerVersionConfiguration.UpgradeEndpointKey] = Url("upgrade/").ToString(),
	};

	public async Task InitializeAsync()
	{
		_app = StandInApp.Create("http://127.0.0.1:0");
		await _app.StartAsync();
		BaseAddress = StandInApp.BaseAddress(_app);
	}

	public async Task DisposeAsync()
	{
		await _app!.StopAsync();
		await _app.DisposeAsync();
	}
}
