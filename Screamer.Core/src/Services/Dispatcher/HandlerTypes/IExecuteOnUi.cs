/*
 * Command handler with the same contravariant shape as IExecute, but a distinct type.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher.HandlerTypes
{
  public interface IExecuteOnUi<in TC>
    where TC : ICommand
  {
    Task Handle(TC message);
  }
}
