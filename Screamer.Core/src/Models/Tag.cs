/*
 * Builds a lowercase query term from a tag name: names containing a space are quoted, others get a
 * '#' prefix; null throws.
 */
using System;
using System.Linq;

using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Models
{
    public static class Tag
    {
        public static string FormatQuery(string tagName)
        {
            Guard.IsNotNull(tagName, nameof(tagName));

            if (tagName.Contains(' '))
            {
                return $"\"{tagName.ToLowerInvariant()}\"";
            }

            return $"#{tagName.ToLowerInvariant()}";
        }
    }
}
