/*
 * Command asking for a connection to a stream URL; Guard.IsNotNull throws on a null url, so Url is
 * never null.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;

namespace Screamer.Core.Services.Streaming.Commands
{
    public class ConnectToUrl : ICommand
    {
        private readonly Uri url;

        public ConnectToUrl(Uri url)
        {
            Guard.IsNotNull(url, nameof(url));

            this.url = url;
        }

        public Uri Url => url;
    }
}
