using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Microsoft.Extensions.Hosting;

/// <summary>Set of extension methods for <see cref="IHostBuilder" />.</summary>
public static partial class HostBuilderExtensions
{
    /// <summary>Builds an instance of <see cref="IHost" /> and measures elapsed time in the process.</summary>
    /// <param name="builder"><see cref="IHostBuilder" />.</param>
    /// <returns><see cref="IHost" />.</returns>
    public static IHost TimedBuild(this IHostBuilder builder)
    {
        // The stopwatch covers only Build, so the logger lookup below is not counted in the logged
        // time.
        var watch = Stopwatch.StartNew();
        var result = builder.Build();
        watch.Stop();

        var logger = result.Services.GetRequiredService<ILogger<IHostBuilder>>();
        // The generated BuildTimeDebug sets SkipEnabledCheck, so this check is the only thing
        // keeping it from logging when Debug is off.
        if (logger.IsEnabled(LogLevel.Debug))
        {
            BuildTimeDebug(logger, watch.Elapsed);
        }

        return result;
    }

    [LoggerMessage(Level = LogLevel.Debug, Message = "Host built in {elapsed}", SkipEnabledCheck = true)]
    static partial void BuildTimeDebug(ILogger logger, TimeSpan elapsed);
}
