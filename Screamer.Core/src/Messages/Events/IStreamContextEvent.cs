/*
 * An event that carries the StreamContext it refers to.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Messages.Events
{
    public interface IStreamContextEvent : IEvent
    {
        StreamContext Context { get; }
    }
}
