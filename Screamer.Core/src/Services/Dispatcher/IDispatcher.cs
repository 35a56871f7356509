using Screamer.Core.Services.Dispatcher.MessageTypes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Dispatcher
{
  /// <summary>
  /// Factory delegate so callers resolve the dispatcher when needed.
  /// </summary>
  public delegate IDispatcher GetDispatcher();

  /// <summary>
  /// Commands go to one handler; events go to every observer. Both take batches of messages.
  /// </summary>
  public interface IDispatcher
  {
    /// <summary>
    /// Execute a command and let one handler perform its action.
    /// </summary>
    Task Execute<TC>(IReadOnlyList<TC> messages)
      where TC : class, ICommand;

    /// <summary>
    /// Publish an event to all interested observers.
    /// </summary>
    Task Publish<TE>(IReadOnlyList<TE> messages)
      where TE : class, IEvent;
  }
}
