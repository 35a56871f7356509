/*
 * Contract for album art: fetching or cycling the image for an optional StreamContext, and
 * toggling whether art is shown, with ShowAlbumArt and WhenUpdated exposing the result.
 */
using System;
using System.Threading.Tasks;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels
{
	public interface IAlbumArtModel
	{
	  #region Public Methods

	  bool CycleAlbumArt(StreamContext context = null);

	  Task<AlbumArtImage> GetAlbumArt(StreamContext context = null);

    bool ToggleAlbumArt();

		#endregion

    #region Public Properties

    bool ShowAlbumArt { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }

}
