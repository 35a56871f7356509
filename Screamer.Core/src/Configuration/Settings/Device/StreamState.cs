/*
 * Saves a stream session's title and website URL and checks whether a session still has the same
 * values. A null session leaves both properties null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Screamer.Core.Models;

namespace Screamer.Core.Configuration.Settings.Device
{
    public record StreamState
    {
        public StreamState() { }

        public StreamState(StreamSession? streamSession)
        {
            if (streamSession is null)
                return;
            Title = streamSession.Title;
            WebsiteUrl = streamSession.WebsiteUrl;
        }

        public string? Title { get; set; }

        public Uri? WebsiteUrl { get; set; }

        public bool Equals(StreamSession streamSession)
        {
            // Uri equality here compares values, not references.
            return Title == streamSession.Title && WebsiteUrl == streamSession.WebsiteUrl;
        }
    }
}
