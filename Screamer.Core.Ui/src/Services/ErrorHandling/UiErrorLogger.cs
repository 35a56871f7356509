/*
 * An ILogger that hands error-level entries to whichever UiErrorHandler sits in a static field
 * shared by all instances.
 */
using Microsoft.Extensions.Logging;
using System;


namespace Screamer.Core.Ui.Services.ErrorHandling
{
    public class UiErrorLogger : ILogger
    {
        #region Fields

        private static UiErrorHandler _handler;

        #endregion

        #region Methods

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        /// <summary>
        /// Error, Critical and any higher level pass; lower levels are filtered out.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel >= LogLevel.Error;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Entries logged before a handler is registered, or after it is cleared, are dropped
            // silently. The event id is not passed on.
            if (_handler != null && IsEnabled(logLevel))
            {
                _handler.Log(logLevel, state, exception, formatter);
            }
        }

        #endregion

        public static void ConfigureHandler(UiErrorHandler handler)
        {
            _handler = handler;
        }
    }
}
