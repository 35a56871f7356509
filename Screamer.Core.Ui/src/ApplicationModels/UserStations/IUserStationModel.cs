/*
 * Contract for user-defined stations: checking whether a stream's station can be edited, deleting
 * with optional confirmation, and saving title, website, categories and sources.
 */
using System;
using System.Threading.Tasks;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.UserStations
{
  public interface IUserStationModel
  {
    #region Public Methods

    bool CanEditStation(StreamContext context = null);

    Task DeleteStation(Station station, bool askForConfirmation);

    Task SaveStation(string title, Uri websiteUrl, string categories, string sources);

    /// <summary>
    /// This overload carries a stationId; the other has none.
    /// </summary>
    Task SaveStation(string stationId, string title, Uri websiteUrl, string categories, string sources);

    #endregion

    #region Public Properties

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
