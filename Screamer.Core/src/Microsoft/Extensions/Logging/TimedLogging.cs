/*
 * Times a block of code. Measure returns a disposable that starts a stopwatch at once and, when
 * disposed, hands the elapsed time to the caller's action.
 */
using System;
using System.Diagnostics;

namespace Microsoft.Extensions.Logging
{
    public static class TimedLogging
    {
        /// <summary>
        /// Message template fragment whose elapsed_ms value is formatted with up to four decimal
        /// places.
        /// </summary>
        public const string ElapsedMsFormat = " ({elapsed_ms:0.####} ms)";

        public static IDisposable Measure(this ILogger logger, Action<TimeSpan> logAction)
        {
            return new Timed(logAction);
        }

        sealed class Timed : IDisposable
        {
            readonly Action<TimeSpan> logAction;
            readonly Stopwatch stopwatch;

            bool isDisposed;

            public Timed(Action<TimeSpan> logAction)
            {
                this.logAction = logAction;
                stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                // Only the first Dispose logs.
                if (isDisposed)
                    return;

                stopwatch.Stop();
                logAction(stopwatch.Elapsed);

                isDisposed = true;
            }
        }
    }
}
