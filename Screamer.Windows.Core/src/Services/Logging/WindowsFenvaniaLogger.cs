/*
 * Keeps the GetLogPublisher passed at construction, plus a lock object and a set of stream names,
 * to implement IFenvaniaLogger.
 */
using System.Collections.Generic;
using Screamer.Core.Infrastructure.Logging.Fenvania;
using Screamer.Core.Services.Logging.Fenvania;

namespace Screamer.Windows.Core.Services.Logging
{
    public class WindowsFenvaniaLogger : IFenvaniaLogger
    {
        private readonly GetLogPublisher _getLogPublisher;

        private readonly object _lock = new();
        /// <summary>
        /// A HashSet stores each name once, so adding a duplicate leaves it unchanged.
        /// </summary>
        private readonly HashSet<string> _logOutputStreams = new();

        public WindowsFenvaniaLogger(GetLogPublisher getLogPublisher)
        {
            _getLogPublisher = getLogPublisher;
        }
    }
}
