/*
 * Validates user station input lazily, yielding error messages in a fixed order of checks; an
 * empty sequence means the input passed.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Commands
{
    public partial class SaveUserStation : ICommand
    {
        /// <exception cref="InvalidOperationException" />
        public IEnumerable<string> ValidateStation(string stationId, string title, string websiteUrl, string categories, string sources)
        {
            // Each failed check ends the sequence, so a caller gets at most one message, and no
            // check runs until enumeration starts.
            if (string.IsNullOrWhiteSpace(title))
            {
                yield return $"The title cannot be empty.";
                yield break;
            }

            if (!Uri.IsWellFormedUriString(websiteUrl, UriKind.Absolute))
            {
                yield return $"The website URL must be absolute.";
                yield break;
            }

            // An empty result from ParseProperties counts as missing or invalid, for example
            // sources with no usable entry.
            var sourceUrls = ParseProperties(sources);
            if (sourceUrls.Count == 0)
            {
                yield return $"The property '{PropertyName.Source}' is missing or has an invalid value.";
                yield break;
            }

            // One relative entry, such as a bare path, fails the whole check even when the other
            // sources are absolute.
            if (sourceUrls.Any(static url => !url.IsAbsoluteUri))
            {
                yield return $"The source URL must be absolute.";
            }
        }
    }
}
