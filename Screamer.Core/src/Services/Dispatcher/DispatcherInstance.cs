/*
 * Sends a batch of commands or events to every registered inner dispatcher at once, on a
 * thread-pool task. Both entry points check the batch first and return at once when it is empty.
 * They time the whole fan-out for a trace entry, and they turn any failure into a warning log
 * instead of a faulted task.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher;

public sealed partial class DispatcherInstance : IDispatcher
{
    private readonly IReadOnlyList<IInnerDispatcher> innerDispatchers;
    private readonly ILogger logger;

    public DispatcherInstance(IEnumerable<IInnerDispatcher> innerDispatchers, ILogger<DispatcherInstance> logger)
    {
        // Copied into a list once, so each call goes through the same fixed set of dispatchers.
        this.innerDispatchers = innerDispatchers.ToList();
        this.logger = logger;
    }

    public Task Execute<TC>(IReadOnlyList<TC> messages) where TC : class, ICommand
    {
        Guard.IsNotNull(messages);

        // Only concrete message types are accepted, and a batch typed as ICommand itself is
        // rejected before any task starts.
        if (typeof(TC) == typeof(ICommand))
        {
            throw new InvalidOperationException("Use msg as the concrete type, not as ICommand.");
        }

        if (messages.Count == 0)
        {
            return Task.CompletedTask;
        }

        // The fan-out runs on the thread pool, so no handler code runs on the caller's thread.
        return Task.Run(async () =>
        {
            try
            {
                // Measure's callback gets the elapsed time, and that becomes the trace entry with
                // the type name and batch size.
                using (TimedLogging.Measure(logger, elapsed => LogExecute(typeof(TC).Name, messages.Count, elapsed.TotalMilliseconds)))
                {
                    await Task.WhenAll(innerDispatchers.Select(d => d.Execute(messages)));
                }
            }
            catch (Exception e)
            {
                // Because the error is caught here, the returned task completes normally even when
                // a dispatcher or handler throws; the failure shows only as a warning.
                LogError(e, typeof(TC).Name);
            }
        });
    }

    /// <summary>
    /// Works like Execute, but for events, calling Publish on each inner dispatcher.
    /// </summary>
    public Task Publish<TE>(IReadOnlyList<TE> messages) where TE : class, IEvent
    {
        Guard.IsNotNull(messages);

        if (typeof(TE) == typeof(IEvent))
        {
            throw new InvalidOperationException("Use msg as the concrete type, not as IEvent.");
        }

        if (messages.Count == 0)
        {
            return Task.CompletedTask;
        }

        return Task.Run(async () =>
        {
            try
            {
                using (TimedLogging.Measure(logger, elapsed => LogPublish(typeof(TE).Name, messages.Count, elapsed.TotalMilliseconds)))
                {
                    await Task.WhenAll(innerDispatchers.Select(d => d.Publish(messages)));
                }
            }
            catch (Exception e)
            {
                LogError(e, typeof(TE).Name);
            }
        });
    }

    [LoggerMessage(EventId = 0, Level = LogLevel.Trace, Message = "Executed command of type {type_name}, {message_count} time(s) ({elapsed_ms:0.####} ms)")]
    private partial void LogExecute(string type_name, int message_count, double elapsed_ms);

    [LoggerMessage(EventId = 1, Level = LogLevel.Trace, Message = "Published message of type {type_name}, {message_count} time(s) ({elapsed_ms:0.####} ms)")]
    private partial void LogPublish(string type_name, int message_count, double elapsed_ms);

    [LoggerMessage(EventId = 2, Level = LogLevel.Warning, Message = "An error occurred while handling a message of type {type_name}")]
    private partial void LogError(Exception ex, string type_name);
}
