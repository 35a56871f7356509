/*
 * Asynchronous command handler; contravariant, so a handler for a base command type accepts
 * derived commands.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher.HandlerTypes
{
  public interface IExecute<in TC>
    where TC : ICommand
  {
    Task Handle(TC message);
  }
}
