/*
 * Asynchronous event handler, contravariant in the event type TE.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher.HandlerTypes;

public interface IObserve<in TE>
  where TE : IEvent
{
  Task Handle(TE message);
}
