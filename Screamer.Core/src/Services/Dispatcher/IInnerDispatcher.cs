using Screamer.Core.Services.Dispatcher.MessageTypes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Dispatcher;

/// <summary>
/// Dispatcher without the class constraint on message types used by IDispatcher.
/// </summary>
public interface IInnerDispatcher
{
  /// <summary>
  /// Execute a command and let one handler perform its action.
  /// </summary>
  Task Execute<TC>(IReadOnlyList<TC> messages)
    where TC : ICommand;

  /// <summary>
  /// Publish an event to all interested observers.
  /// </summary>
  Task Publish<TE>(IReadOnlyList<TE> messages)
    where TE : IEvent;
}
