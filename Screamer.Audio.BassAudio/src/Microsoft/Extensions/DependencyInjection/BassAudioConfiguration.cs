/*
 * Registers the BASS audio services with the dependency container: one device subsystem, reachable
 * under its own type and as the audio subsystem, plus the provider that adds BASS features to each
 * stream session.
 */
using Screamer.Audio.BassAudio;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;

namespace Microsoft.Extensions.DependencyInjection;

public static class BassAudioConfiguration
{
    public static IServiceCollection AddBassAudio(this IServiceCollection services)
    {
        // Registered as a singleton so every stream session asks the same subsystem for its output
        // device.
        services.AddSingleton<AudioDeviceSubsystem>(static provider => new AudioDeviceSubsystem(
            provider.GetRequiredService<ISettings<DeviceSettings>>(),
            provider.GetRequiredService<IStreamContextFactory>(),
            provider.GetRequiredService<IUiMarshaler>()));
        // Resolves the interface to the already registered subsystem, so both registrations share
        // one instance instead of creating a second one.
        services.AddSingleton<IAudioSubsystem>(provider => provider.GetRequiredService<AudioDeviceSubsystem>());
        services.AddSingleton<IStreamContextFeatureProvider, BassStreamContextFeatureProvider>();
        return services;
    }
}
