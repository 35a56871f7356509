/*
 * Presents several station providers as one. Its list is all of their lists joined in the order
 * given, rebuilt on each read. A change in any of them is re-announced as a change of this
 * provider, and the merged subscription lasts until `Dispose`.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Services.Stations.Providers;

public class AggregateStationProvider : IStationProvider, IDisposable
{
	private readonly CompositeDisposable _disposable;
	private readonly IStationProvider[] _stationProviders;
	private readonly IObservable<StationsUpdated> _whenStationsUpdated;

	private readonly Subject<StationsUpdated> _stationsUpdatedSubject;
	private bool _disposed;

	/// <summary>
	/// A change of any provider's list is announced as a change of this one, to subscribers and
	/// through the dispatcher.
	/// </summary>
	public AggregateStationProvider(IDispatcher dispatcher, params IStationProvider[] stationProviders)
	{
		_stationProviders = stationProviders;
		_stationsUpdatedSubject = new Subject<StationsUpdated>();
		_whenStationsUpdated = _stationsUpdatedSubject.AsObservable();
		// The event carries this aggregate rather than the provider that changed, so listeners
		// read the combined list; with no providers, `Merge` completes at once and nothing is ever
		// announced.
		_disposable = new CompositeDisposable(
			stationProviders.Select(provider => provider.WhenStationsUpdated).Merge().Subscribe(_ =>
			{
				var stationsUpdated = new StationsUpdated(this);
				_stationsUpdatedSubject.OnNext(stationsUpdated);
				dispatcher.Publish(stationsUpdated);
			}));
	}

	public IObservable<StationsUpdated> WhenStationsUpdated => _whenStationsUpdated;

	public IReadOnlyList<Station> Stations => GetStations();

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}


	protected virtual void Dispose(bool disposing)
	{
		// Repeat calls do nothing.
		if (this._disposed)
		{
			return;
		}

		if (disposing)
		{
			_disposable.Dispose();
			_stationsUpdatedSubject.Dispose();
		}

		_disposed = true;
	}

	/// <summary>
	/// Builds a fresh immutable snapshot on each call; for example, providers holding [A, B] and
	/// [C] yield [A, B, C], and duplicates across providers are kept.
	/// </summary>
	private IReadOnlyList<Station> GetStations()
	{
		ImmutableArray<Station>.Builder builder = ImmutableArray.CreateBuilder<Station>();
		foreach (IStationProvider stationProvider in _stationProviders)
		{
			builder.AddRange(stationProvider.Stations);
		}

		return builder.ToImmutable();
	}
}
