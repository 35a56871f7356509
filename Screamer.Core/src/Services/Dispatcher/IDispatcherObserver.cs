using System;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Dispatcher.Models;

namespace Screamer.Core.Services.Dispatcher
{
  /// <summary>
  /// Stream view of dispatched messages, used alongside the handler interfaces to react to commands
  /// and events.
  /// </summary>
  public interface IDispatcherObserver
  {
    /// <summary>
    /// Observes command messages that can be handled and processed by
    /// an async <see cref="IExecute{TC}"/> or
    /// an async <see cref="IExecuteOnUi{TC}"/> implementation.
    /// </summary>
    IObservable<TC> WhenCommand<TC>()
      where TC : ICommand;

    /// <summary>
    /// Observes event messages that can be handled and processed by
    /// an async <see cref="IObserve{TE}"/> or
    /// an async <see cref="IObserveOnUi{TE}"/> implementation.
    ///
    /// In contrary to command messages, event messages are used to
    /// just observe that something has happened and to react accordingly,
    /// but without being able to change that something anymore.
    /// </summary>
    IObservable<TE> WhenEvent<TE>()
      where TE : IEvent;
  }
}
