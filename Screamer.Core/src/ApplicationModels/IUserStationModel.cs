/*
 * Contract for user-defined stations: an edit check, deletion with optional confirmation, and
 * saving with or without a station id.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public interface IUserStationModel
    {
        IObservable<IEvent> WhenUpdated { get; }

        bool CanEditStation(StreamContext context = null);

        Task DeleteStation(Station station, bool askForConfirmation);

        Task SaveStation(string title, Uri websiteUrl, string categories, string sources);

        /// <summary>
        /// Categories and sources are raw strings here, matching the parameters of
        /// SaveUserStation.ValidateStation.
        /// </summary>
        Task SaveStation(string stationId, string title, Uri websiteUrl, string categories, string sources);
    }
}
