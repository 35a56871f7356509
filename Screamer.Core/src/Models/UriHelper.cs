/*
 * Parses strings to Uri without throwing and tests whether a Uri points at a network host.
 */
using System;

namespace Screamer.Core.Models;
public static class UriHelper
{
    public static Uri? CreateOrDefault(string src, UriKind uriKind = UriKind.Absolute) => Uri.TryCreate(src, uriKind, out var uri) ? uri : null;

    public static bool CanConnectTo(this Uri uri)
    {
        var scheme = uri.Scheme;
        // Only these four schemes qualify, and each also needs a non-blank host.
        if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeFtp || scheme == Uri.UriSchemeNetTcp)
        {
            return !string.IsNullOrWhiteSpace(uri.Host);
        }

        return false;
    }
}
