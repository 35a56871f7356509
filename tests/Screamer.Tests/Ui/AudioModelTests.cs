/*
 * Drives the audio model inside a full test host and checks volume, mute, device switching, audio
 * reset, the compressor and stereo separation. Audio starts up asynchronously, so tests wait for
 * IsInitialized or an AudioInitialized update before acting, and changes that take effect over
 * time are polled with WaitUntil.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Services.Audio.Filters;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Audio.Events;
using Screamer.Core.Ui.ApplicationModels.Streaming;

namespace Screamer.Tests.Ui;

/// <summary>
/// Volume, devices and sound settings through the program's audio model.
/// </summary>
public class AudioModelTests(StandInServerFixture server) : IClassFixture<StandInServerFixture>
{
	[Fact]
	public async Task Volume_and_mute_act_on_the_playing_stream()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var audio = host.Get<IAudioModel>();
		await TestHost.WaitUntil(() => audio.IsInitialized);
		await host.Get<IStreamModel>().ConnectToUrl(server.Url("streams/echo"));

		audio.SetVolume(0.5);
		await host.Get<IDispatcher>().Execute(new ChangeVolume(0.2));
		// ChangeVolume adds to the current volume: 0.5 + 0.2 = 0.7, compared to three decimal
		// places.
		Assert.Equal(0.7, audio.GetVolume(), 3);

		Assert.True(audio.ToggleMute());
		Assert.True(audio.IsMuted());
		// Muting brings the volume to zero over time rather than at once, hence the wait; unmuting
		// brings back the 0.7 set before.
		await TestHost.WaitUntil(() => audio.GetVolume() == 0);
		Assert.False(audio.ToggleMute());
		await TestHost.WaitUntil(() => Math.Abs(audio.GetVolume() - 0.7) < 0.001);
	}

	[Fact]
	public async Task A_device_switch_and_an_audio_reset_initialize_the_audio_again()
	{
		await using var host = await TestHost.StartAsync();
		var audio = host.Get<IAudioModel>();
		await TestHost.WaitUntil(() => audio.IsInitialized);
		var device = Assert.Single(audio.Devices);

		// Subscribed before the switch, so the AudioInitialized raised by it is not missed.
		var switched = audio.WhenUpdated.OfType<AudioInitialized>().FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
		await audio.SwitchOutputDevice(device.Id);
		await switched;
		Assert.True(Assert.Single(audio.DeviceMenuItems).IsChecked);

		var reset = audio.WhenUpdated.OfType<AudioInitialized>().FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
		await audio.ResetAudioSubsystem();
		await reset;
		Assert.True(audio.IsInitialized);
	}

	[Fact]
	public async Task Compressor_and_stereo_separation_reach_the_sample_processor()
	{
		await using var host = await TestHost.StartAsync();
		var audio = host.Get<IAudioModel>();
		var processor = host.Get<IAudioSampleProcessor>();

		Assert.True(audio.ToggleCompressor());
		audio.SetStereoSeparation(0);
		await TestHost.WaitUntil(() => host.Get<ISettings<UserSettings>>().Value.Audio.StereoSeparation == 0);

		// Separation moves smoothly, so a long stretch of loud left-only samples is needed.
		var samples = new float[200_000];
		// Interleaved stereo: even indices (left) hold 3, odd ones (right) stay 0, giving 100,000
		// frames.
		for (var i = 0; i < samples.Length; i += 2)
		{
			samples[i] = 3;
		}

		await TestHost.WaitUntil(() =>
		{
			// ProcessAudio works in place and carries state between calls, so each try processes a
			// fresh copy until the last frame's two channels match (separation 0) and no sample
			// exceeds 1 (the compressor).
			var block = (float[])samples.Clone();
			processor.ProcessAudio(block, block.Length);
			return Math.Abs(block[^2] - block[^1]) < 0.01 && block.All(sample => Math.Abs(sample) <= 1);
		});

		// Quiet audio afterwards is not raised: the gain recovers no further than unity.
		await TestHost.WaitUntil(() =>
		{
			var quiet = Enumerable.Repeat(0.1f, 200_000).ToArray();
			processor.ProcessAudio(quiet, quiet.Length);
			// The expected last sample, sin(0.1 × 1.2566371), is about 0.1253.
			return Math.Abs(quiet[^1] - Math.Sin(0.1 * 1.2566371)) < 0.001;
		});
	}
}
