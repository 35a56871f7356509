/*
 * Turns exceptions reported through ExceptionLogger into an error notification in the application.
 * The constructor subscribes the instance to ExceptionLogger and Dispose unsubscribes it, so it
 * receives reports only between those two calls. Each logged exception, whether handled or not,
 * dispatches exactly one ShowApplicationNotification command of type Error.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Resources;
using Screamer.Core.Services.Audio.Exceptions;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.System;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Enums;

namespace Screamer.Windows.Views.NotificationBar.NotificationProviders
{
    public class ExceptionNotificationProvider : INotificationProvider, IDisposable, IExceptionLogger
    {
        private readonly IDispatcher dispatcher;

        public ExceptionNotificationProvider(IDispatcher dispatcher)
        {
            if (dispatcher == null) throw new ArgumentNullException(nameof(dispatcher));

            this.dispatcher = dispatcher;
            // Because subscription happens here, the instance keeps receiving reports until it is
            // disposed.
            ExceptionLogger.RegisterHandler(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing only on the disposing path means a finalizer-driven call does
                // nothing.
                ExceptionLogger.UnregisterHandler(this);
            }
        }

        public Task LogAsync(Exception exception, bool handled)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            // Audio initialization failures get the audio-specific text, and any other exception
            // gets the generic internal-error text. Both are followed by the error-report-sent
            // text, separated by a space.
            if (exception is AudioInitializationException)
            {
                dispatcher.Execute(new ShowApplicationNotification
                {
                    Message = string.Format("{0} {1}",
                        ErrorMessages.AudioFailedOther, ErrorMessages.ErrorReportSent),
                    Type = NotificationType.Error
                });
            }
            else
            {
                dispatcher.Execute(new ShowApplicationNotification
                {
                    Message = string.Format("{0} {1}",
                        ErrorMessages.InternalError, ErrorMessages.ErrorReportSent),
                    Type = NotificationType.Error
                });
            }

            // All work is done synchronously before returning, so an already completed task is
            // returned; the handled flag does not change the message.
            return SafeTask.CompletedTask;
        }
    }
}
