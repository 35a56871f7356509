/*
 * Exposes the current read-only Station list and an observable of StationsUpdated events.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Events;
using System;
using System.Collections.Generic;

namespace Screamer.Core.Services.Stations.Models;

public interface IStationProvider
{
  IObservable<StationsUpdated> WhenStationsUpdated { get; }

  IReadOnlyList<Station> Stations { get; }
}
