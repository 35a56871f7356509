/*
 * Checks that user settings survive a restart through UserSettings.json in the content root, and
 * that an unreadable file leaves the defaults in place.
 */
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Settings;

namespace Screamer.Tests.Core;

public class SettingsTests
{
	[Fact]
	public async Task Settings_changed_in_one_run_are_there_in_the_next()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			host.Get<ISettings<UserSettings>>().Modify(s =>
			{
				s.Favorites = ["api-a"];
				s.Audio.StereoSeparation = 0.25f;
				s.UserInterface.AlwaysOnTop = true;
			});
		}

		// The first host has been stopped and disposed here, so the file check and the second run
		// see what that run left behind.
		Assert.True(File.Exists(Path.Combine(contentRoot, "UserSettings.json")));
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			var settings = await host.Get<ISettings<UserSettings>>().ReadAsync();
			Assert.Equal(["api-a"], settings.Favorites);
			Assert.Equal(0.25f, settings.Audio.StereoSeparation);
			Assert.True(settings.UserInterface.AlwaysOnTop);
		}
	}

	[Fact]
	public async Task A_broken_settings_file_gives_the_defaults()
	{
		var contentRoot = TestHost.NewContentRoot();
		// Invalid JSON is written before the host starts; the asserted values are the defaults: no
		// favourites and album art shown.
		File.WriteAllText(Path.Combine(contentRoot, "UserSettings.json"), "{ not json");

		await using var host = await TestHost.StartAsync(contentRoot);

		var settings = await host.Get<ISettings<UserSettings>>().ReadAsync();
		Assert.Empty(settings.Favorites);
		Assert.True(settings.UserInterface.ShowAlbumArt);
	}
}
