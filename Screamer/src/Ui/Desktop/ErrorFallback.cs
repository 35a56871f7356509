/*
 * Handles an unrecoverable exception by logging it and, unless the app has already reached exit,
 * asking the user whether to send a report. CriticalErrorFallback gets a logger from the service
 * provider and branches on App.HasReachedOnExit. It then builds the dialog text with GetMessage
 * and, on Yes, forwards the exception to IFenvaniaLogger. The two source-generated log methods fix
 * the event IDs and levels.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Exceptions;
using Screamer.Core.Services.Logging.Fenvania;

namespace Screamer.Ui.Desktop;

public static partial class ErrorFallback
{
    public static void CriticalErrorFallback(IServiceProvider serviceProvider, Exception ex)
    {
        var logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(ErrorFallback));

        // During shutdown only an error-level entry is logged; no dialog is shown and nothing is
        // reported.
        if (App.HasReachedOnExit)
        {
            LogShutdownError(logger, ex);

            return;
        }

        LogStartupError(logger, ex);

        var message = GetMessage(ex);
        message += Environment.NewLine;
        message += Environment.NewLine;
        message += "Would you like to send an anonymous error report so the error can be investigated?";
        message += Environment.NewLine;

        var result = MessageBox.Show(message, "Screamer Radio: Startup Error", MessageBoxButton.YesNo, MessageBoxImage.Error);

        if (result == MessageBoxResult.Yes)
        {
            // Resolved only after the user agrees, so declining never touches the report logger.
            var fenvaniaLogger = serviceProvider.GetRequiredService<IFenvaniaLogger>();

            fenvaniaLogger.Log("An error occurred during application startup", ex, LogLevel.Critical);
        }
    }

    static string GetMessage(Exception ex)
    {
        // A StartupException's own message is shown to the user as-is; any other exception type
        // gets the generic text.
        return ex is StartupException
            ? ex.Message
            : "A critical error has occurred that can not be recovered.";
    }

    [LoggerMessage(0, LogLevel.Critical, "An error occurred during application startup")]
    static partial void LogStartupError(ILogger logger, Exception exception);

    [LoggerMessage(1, LogLevel.Error, "An error occurred during application shutdown")]
    static partial void LogShutdownError(ILogger logger, Exception exception);
}
