/*
 * Passes commands and events to handlers taken from a resolver. Each batch is split between
 * handlers called directly and handlers whose calls go through a UI marshaler, and both groups
 * start together and are awaited as one.
 */
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher;

public sealed class HandlerDispatcher : IInnerDispatcher
{
    private readonly IHandlerResolver resolver;
    private readonly IUiMarshaler uiMarshaler;

    public HandlerDispatcher(IHandlerResolver resolver, IUiMarshaler uiMarshaler)
    {
        this.resolver = resolver;
        this.uiMarshaler = uiMarshaler;
    }

    public async Task Execute<TC>(IReadOnlyList<TC> messages) where TC : ICommand
    {
        // The direct and UI-bound handler sets run at the same time, so order holds only within
        // each set.
        await Task.WhenAll(
            ResolveAndApply<TC, IExecute<TC>>(messages, static (msg, h) => h.Handle(msg)),
            ResolveAndApply<TC, IExecuteOnUi<TC>>(messages, (msg, h) => HandleWithUiMarshaling(msg, h))
        );
    }

    public async Task Publish<TE>(IReadOnlyList<TE> messages) where TE : IEvent
    {
        await Task.WhenAll(
            ResolveAndApply<TE, IObserve<TE>>(messages, static (msg, h) => h.Handle(msg)),
            ResolveAndApply<TE, IObserveOnUi<TE>>(messages, (msg, h) => HandleWithUiMarshaling(msg, h))
        );
    }

    private Task ResolveAndApply<TM, TH>(IEnumerable<TM> msgs, Func<TM, TH, Task> consume)
    {
        // Rejects an interface message type; when reached from Execute or Publish, this exception
        // faults the task they return.
        if (typeof(TM).IsInterface)
        {
            throw new InvalidOperationException("Use msg as its interface being resolved, pass the msg itself as the first parameter.");
        }

        return resolver.ResolveHandlers<TH>(async handlers =>
        {
            // Messages go through one at a time, and each handler is awaited in turn. With 2
            // messages and 3 handlers, the first message passes through all 3 handlers before the
            // second starts, making 6 calls.
            foreach (var msg in msgs)
            {
                foreach (var handler in handlers)
                {
                    await consume(msg, handler);
                }
            }
        });
    }

    /// <summary>
    /// The overload is picked by handler type, and the handler call is awaited through the task the
    /// marshaler returns.
    /// </summary>
    private Task HandleWithUiMarshaling<TC>(TC msg, IExecuteOnUi<TC> handler) where TC : ICommand
    {
        return uiMarshaler.Invoke(() => handler.Handle(msg));
    }

    private Task HandleWithUiMarshaling<TE>(TE msg, IObserveOnUi<TE> handler) where TE : IEvent
    {
        return uiMarshaler.Invoke(() => handler.Handle(msg));
    }
}
