/*
 * Builds design-time user stations with id "mock", a fixed URI and an empty second URI list. They
 * convert implicitly to Station, so sample data can be used wherever a Station is expected.
 */
namespace Screamer.Ui.Desktop.Views.DesignTime;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;

public record MockStation : UserStation
{
    public MockStation(string title) : this(title, Array.Empty<string>()) { }

    public MockStation(string title, IEnumerable<string> tags) : base("mock", title, mockUri,
        tags.ToImmutableArray(), Array.Empty<Uri>())
    {
    }

    public Station ToStation() => new(this);

    public static implicit operator Station(MockStation station) => station.ToStation();

    private static readonly Uri mockUri = new("https://example.com");
}
