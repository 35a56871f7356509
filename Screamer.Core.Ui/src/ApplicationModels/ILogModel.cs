/*
 * Log message kinds for stream activity, and a contract exposing connect events and log messages
 * as observables.
 */
using System;

using Screamer.Core.Models;

namespace Screamer.Core.Ui.ApplicationModels
{
  public enum LogMessageType
  {
    Connecting,
    Aborting,
    Connected,
    Stalled,
    Resumed,
    Stopped,
    Title,
    Track,
    URL
  }

  public interface ILogModel
  {
		#region Public Properties

		IObservable<IStreamContextEvent> WhenConnecting { get; }

		IObservable<LogMessage> WhenMessage { get; }
    #endregion
  }
}
