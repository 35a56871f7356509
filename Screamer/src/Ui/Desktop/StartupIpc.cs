/*
 * Decides at startup whether this launch should hand off to another process. A screamer-scheme URL
 * in the first argument is broadcast over the inter-process hub; otherwise, a running single
 * instance is told to restore. The result says whether either hand-off happened.
 */
using System;
using System.Threading.Tasks;

using Screamer.Core.Services.InterProcess;
using Screamer.Core.Messages.Commands;
using Screamer.Ui.Desktop.Services;
using Screamer.Ui.Desktop.Services.InterProcess;

namespace Screamer.Ui.Desktop
{
    public class StartupIpc
    {
        private readonly InterProcessMessageHub messageHub;

        public StartupIpc(InterProcessMessageHub messageHub)
        {
            this.messageHub = messageHub;
        }

        public async Task<bool> Handle(string[] args)
        {
            // Checked before any broadcast, so the URL broadcast and the restore branch see the
            // same answer.
            var singleInstanceActive = SingleInstanceHandler.SingleInstanceActive();
            if (TryGetResourceUrl(args, out var url))
            {
                if (await messageHub.BroadcastResourceUrl(url!, singleInstanceActive))
                {
                    return true;
                }
            }

            if (singleInstanceActive)
            {
                await messageHub.BroadcastMessage(new RestoreRunningInstance());
                return true;
            }

            return false;
        }

        private static bool TryGetResourceUrl(string[] args, out Uri? url)
        {
            url = null;
            return args.Length != 0 &&
                    Uri.TryCreate(args[0], UriKind.Absolute, out url) &&
                    url.Scheme == "screamer";
        }
    }
}
