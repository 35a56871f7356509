/*
 * Forwards commands and events to system messaging, one at a time in list order, but only when
 * they are system messages marked for system-wide broadcast. Every other message passes through
 * without effect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Dispatcher.Models;
using Screamer.Core.Services.InterProcess;

namespace Screamer.Core.Services.Dispatcher
{
    public sealed class BroadcastDispatcher : IInnerDispatcher
    {
        private readonly ISystemMessaging _systemMessaging;

        public BroadcastDispatcher(ISystemMessaging systemMessaging)
        {
            _systemMessaging = systemMessaging;
        }

        /// <summary>
        /// Commands and events take the same relay path.
        /// </summary>
        public Task Execute<TC>(IReadOnlyList<TC> messages) where TC : ICommand
        {
            return RelayMessages(messages);
        }

        public Task Publish<TE>(IReadOnlyList<TE> messages) where TE : IEvent
        {
            return RelayMessages(messages);
        }

        private async Task RelayMessages<TM>(IEnumerable<TM> messages)
        {
            foreach (var message in messages)
            {
                // Each send is awaited before the next, so an exception from one stops the
                // remaining messages.
                if (message is SystemMessage systemMessage && systemMessage.Broadcast == Broadcast.System)
                {
                    await _systemMessaging.BroadcastMessage(systemMessage);
                }
            }
        }
    }
}
