/*
 * Contract for stream playback: connecting to a random station, a Station or a URL, each yielding
 * a StreamContext, then resuming, stopping and querying that context's state, station, track and
 * times. Every control method except StopAll, and every query, takes an optional context that
 * defaults to null, so callers may omit it.
 */
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public interface IStreamModel
    {
        IObservable<IStreamContextEvent> WhenUpdated { get; }

        /// <summary>
        /// CanResume and CanStop let callers check a context before calling Resume or Stop on it.
        /// </summary>
        bool CanResume(StreamContext context = null);

        bool CanStop(StreamContext context = null);

        Task<StreamContext> ConnectToRandom();

        Task<StreamContext> ConnectToStation(Station station);

        Task<StreamContext> ConnectToUrl(Uri url);

        Task Resume(StreamContext context = null);

        Task Stop(StreamContext context = null);

        Task StopAll();

        string GetMessengerString(StreamContext context = null);

        StreamSessionState GetState(StreamContext context = null);

        string GetStateDescription(StreamContext context = null);

        string GetStationName(StreamContext context = null);

        TimeSpan GetStationTime(StreamContext context = null);

        Uri GetStationUrl(StreamContext context = null);

        Uri GetStreamUrl(StreamContext context = null);

        bool HasTrackName(StreamContext context = null);

        string GetTrackName(StreamContext context = null);

        TimeSpan GetTrackTime(StreamContext context = null);
    }
}
