/*
 * Event published at host start that carries the startup arguments.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System.Collections.Generic;
using System;

namespace Screamer.Core.Services.Hosting.Events
{
    public class HostStarted : IEvent
    {
        private readonly IReadOnlyList<string> startupArgs;

        public HostStarted(IReadOnlyList<string> startupArgs)
        {
            // A null argument list becomes an empty array, so subscribers need no null check.
            this.startupArgs = startupArgs ?? Array.Empty<string>();
        }

        public IReadOnlyList<string> StartupArgs => startupArgs;
    }
}
