/*
 * Adds a logging provider that shows UI errors, and builds the remote log publishing chain. An
 * HTTP client with GZip decompression and a retry policy feeds a JsonLogPublisher, which is
 * wrapped by a ThrottledLogPublisher and exposed as ILogPublisher and through a GetLogPublisher
 * delegate.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Configuration;
using Screamer.Windows.Core.Services.ErrorHandling;
using Polly;
using Polly.Extensions.Http;
using Screamer.Core.Infrastructure.Logging.Fenvania;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Services.Serializing;
using Screamer.Windows.Core.Services.Logging;

namespace Microsoft.Extensions.Logging
{
    public static class LogConfiguration
    {
        private static readonly Random jitterer = new Random();

        /// <summary>
        /// Two retries on transient HTTP errors. The waits are 4·2^attempt seconds plus 0–999 ms of
        /// jitter, so the first retry comes after about 8–9 s and the second after about 16–17 s.
        /// </summary>
        private static readonly IAsyncPolicy<HttpResponseMessage> retryPolicy = HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(2, retryAttempt =>
                TimeSpan.FromSeconds(4 * Math.Pow(2, retryAttempt)) + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)));

        /// <summary>
        /// Static, so every call to AddFenvaniaUiErrorLogger adds this same provider instance.
        /// </summary>
        private static readonly ILoggerProvider uiLoggerProvider = new UiErrorLoggerProvider();

        public static ILoggingBuilder AddFenvaniaUiErrorLogger(this ILoggingBuilder logging)
        {
            logging.Services
                .AddHttpClient("FenvaniaLogger").ConfigurePrimaryHttpMessageHandler(_ => new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip
                }).AddPolicyHandler(retryPolicy)
                .AddTypedClient((httpClient, sp) => new JsonLogPublisher(
                    httpClient,
                    sp.GetRequiredService<IJsonDataSerializer>(),
                    ScreamerVersion.FenvaniaLogServiceUrl,
                    "YOUR_LOG_SERVICE_APP_ID",
                    "YOUR_LOG_SERVICE_APP_KEY"));
            // Each ILogPublisher resolution wraps the typed JsonLogPublisher in a new throttling
            // decorator.
            logging.Services.AddTransient<ILogPublisher>(sp => new ThrottledLogPublisher(
                sp.GetRequiredService<JsonLogPublisher>(),
                sp.GetRequiredService<ILogger<ThrottledLogPublisher>>()));
            // The delegate resolves ILogPublisher only when it is invoked, and again on every
            // call.
            logging.Services.AddTransient(sp => new GetLogPublisher(() => sp.GetRequiredService<ILogPublisher>()));
            logging.Services.AddTransient<IFenvaniaLogger, WindowsFenvaniaLogger>();

            logging.AddProvider(uiLoggerProvider);

            return logging;
        }
    }
}
