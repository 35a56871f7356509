/*
 * Streaming contract: connecting to a random station, a Station or a URL yields a StreamContext,
 * and the remaining members resume, stop or describe a stream, taking an optional context that
 * defaults to null.
 */
using System;
using System.Threading.Tasks;

using Screamer.Core.Models;

namespace Screamer.Core.Ui.ApplicationModels.Streaming
{
  public interface IStreamModel
  {
    #region Public Methods

    /// <summary>
    /// CanResume and CanStop are synchronous checks that pair with the asynchronous Resume and
    /// Stop.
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

    #endregion

    #region Public Properties

    /// <summary>
    /// Updates are typed as IStreamContextEvent, not the IEvent used by most models here.
    /// </summary>
    IObservable<IStreamContextEvent> WhenUpdated { get; }

    #endregion
  }
}
