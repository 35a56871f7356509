/*
 * Lets callers dispatch a single command or event by wrapping it in a one-element array for the
 * list-based dispatcher methods.
 */
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Dispatcher
{
    public static class DispatcherExtensions
    {
        public static Task Execute<TC>(this IDispatcher dispatcher, TC message) where TC : class, ICommand
        {
            return dispatcher.Execute(new[] { message });
        }

        public static Task Publish<TE>(this IDispatcher dispatcher, TE message) where TE : class, IEvent
        {
            return dispatcher.Publish(new[] { message });
        }
    }
}
