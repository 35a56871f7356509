/*
 * Builds and parses data URIs. Bytes are encoded as base64 on the way out, and either base64 or
 * percent-encoded text is accepted on the way in.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Screamer.Core.Services.Data
{
    public static class DataUriBuilder
    {
        /// <summary>
        /// The groups are the media type before the first ';' or ',', the optional parameters, and
        /// then the payload after the first ','. The pattern is unanchored, so it matches from the
        /// first 'data:' anywhere in the string.
        /// </summary>
        private static readonly Regex _dataUriRegex = new Regex(@"data:([^;,]*)(;[^,]*)?,(.*)");

        public static bool TryCreateDataUri(string mediaType, byte[] data, out Uri dataUri)
        {
            // A null media type yields a URI starting 'data:;base64,'.
            return Uri.TryCreate("data:" + (mediaType ?? string.Empty) + ";base64," + Convert.ToBase64String(data), UriKind.Absolute, out dataUri);
        }

        public static bool TryParseDataUri(Uri url, out string mediaType, out byte[] data)
        {
            // Uses OriginalString, so the text parsed is exactly the string the Uri was built
            // from.
            return TryParseDataUri(url.OriginalString, out mediaType, out data);
        }

        public static bool TryParseDataUri(string url, out string mimeType, out byte[] data)
        {
            var match = DataUriRegex().Match(url);
            if (!match.Success)
            {
                data = null;
                mimeType = string.Empty;
                return false;
            }

            mimeType = match.Groups[1].Value;
            // Only parameters ending in ";base64" make the payload decode as base64;
            // invalid base64 throws FormatException instead of returning false. Otherwise
            // the payload is percent-decoded as UTF-8.
            data = match.Groups[2].Value.EndsWith(";base64", StringComparison.OrdinalIgnoreCase) ?
                Convert.FromBase64String(match.Groups[3].Value) :
                Encoding.UTF8.GetBytes(Uri.UnescapeDataString(match.Groups[3].Value));
            return true;
        }

        private static Regex DataUriRegex()
        {
            return _dataUriRegex;
        }
    }
}
