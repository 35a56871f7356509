/*
 * Holds album art details as plain settable properties so they can be saved, and converts to and
 * from AlbumArtReference. A reference is rebuilt only when both Url and Description are present.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Screamer.Core.Services.AlbumArt;

namespace Screamer.Core.Configuration.Settings.Device
{
	public record AlbumArtState
	{
		public AlbumArtState() { }

		public AlbumArtState(AlbumArtReference reference)
		{
			DataUri = reference.DataUri;
			Description = reference.Description;
			Url = reference.Url;
		}

		public Uri? DataUri { get; set; }

		public string? Description { get; set; }

		public Uri? Url { get; set; }

		/// <summary>
		/// DataUri may be null; Url and Description may not.
		/// </summary>
		public AlbumArtReference? CreateReference()
		{
			if (Description is { } && Url is { })
				return new AlbumArtReference(Url, Description, DataUri);
			else
				return null;
		}

		/// <summary>
		/// A null reference gives a null state rather than an empty one.
		/// </summary>
		public static AlbumArtState? Create(AlbumArtReference? reference)
		{
			if (reference is null)
				return null;
			return new AlbumArtState(reference);
		}
	}
}
