/*
 * Turns sent commands and events into Rx streams: Execute and Publish push each message into one
 * of two subjects, and WhenCommand and WhenEvent expose them filtered by type. Plain subjects keep
 * no history, so subscribers see only later messages.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher;

public sealed class ObservableDispatcher : IInnerDispatcher, IDispatcherObserver, IDisposable
{
    private readonly Subject<ICommand> _observableCommandBus = new Subject<ICommand>();

    private readonly Subject<IEvent> _observableEventBus = new Subject<IEvent>();
    private bool _disposed;

    public void Dispose()
    {
        // A second call returns early, so the subjects are disposed only once.
        if (_disposed)
        {
            return;
        }

        this._observableCommandBus.Dispose();
        this._observableEventBus.Dispose();

        this._disposed = true;
    }

    public Task Execute<TC>(IReadOnlyList<TC> messages)
        where TC : ICommand
    {
        // Messages sent after disposal are dropped rather than pushed into disposed subjects,
        // which would throw.
        if (_disposed)
            return Task.CompletedTask;

        foreach (var message in messages)
        {
            this._observableCommandBus.OnNext(message);
        }

        return Task.CompletedTask;
    }

    public Task Publish<TE>(IReadOnlyList<TE> messages)
        where TE : IEvent
    {
        if (_disposed)
            return Task.CompletedTask;

        foreach (var message in messages)
        {
            this._observableEventBus.OnNext(message);
        }

        return Task.CompletedTask;
    }

    public IObservable<TC> WhenCommand<TC>()
        where TC : ICommand
    {
        // AsObservable stops callers from casting back to the subject and pushing into it, and
        // OfType keeps only TC messages.
        return this._observableCommandBus.AsObservable().OfType<TC>();
    }

    public IObservable<TE> WhenEvent<TE>()
        where TE : IEvent
    {
        return this._observableEventBus.AsObservable().OfType<TE>();
    }
}
