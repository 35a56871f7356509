/*
 * Contract for the favorite stations list: adding by station id, checking or toggling a Station
 * (which may be omitted), and announcing changes through WhenUpdated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Favorites
{
  public interface IFavoriteModel
	{
    #region Public Methods

    Task AddFavorite(string stationId);

    bool CanToggleFavorite(Station station = null);

    bool IsFavorite(Station station = null);

    /// <summary>
    /// Toggling is asynchronous and yields a bool.
    /// </summary>
    Task<bool> ToggleFavorite(Station station = null);

		#endregion

		#region Public Properties

		IReadOnlyList<Station> Favorites { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
