/*
 * Builds a station's connection-failure message and filters stations by a space-separated query.
 * Plain terms must all appear in each station's SearchHash, and terms like "3.s" then narrow the
 * result to one station by its one-based position.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using CommunityToolkit.Diagnostics;
using System;
using System.Linq;

namespace Screamer.Core.Models
{
    public static class StationExtensions
    {
        /// <summary>
        /// Captures the leading digits before ".s". Only the start is anchored, so "3.sx" also
        /// matches and yields 3.
        /// </summary>
        private static readonly Regex StationIndexRegex = new Regex(@"^(\d+)\.s");

        public static string GetCouldNotConnectMessage(this Station station)
        {
            Guard.IsNotNull(station, nameof(station));
            if (string.IsNullOrWhiteSpace(station.GetDisplayName()))
            {
                return "Couldn't connect to station";
            }
            return "Couldn't connect to " + station.GetDisplayName();
        }

        public static IEnumerable<Station> Search(this IEnumerable<Station> stations, string query)
        {
            Guard.IsNotNull(stations, nameof(stations));
            Guard.IsNotNull(query, nameof(query));

            if (string.IsNullOrWhiteSpace(query))
            {
                return stations;
            }
            var terms = query.Split(' ').Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            var indexTerms = terms.Where(t => GetStationIndexRegex().IsMatch(t));
            var nameTerms = terms.Where(t => !GetStationIndexRegex().IsMatch(t));
            // With no plain terms, All is true and every station passes.
            var initialMatches = from station in stations
                                 where nameTerms.All(name => station.SearchHash.ContainsIgnoringCase(name))
                                 select station;

            var distinctMatches = initialMatches.Distinct();

            // Each index term keeps one match by one-based position: "2.s" becomes
            // Skip(1).Take(1). A later index term indexes that one-item result, so only "1.s"
            // keeps it. Digits too large for int fail TryParse and leave matches unchanged.
            return indexTerms.Aggregate(distinctMatches, (matches, term) =>
            {
                Guard.IsNotNull(matches, nameof(matches));
                Guard.IsNotNull(term, nameof(term));
                if (GetStationIndexRegex().IsMatch(term) && int.TryParse(GetStationIndexRegex().Match(term).Groups[1].Value, out var enumerableIndex))
                {
                    return matches.Skip(enumerableIndex - 1).Take(1);
                }
                return matches;
            });
        }

        private static Regex GetStationIndexRegex()
        {
            return StationIndexRegex;
        }
    }
}
