/*
 * Captures a snapshot of the playing stream context and can later rebuild a context from it. The
 * snapshot holds the station id and sources, stream and track details, album art and volume. It is
 * taken from a StreamContext, checked against one with Equals, and turned back into a live context
 * by Restore, which uses the station provider and context factory. The JSON hooks fill null child
 * objects with empty defaults and pass Volume through Limit before writing and after reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Screamer.Core.Configuration.Settings.Device;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl;
using Screamer.Core.Services;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Configuration.Settings.Device
{
	public record ApplicationState : IJsonOnDeserialized, IJsonOnSerializing
	{
		public ApplicationState() { }

		public ApplicationState(StreamContext context)
		{
			AlbumArt = AlbumArtState.Create(context.Features.GetFeature<IAlbumArtFeature>()?.LastAlbumArt);
			StationId = context.Station.Id;
			Stream = new StreamState(context.Session);
			Track = new TrackState(context.Session.Track);
			Sources = context.Station.Sources;
			// Volume is stored rounded to two decimals, so 0.4567 becomes 0.46 and Equals compares
			// like with like.
			Volume = RoundVolume(context.VolumeControl.Volume);
		}

		public string StationId { get; set; }

		public AlbumArtState AlbumArt { get; set; }

		public StreamState Stream { get; set; } = new StreamState();

		public TrackState Track { get; set; } = new TrackState();

		public IReadOnlyList<Uri> Sources { get; set; } = Array.Empty<Uri>();

		public double Volume { get; set; } = BaseVolumeControlFeature.DefaultVolume;

		public void OnDeserialized()
		{
			if (Stream is null)
				Stream = new StreamState();
			if (Track is null)
				Track = new TrackState();
			if (Sources is null)
				Sources = Array.Empty<Uri>();
			Validate();
		}

		public void OnSerializing()
		{
			Validate();
		}

		/// <summary>
		/// Compares field by field with a live context. The context's volume is rounded the same
		/// way before comparing, and its sources must match in the same order.
		/// </summary>
		public bool Equals(StreamContext? other)
		{
			if (other is null)
				return false;
			return
				object.Equals(AlbumArt, AlbumArtState.Create(other.Features.GetFeature<IAlbumArtFeature>()?.LastAlbumArt)) &&
				StationId == other.Station.Id &&
				Stream.Equals(other.Session) &&
				Track.Equals(other.Session.Track) &&
				MathEx.Equals(Volume, RoundVolume(other.VolumeControl.Volume)) &&
				SourcesEqual(other);
		}

		public StreamContext? Restore(IStationProvider stationProvider, IStreamContextFactory streamContextFactory)
		{
			// Restores only when the factory's Latest context reports empty; otherwise it returns
			// null.
			if (!streamContextFactory.Latest.IsEmpty)
				return null;

			if (string.IsNullOrWhiteSpace(StationId) && (Sources == null || Sources.Count == 0))
				return null;

			// Prefers a known station with the same id. When none matches, a station is built from
			// this state.
			var station =
				stationProvider.Stations.FirstOrDefault(MatchKnownStation) ??
				new Station(this);

			if (station.Sources.Count == 0)
				return null;

			var context = streamContextFactory.Create(station);
			context.Session.RestoreState(Stream, Track);
			context.VolumeControl.SetVolume(Volume);

			var albumArtFeature = context.Features.GetFeature<IAlbumArtFeature>();
			var albumArt = AlbumArt?.CreateReference();
			// Album art is put back only when the saved state yields a reference and the context
			// offers the feature.
			if (albumArt is { } && albumArtFeature is { })
				albumArtFeature.InsertAlbumArt(context.Session.Track, albumArt);
			
			return context;

			bool MatchKnownStation(Station station)
			{
				return station.Id == StationId;
			}
		}

		public void SetVolume(double volume)
		{
			Volume = RoundVolume(volume);
		}

		/// <summary>
		/// Order matters. Uri equality compares values, so the lists [a, b] and [b, a] are not
		/// equal.
		/// </summary>
		bool SourcesEqual(StreamContext other)
		{
			if (Sources is null || other.Station.Sources is null)
				return false;
			if (Sources.Count != other.Station.Sources.Count)
				return false;
			for (var i = 0; i < Sources.Count; i++)
			{
				if (Sources[i] != other.Station.Sources[i])
					return false;
			}
			return true;
		}

		void Validate()
		{
			Volume = Volume.Limit(min: 0.0, max: 1.0);
		}

		public static double RoundVolume(double volume)
		{
			return Math.Round(volume, 2);
		}
	}
}
