/*
 * Publishes each distinct exception once to the remote log, dropping repeats and TestException
 * instances. Deduplication uses a lock-guarded set of message-plus-stack-trace keys that grows for
 * the instance's lifetime. The log entry comes from CreateLogEntry, and the publisher is fetched
 * through the GetLogPublisher delegate on every call.
 */
using Microsoft.Extensions.Logging;
using Screamer.Core.Infrastructure.Logging.Fenvania;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Ui.Exceptions;
using System;
using System.Collections.Generic;


namespace Screamer.Core.Ui.Services.Logging
{
    public partial class FenvaniaLogger : IFenvaniaLogger
    {
        #region Fields
        
        private readonly GetLogPublisher _getLogPublisher;
        private readonly object _padlock = new object();
        private readonly HashSet<string> _logEntryExceptionMessages = new HashSet<string>();

        #endregion

        #region Constructors
        
        public FenvaniaLogger(GetLogPublisher getLogPublisher)
        {
            _getLogPublisher = getLogPublisher;
        }

        #endregion

        #region Methods

        public void Log(string message, Exception exception, LogLevel logLevel)
        {
            if (exception == null)
            {
                return;
            }

            if (exception is TestException)
            {
                return;
            }

            // Identical exceptions thrown from the same spot share a key, so only the first is
            // sent. The same message coming from a different stack trace is sent again.
            var exceptionMessage = $"{exception.Message} {exception.StackTrace}";

            lock (_padlock)
            {
                if (_logEntryExceptionMessages.Contains(exceptionMessage))
                {
                    return;
                }

                _logEntryExceptionMessages.Add(exceptionMessage);
            }

            var logEntry = CreateLogEntry(message, exception, logLevel);

            _getLogPublisher()
                .PublishAsync(new LogEntry[] { logEntry });
        }

        #endregion
    }
}
