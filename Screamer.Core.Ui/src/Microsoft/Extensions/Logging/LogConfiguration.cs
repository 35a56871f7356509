/*
 * Sets up remote log publishing and UI error logging. `AddFenvaniaLogger` registers a named HTTP
 * client with a retry policy and builds the JSON publisher on it, then exposes that publisher
 * through an interface, a factory delegate and the logger. `AddUiLogger` performs that
 * registration and adds one shared provider for UI errors.
 */
using System;
using System.Net.Http;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Polly;
using Polly.Extensions.Http;

using Screamer.Core.Infrastructure.Logging;
using Microsoft.Extensions.Configuration;
using Screamer.Core.Configuration;
using Screamer.Core.Infrastructure.Logging.Fenvania;
using Screamer.Core.Ui.Services.ErrorHandling;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Ui.Services.Logging;

namespace Microsoft.Extensions.Logging;

public static class LogConfiguration {
    static readonly Random RetryRandom = new();

    /// <summary>
    /// Retries only transient HTTP failures (5xx, 408 or a request exception), twice, each after 5
    /// to 9 whole seconds because the upper bound of Random.Next is exclusive, so up to three
    /// attempts.
    /// </summary>
    static readonly IAsyncPolicy<HttpResponseMessage> RetryPolicy =
        HttpPolicyExtensions.HandleTransientHttpError()
            .WaitAndRetryAsync(2, delegate { return TimeSpan.FromSeconds(RetryRandom.Next(5, 10)); });

    /// <summary>
    /// One provider instance shared by every logging builder that calls `AddUiLogger`.
    /// </summary>
    static readonly ILoggerProvider UiErrorProvider = new UiErrorLoggerProvider();

    public static IServiceCollection AddFenvaniaLogger(this IServiceCollection services) {
        _ = services
            .AddHttpClient(nameof(JsonLogPublisher))
            .ConfigurePrimaryHttpMessageHandler(_ => new HttpClientHandler())
            .AddPolicyHandler(RetryPolicy)
            .AddTypedClient<JsonLogPublisher>((client, sp) => new JsonLogPublisher(
                client,
                sp.GetRequiredService<IConfiguration>().GetValue(ScreamerVersionConfiguration.LogServiceUrlKey, ScreamerVersion.FenvaniaLogServiceUrl)!,
                "YOUR_LOG_SERVICE_APP_ID",
                "YOUR_LOG_SERVICE_APP_KEY"));

        _ = services.AddTransient<ILogPublisher>(sp => sp.GetRequiredService<JsonLogPublisher>());
        // The delegate resolves a publisher on each call rather than capturing one.
        _ = services.AddTransient<GetLogPublisher>(sp => () => sp.GetRequiredService<JsonLogPublisher>());
        _ = services.AddTransient<IFenvaniaLogger, FenvaniaLogger>();

        return services;
    }

    public static ILoggingBuilder AddUiLogger(this ILoggingBuilder logging) {
        _ = logging.Services.AddFenvaniaLogger();

        _ = logging.AddProvider(UiErrorProvider);
        
        return logging;
    }
}
