/*
 * Handles a critical error by logging it. Before the App has reached OnExit, it also shows a
 * Yes/No message box and, on Yes, sends the exception to the Fenvania logger as a critical report.
 * After OnExit it only logs a shutdown error.
 */
using System;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Windows;
using Screamer.Core.Configuration;
using Screamer.Core.Exceptions;
using Screamer.Core.Services.ErrorHandling;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Services.Tasks;

namespace Screamer.Windows
{
    public static partial class ErrorFallback
    {
        public static void CriticalErrorFallback(IServiceProvider serviceProvider, Exception ex)
        {
            var logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(ErrorFallback));
            // Once shutdown has begun, no dialog is shown and nothing is reported remotely.
            if (App.HasReachedOnExit)
            {
                LogShutdownError(logger, ex);
                return;
            }

            LogStartupError(logger, ex);

            var builder = new StringBuilder();
            builder.AppendLine(GetMessage(ex));
            builder.AppendLine();
            builder.AppendLine("Would you like to send an anonymous error report so the error can be investigated?");
            // A report is sent only if the user picks Yes; No or closing the box just returns.
            if (System.Windows.MessageBox.Show(builder.ToString(), "Screamer Radio: Startup Error", MessageBoxButton.YesNo, MessageBoxImage.Stop) == MessageBoxResult.Yes)
            {
                serviceProvider.GetRequiredService<IFenvaniaLogger>()
                    .Log("An error occurred during application startup", ex, LogLevel.Critical);
            }
        }

        private static string GetMessage(Exception ex)
        {
            // Only StartupException messages reach the user; any other exception shows a generic
            // text.
            return ex is StartupException ? ex.Message : "A critical error has occurred that can not be recovered.";
        }

        [LoggerMessage(0, LogLevel.Critical, "An error occurred during application startup")]
        private static partial void LogStartupError(ILogger logger, Exception ex);

        [LoggerMessage(1, LogLevel.Error, "An error occurred during application shutdown")]
        private static partial void LogShutdownError(ILogger logger, Exception ex);
    }
}
