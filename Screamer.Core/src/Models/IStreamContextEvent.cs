/*
 * Marks a dispatcher event that carries the StreamContext it relates to.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Models;

public interface IStreamContextEvent : IEvent
{
  StreamContext Context { get; }
}
