using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Api.Models;

namespace Screamer.Core.Services.Stations.Providers.Api.Models;

public record LocalStationList
{
	public LocalStationList()
	{
	}

	public LocalStationList(IEnumerable<Station> stations)
	{
		Guard.IsNotNull(stations, nameof(stations));

		// Both stamps hold only the UTC date, not the time of day.
		LastUpdate = DateTime.UtcNow.Date;
		LastFullUpdate = DateTime.UtcNow.Date;

		// Nulls are dropped and the list is sorted by Title, so merged lists come out sorted too.
		Stations = stations.Where((e) => e != null).OrderBy((e) => e!.Title).ToImmutableArray();
	}

	/// <summary>
	/// Updated stations replace existing ones with the same Id and the rest are kept. LastUpdate
	/// becomes today, while LastFullUpdate keeps the old list's value.
	/// </summary>
	public LocalStationList(LocalStationList stationList, IEnumerable<Station> updatedStations) : this(Merge(stationList.Stations, updatedStations))
	{
		Guard.IsNotNull(stationList, nameof(stationList));
		Guard.IsNotNull(updatedStations, nameof(updatedStations));

		LastFullUpdate = stationList.LastFullUpdate;
	}

	protected LocalStationList(LocalStationList original)
	{
		Version = original.Version;
		LastUpdate = original.LastUpdate;
		LastFullUpdate = original.LastFullUpdate;
		Stations = original.Stations;
	}

	protected virtual Type EqualityContract => typeof(LocalStationList);

	// ReSharper disable once MemberInitializerValueIgnored
	public string Version { get; set; } = Constants.ApiListVersion;

	public DateTime LastUpdate { get; set; } = DateTime.MinValue;

	public DateTime LastFullUpdate { get; set; } = DateTime.MinValue;

	public IReadOnlyList<Station> Stations { get; set; } = Array.Empty<Station>();

	public bool IsCorrectVersion()
	{
		return Version == Constants.ApiListVersion;
	}

	private static IEnumerable<Station> Merge(IEnumerable<Station> existing, IEnumerable<Station>? updates)
	{
		if (updates == null || !updates.Any())
			return existing;

		// ToDictionary throws if the existing list holds two stations with one Id. Among updates,
		// the last one with existing given Id wins.
		var result = existing.ToDictionary((e) => e.Id);

		foreach (var station in updates)
		{
			result[station.Id] = station;
		}

		return result.Values;
	}
}
