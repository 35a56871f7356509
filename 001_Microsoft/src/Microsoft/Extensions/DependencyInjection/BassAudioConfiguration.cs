using Screamer.Audio.BassAudio;
using Screamer.Core.Models;

namespace Microsoft.Extensions.DependencyInjection;

public static class BassAudioConfiguration
{
    public static IServiceCollection AddBassAudio(this IServiceCollection services)
    {
        // Registered as a singleton so every stream session asks the same subsystem for its output
        // device.
        services.AddSingleton<AudioDeviceSubsystem>(static (_) => {
        });
        services.AddSingleton<IStreamContextFeatureProvider, BassStreamContextFeatureProvider>();
        return services;
    }
}
