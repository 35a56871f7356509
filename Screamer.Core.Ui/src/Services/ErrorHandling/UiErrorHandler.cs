/*
 * Turns error-level log entries that carry an exception into user notifications and remote error
 * reports, following the user's privacy choice. As a hosted service it puts itself into
 * UiErrorLogger's static handler slot on start and clears it on stop, so entries reach it only
 * while the host runs. Reports go through IFenvaniaLogger, while notifications and confirmation
 * prompts go out as commands through IDispatcher.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Audio.Exceptions;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Services.Settings;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;
using System;
using System.Threading;
using System.Threading.Tasks;
using Screamer.Core.Resources;


namespace Screamer.Core.Ui.Services.ErrorHandling
{
    public class UiErrorHandler : IHostedService
    {
        private readonly IDispatcher _dispatcher;
        private readonly IFenvaniaLogger _fenvaniaLogger;
        private readonly ISettings<UserSettings> _userSettings;

        #region Constructors

        public UiErrorHandler(IDispatcher dispatcher, IFenvaniaLogger fenvaniaLogger, ISettings<UserSettings> userSettings)
        {
            _dispatcher = dispatcher;
            _fenvaniaLogger = fenvaniaLogger;
            _userSettings = userSettings;
        }

        #endregion

        #region Methods

        public Task StartAsync(CancellationToken cancellationToken)
        {
            UiErrorLogger.ConfigureHandler(this);

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            UiErrorLogger.ConfigureHandler(null);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Entries without an exception are ignored. The text is formatted once up front, so the
        /// same message is reused if the report is sent later.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (exception == null)
            {
                return;
            }

            var message = formatter(state, exception);

            // The setting is read on every call, so a changed privacy choice applies to the next
            // error. When reports are allowed, the report is sent at once and the user is only
            // told that it happened.
            if (_userSettings.Value.Privacy.AllowAutomaticErrorReports)
            {
                // An AudioInitializationException gets audio-specific wording; every other
                // exception gets the generic internal-error text.
                var notificationMessage = exception is AudioInitializationException
                    ? ErrorMessages.AudioFailedOther + " " + ErrorMessages.ErrorReportSent
                    : ErrorMessages.InternalError + " " + ErrorMessages.ErrorReportSent;

                _fenvaniaLogger.Log(message, exception, logLevel);

                _dispatcher.Execute(new ShowApplicationNotification(notificationMessage, NotificationType.Danger));
            }
            else
            {
                // Nothing is sent yet on this path. The ConfirmAction carries a callback that
                // sends the same report only if the user confirms, while choosing skip leaves it
                // unsent.
                var notificationMessage = exception is AudioInitializationException
                    ? ErrorMessages.AudioFailedOther + " " + ErrorMessages.ConfirmErrorReport
                    : ErrorMessages.InternalError + " " + ErrorMessages.ConfirmErrorReport;

                _dispatcher.Execute(new ConfirmAction(
                    NotificationType.Danger,
                    notificationMessage,
                    ApplicationResources.ConfirmActionConfirm,
                    ErrorMessages.SkipThisError,
                    () => _fenvaniaLogger.Log(message, exception, logLevel)));
            }
        }

        #endregion
    }
}
