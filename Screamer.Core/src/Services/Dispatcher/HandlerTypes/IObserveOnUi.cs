/*
 * Event handler shaped like IObserve but declared as a separate type.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher.HandlerTypes
{
  public interface IObserveOnUi<in TE>
    where TE : IEvent
  {
    Task Handle(TE message);
  }
}
