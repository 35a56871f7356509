/*
 * A logger provider that returns one shared UiErrorLogger for every category name, so all
 * categories reach the same static handler.
 */
using Microsoft.Extensions.Logging;

namespace Screamer.Core.Ui.Services.ErrorHandling
{
    public sealed class UiErrorLoggerProvider : ILoggerProvider
    {
        #region Fields

        private static readonly ILogger Logger = new UiErrorLogger();

        #endregion

        #region Constructors

        public UiErrorLoggerProvider()
        {
            // Intentionally left empty.
        }

        #endregion

        #region Methods

        public ILogger CreateLogger(string categoryName)
        {
            return Logger;
        }

        /// <summary>
        /// There is nothing to release, since the shared logger lives for the whole process.
        /// </summary>
        public void Dispose()
        {
            // Intentionally left empty.
        }

        #endregion
    }
}
