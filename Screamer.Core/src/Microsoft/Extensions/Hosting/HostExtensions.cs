using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using System.Runtime.InteropServices;

namespace Microsoft.Extensions.Hosting;

/// <summary>Set of extension methods for <see cref="IHost" />.</summary>
public static partial class HostExtensions
{
    /// <summary>Logs information about the environment.</summary>
    /// <param name="host"><see cref="IHost" />.</param>
    /// <returns><see cref="IHost" />.</returns>
    public static IHost LogEnvironment(this IHost host)
    {
        var loggerFactory = host.Services.GetRequiredService<ILoggerFactory>();
        // A fixed category name is used, so these entries group under "Screamer.Core" rather than
        // under a type name.
        var logger = loggerFactory.CreateLogger("Screamer.Core");

        // Logged at Debug level, so nothing appears unless Debug is enabled for that category.
        RuntimeInfoType(logger, ScreamerVersion.BuildChannel, RuntimeInformation.FrameworkDescription, RuntimeInformation.OSDescription);

        // The host is returned unchanged so the call can be chained.
        return host;
    }

    [LoggerMessage(Level = LogLevel.Debug, Message = "Channel: {channel}\nRuntime: {runtime}\nPlatform: {platform}")]
    static partial void RuntimeInfoType(ILogger logger, string channel, string runtime, string platform);
}
