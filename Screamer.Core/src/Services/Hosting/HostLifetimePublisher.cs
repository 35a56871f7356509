using Microsoft.Extensions.Hosting;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Hosting.Events;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Screamer.Core.Services.Hosting
{
    /// <summary>
    /// Publishes lifetime events to the message broker since we can't otherwise
    /// get access to <see cref="IHostApplicationLifetime"></see> from non-<see cref="IHostedService"/> classes.
    /// </summary>
    public class HostLifetimePublisher : IHostedService
    {
        private readonly IDispatcher dispatcher;
        private readonly IReadOnlyList<string> args;

        public HostLifetimePublisher(IDispatcher dispatcher, IReadOnlyList<string> args)
        {
            this.dispatcher = dispatcher;
            this.args = args;
        }

        /// <summary>
        /// The cancellation token is not forwarded; completion depends only on the dispatcher's
        /// publish task.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            return dispatcher.Publish(new HostStarted(args));
        }

        /// <summary>
        /// Published when the host calls StopAsync during shutdown.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return dispatcher.Publish(new HostStopping());
        }
    }
}
